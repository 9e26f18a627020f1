using UnityEngine;

namespace ManagerUtils
{
    public delegate void DidDestroyObject(GameObject obj);
}
