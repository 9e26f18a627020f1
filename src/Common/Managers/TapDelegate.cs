using UnityEngine;

namespace Common.Managers {
	public delegate void TapDelegate(Vector3 pos);
}
