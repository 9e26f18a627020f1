/*
 * Models a route as a list of point objects joined by one LineRenderer polyline. addPoint
 * instantiates a point prefab under the route's object, records it unless it is already listed,
 * and redraws. updateCoordinates creates the line object the first time a linked object exists,
 * placed beside the route's object under the same parent. updateLine re-applies style from setup
 * and copies every point's position into the line. createPointsObject rebuilds scene objects for
 * points that already exist only as data. The screenshot hooks pass down to each point and hide or
 * show the line.
 */
using System.Linq;
using UnityEngine;

namespace Screens.DarkNet.MapCreator.Models
{
    [System.Serializable]
    public class Marshrute : ContainerGameObject
    {
        /// <summary>
        /// Serialized route data; the order of this list is the order the line runs through its
        /// points.
        /// </summary>
        public System.Collections.Generic.List<ContainerGameObject> points = new System.Collections.Generic.List<ContainerGameObject>();

        /// <summary>
        /// Not serialized, so it is created again by updateCoordinates once a linked object exists.
        /// </summary>
        [System.NonSerialized]
        private LineRenderer lineRenderer;
        /// <summary>
        /// Shared by every route and copied only when a line is created, so it must be set before
        /// the first updateCoordinates call.
        /// </summary>
        public static Material lineMaterial;

        /// <summary>
        /// Not serialized and reset by setup on every updateLine, so subclasses change line style
        /// by overriding setup rather than by assigning these fields.
        /// </summary>
        [System.NonSerialized]
        protected float width = 0.01f;
        [System.NonSerialized]
        protected Color color = Color.white;

        /// <summary>
        /// setup is virtual, so a subclass override runs here before the subclass's own constructor
        /// body.
        /// </summary>
        public Marshrute(GameObject obj) : base(obj)
        {
            this.setup();
        }

        public Marshrute() {
            this.setup();
        }

        /// <summary>
        /// isExist is true when the point's container is already in points and only needs a scene
        /// object; invisible disables the point's sprite but it still counts as a line vertex.
        /// </summary>
        public GameObject addPoint(Vector3 pos, bool isExist = false, bool invisible = false) {
            GameObject point = GameObject.Instantiate(Resources.Load<GameObject>(
                "Prefabs/Screens/DarkNet/MapCreator/Point"
            ), pos, new Quaternion());
            // The point is a child of the route's object, so moving or destroying that object
            // carries the point with it.
            point.transform.parent = this.linkGameObject.transform;
            // Takes the route's sorting layer at order 1, so points draw in the same layer as the
            // route.
            point.GetComponent<SpriteRenderer>().sortingLayerName = this.spriteRenderer.sortingLayerName;
            point.GetComponent<SpriteRenderer>().sortingOrder = 1;

            if (invisible) {
                point.GetComponent<SpriteRenderer>().enabled = false;
            }

            // Skipped for existing points; adding them again would duplicate vertices in the line.
            if (!isExist) {
                this.points.Add(new ContainerGameObject(point));
            }

            // Does nothing until the line renderer exists, so points added before
            // updateCoordinates show no line yet.
            this.updateLine();

            return point;
        }

        protected virtual void setup() {
            this.width = 0.01f;
            this.color = Color.white;
        }

        /// <summary>
        /// The base update runs first, then the line is created lazily because linkGameObject may
        /// still be null when the route is built from data.
        /// </summary>
        public override void updateCoordinates()
        {
            base.updateCoordinates();

            if (this.lineRenderer == null && this.linkGameObject != null) {
                GameObject lineGameObject = new GameObject();
                // The line object sits beside the route's object under the same parent rather than
                // inside it.
                lineGameObject.transform.parent = this.linkGameObject.transform.parent;
                this.lineRenderer = lineGameObject.AddComponent<LineRenderer>();
                this.lineRenderer.sortingLayerName = this.spriteRenderer.sortingLayerName;
                this.lineRenderer.sortingOrder = 1;
                this.lineRenderer.material = lineMaterial;
            }

            // Redraws on every coordinate update, including the first one that just created the
            // line.
            this.updateLine();
        }

