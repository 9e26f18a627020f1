/*
 * Lets another object learn when this GameObject is destroyed: OnDestroy passes the GameObject to
 * destroyDelegate whenever one is set.
 */
using UnityEngine;
using Assets.Scripts.TableView;
using ManagerUtils;

namespace Common.Views
{
    public class DestroyDelegateObject : MonoBehaviour
    {
        public DidDestroyObject destroyDelegate;
        public int type;

        void Start()
        {

        }

        void Update()
        {

        }

        protected virtual void OnDestroy()
        {
            if (this.destroyDelegate != null)
            {
                this.destroyDelegate(this.gameObject);
            }
        }
    }
}
