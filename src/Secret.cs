/*
 * Base for a level secret. setup records the secret's index into the level model's secrets, and
 * isOpened reads and writes that entry, so the open state lives in the model. didOpen marks the
 * secret open and notifies the secrets manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class Secret: MonoBehaviour
{
    protected int index;
    protected bool isSetuped;

    protected bool isOpened
    {
        get
        {
            return Models.Level.CurrentLevel.secrets[index].isOpened;
        }
        set
        {
            Models.Level.CurrentLevel.secrets[index].isOpened = value;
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
    /// Must run before isOpened is read, since index selects the model entry.
    /// </summary>
    public virtual void setup(int index)
    {
        this.index = index;
        isSetuped = true;
    }

    protected virtual void didOpen()
    {
        isOpened = true;
        LevelSecretsManager.currentManager.didOpenSecret(index);
    }
}
