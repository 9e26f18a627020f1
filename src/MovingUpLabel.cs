using UnityEngine;
using UnityEngine.UI;

public class MovingUpLabel : MonoBehaviour
{
    public bool isClone;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Clones destroy themselves when disabled, for example when their animation turns them off.
    /// </summary>
    void OnDisable()
    {
        if (isClone)
        {
            animationEnd();
        }
    }

    void animationEnd()
    {
        Destroy(gameObject);
    }
}
