/*
 * Error popup with title and description labels; its OK button hides the loading indicator through
 * ProgressIndicatorManager.
 */
using HackmeGameUtils;
using UnityEngine;
using UnityEngine.UI;

namespace Common.Views
{
    public class ErrorView : MonoBehaviour
    {
        public Text descriptionLabel;
        public Text titleLabel;

        public void okClick()
        {
            ProgressIndicatorManager.SharedManager.hideLoadingIndicator(null);
        }
    }
}
