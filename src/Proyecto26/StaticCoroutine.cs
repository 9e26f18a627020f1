/*
 * Lets code without a MonoBehaviour start Unity coroutines by running them on one hidden
 * GameObject, which is created on first use and kept across scene loads.
 */
namespace Proyecto26
{
    using UnityEngine;
    using System.Collections;
    using RSG;
    using System.Collections.Generic;

    public static class StaticCoroutine
    {
        private class CoroutineHolder : MonoBehaviour
        {

        }

        private static CoroutineHolder _runner;
        private static CoroutineHolder runner
        {
            get
            {
                // Unity's overloaded null check is also true for a destroyed component, so a
                // replacement holder is created if the old one was destroyed.
                if (_runner == null)
                {
                    _runner = new GameObject("Static Coroutine RestClient").AddComponent<CoroutineHolder>();
                    // Keeps the holder alive across scene loads, so coroutines started here keep
                    // running through scene changes.
                    GameObject.DontDestroyOnLoad(_runner);
                }
                return _runner;
            }
        }

        public static void StartCoroutine(IEnumerator coroutine)
        {
            runner.StartCoroutine(coroutine);
        }
    }
}