        public override void prepareForScreenshot()
        {
            base.prepareForScreenshot();
            foreach (ContainerGameObject point in this.points)
            {
                point.prepareForScreenshot();
            }
            // This hook and screenshotDone use lineRenderer directly, so updateCoordinates must
            // have created it before a screenshot.
            this.lineRenderer.enabled = false;
        }
        public override void screenshotDone()
        {
            base.screenshotDone();
            foreach (ContainerGameObject point in this.points) {
                point.screenshotDone();
            }
            this.lineRenderer.enabled = true;
        }

        /// <summary>
        /// Draws a polyline through the points in list order; for three points positionCount
        /// becomes 3 and the line runs from the first to the second to the third.
        /// </summary>
        public void updateLine() {
            // Returns early when there are no points, no line yet, or any point without a scene
            // object, since reading those positions would fail; a later updateLine or
            // updateCoordinates call then draws the line.
            if (this.points.Count < 1 || this.lineRenderer == null || 
            this.points.Find(x => x.linkGameObject == null) != null) 
                return;
            
            // Resets width and color to the setup values, which also clears any selection color
            // set by setSelected.
            this.setup();
            
            this.lineRenderer.startColor = this.color;
            this.lineRenderer.endColor = this.color;
            this.lineRenderer.widthMultiplier = this.width;
            this.lineRenderer.positionCount = this.points.Count;
            // Positions are world positions of the point objects, read at this moment; moving a
            // point later needs another updateLine call.
            this.lineRenderer.SetPositions(this.points.Select(x => x.linkGameObject.transform.position).ToArray());
        }

        /// <summary>
        /// Selection only recolors the line; deselecting restores the color from setup, and the
        /// width stays as it is.
        /// </summary>
        public override void setSelected(bool isSelected, Color selectedColor)
        {   
            if (isSelected)
            {
                this.lineRenderer.startColor = selectedColor;
                this.lineRenderer.endColor = selectedColor;
            }
            else
            {
                this.lineRenderer.startColor = this.color;
                this.lineRenderer.endColor = this.color;
            }
        }

        /// <summary>
        /// Rebuilds scene objects for points loaded as data, passing isExist so the list is not
        /// grown and linking each container to its new object.
        /// </summary>
        public void createPointsObject(bool invisible = false)
        {
            foreach (ContainerGameObject point in this.points)
            {
                // addPoint runs before the point is linked, so its own updateLine returns early
                // while that point still has no object.
                point.updateGameObject(this.addPoint(point.originPos.unityPos, true, invisible));
            }
        }

        /// <summary>
        /// Destroys the point objects and the line's object before clearing the list, since after
        /// Clear the points could no longer be reached.
        /// </summary>
        public override void delete() {
            foreach (ContainerGameObject point in this.points) {
                if (point.linkGameObject != null) {
					GameObject.Destroy(point.linkGameObject);
                }
            }

            GameObject.Destroy(this.lineRenderer.gameObject);

            this.points.Clear();

            base.delete();
        }
        
        /// <summary>
        /// Builds the empty object that a route links to, with a SpriteRenderer in the background's
        /// sorting layer; its children and line take their layer from this renderer.
        /// </summary>
        public static GameObject createMarshruteGameObject(int rowId, GameObject background, GameObject parent = null) {
            GameObject marshrute = new GameObject();
            marshrute.AddComponent<SpriteRenderer>();
            // Without an explicit parent the route is placed directly under the background.
            if (parent == null) {
                marshrute.transform.parent = background.transform;
            } else  {
                marshrute.transform.parent = parent.transform;
            }
            // Order 1 keeps the route at the same order as its points and line.
            marshrute.GetComponent<SpriteRenderer>().sortingLayerName = background.GetComponent<SpriteRenderer>().sortingLayerName;
            marshrute.GetComponent<SpriteRenderer>().sortingOrder = 1;
            marshrute.name = "Marshrute " + rowId;
            return marshrute;
        }   
    }


}
