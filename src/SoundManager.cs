/*
 * Plays the game's sounds and background music from fixed indexes into two AudioSource arrays set
 * in the inspector. Awake keeps the first instance in SharedManager across scene loads and
 * destroys any later copy. The named play and stop methods map to sound indexes 0 to 6 and music
 * index 0. Muting skips new sound and music starts and mutes the first music source.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public AudioSource[] SoundAudioSources;
    public AudioSource[] MusicAudioSources;

    private bool muted;
    /// <summary>
    /// Setting it mutes only MusicAudioSources[0]; sound effects already playing go on, and later
    /// PlaySound calls return early.
    /// </summary>
    public bool Muted
    {
        set
        {
            muted = value;
            MusicAudioSources[0].mute = muted;
        }
        get
        {
            return muted;
        }
    }

    public static SoundManager SharedManager;

    // Use this for initialization
    void Start()
    {
    }

    void Awake()
    {
        // A duplicate from a reloaded scene destroys itself, so background music is started only
        // by the first instance.
        if (SharedManager != null && SharedManager != this)
        {
            Destroy(gameObject);
        }
        else
        {
            SharedManager = this;
            DontDestroyOnLoad(gameObject);
            playBackground();
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void playBackground()
    {
        PlayMusic(0);
    }

    public void playClick()
    {
        PlaySound(0);
    }
    public void playBuyModification()
    {
        PlaySound(2);
    }
    public void playClickMan()
    {
        PlaySound(1);
    }
    public void playHealthWindow()
    {
        PlaySound(3);
    }
    public void playLoseGame()
    {
        PlaySound(4);
    }
    public void playWinGame()
    {
        PlaySound(5);
    }

    public void stopWinGame()
    {
        StopSound(5);
    }

    public void stopLoseGame()
    {
        StopSound(4);
    }

    public void playWinMiniGame()
    {
        PlaySound(6);
    }

    private void PlaySound(int index)
    {
        if (muted)
        {
            return;
        }

        SoundAudioSources[index].Play();
    }
    private void StopSound(int index)
    {
        SoundAudioSources[index].Stop();
    }
    /// <summary>
    /// When muted, the music is not started at all, and clearing Muted later only unmutes the
    /// source without starting it.
    /// </summary>
    private void PlayMusic(int index)
    {
        if (muted)
        {
            return;
        }
        MusicAudioSources[index].loop = true;
        MusicAudioSources[index].Play();
    }
}
