/*
 * Records which house and line a connector belongs to. When endAnimation is called, it passes that
 * pair to animationEnd if a handler is set; its float argument is not read.
 */
using UnityEngine;
using UnityEngine.UI;

public class EthernetLine: MonoBehaviour
{
    int houseIndex;
    int lineIndex;

    public GameObject connectHouse;

    public LineShowingAnimationEnd animationEnd;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void setup(int houseIndex, int lineIndex)
    {
        this.houseIndex = houseIndex;
        this.lineIndex = lineIndex;
    }

    public void endAnimation(float value)
    {
        if ( animationEnd != null)
        {
            animationEnd(houseIndex, lineIndex);
        }
    }
}
