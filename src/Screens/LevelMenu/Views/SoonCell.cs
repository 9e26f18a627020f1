/*
 * Static table cell with its own reuse identifier and empty selection, display and highlight
 * handlers.
 */
using Assets.Scripts.TableView;

namespace Screens.LevelMenu.Views
{
    public class SoonCell : TableViewCell
    {
        public override string ReuseIdentifier
        {
            get { return "SoonCellId"; }
        }

        public override void SetSelected()
        {

        }

        public override void Display()
        {

        }

        public override void SetHighlighted()
        {

        }
    }
}
