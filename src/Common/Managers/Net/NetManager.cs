/*
 * Keeps the first NetManager alive across scene loads and destroys later copies; every Net manager
 * prepends urlBaseApi to its paths.
 */
using UnityEngine;

namespace Common.Managers.Net
{
	public class NetManager : MonoBehaviour
	{
		public static string urlBaseApi = "https://203.0.113.10:4040/api";

		public static NetManager SharedManager;
		// Use this for initialization
		void Start ()
		{
			if (SharedManager == null) {
				SharedManager = this;
				DontDestroyOnLoad (this.gameObject);
			} else {
				Destroy (this.gameObject);
			}
		}

	}
}
