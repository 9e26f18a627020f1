/*
 * Table view cell with a fixed reuse identifier and no per-row content, so highlight, selection
 * and display do nothing.
 */
using UnityEngine;
using Assets.Scripts.TableView;

namespace Common.Views
{
    public class LoadingMoreCell : TableViewCell
    {
        public override string ReuseIdentifier
        {
            get
            {
                return "LoadingMoreCellReuseIdentifier";
            }
        }

        public override void SetHighlighted()
        {

        }

        public override void SetSelected()
        {

        }

        public override void Display()
        {

        }

        public static GameObject prefabCell()
        {
            // Returns null when no GameObject prefab exists at this Resources path.
            return Resources.Load("Prefabs/CommonViews/LoadingMoreCell")as GameObject;
        }
    }
}
