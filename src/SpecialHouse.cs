/*
 * Base for a special building whose progress lives in the level model's specialHouses entry,
 * chosen by the index passed to setup. The progress setter caps stored values above 100 at 100.
 * isSetup tells subclasses that the index has been set.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpecialHouse: MonoBehaviour
{
    int index;
    public bool isSetup;

    public float progress
    {
        get
        {
            return Models.Level.CurrentLevel.specialHouses[index].progress;
        }
        set
        {
            Models.Level.CurrentLevel.specialHouses[index].progress = value;
            if (Models.Level.CurrentLevel.specialHouses[index].progress > 100)
            {
                Models.Level.CurrentLevel.specialHouses[index].progress = 100;
            }
        }
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Subclasses wait for isSetup before touching progress, which reads the entry at this index.
    /// </summary>
    public void setup(int index)
    {
        this.index = index;
        isSetup = true;
    }
}
