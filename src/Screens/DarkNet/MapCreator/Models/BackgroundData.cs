/*
 * Describes one map background: image name, size and camera size, with the camera size defaulting
 * to 5. It also holds whether it is available and which level it needs, defaulting to true and 0.
 */
namespace Screens.DarkNet.MapCreator.Models
{
	public class BackgroundData
	{
		public string imageName;
		public float size;
		public float cameraSize;
		public bool available;
		public int needLevel;

		public BackgroundData (string imageName, float size, float cameraSize = 5, bool available = true, int needLevel = 0)
		{
			this.imageName = imageName;
			this.size = size;
			this.cameraSize = cameraSize;
			this.available = available;
			this.needLevel = needLevel;
		}
	}
}
