/*
 * Plays the game's sound effects and looping background music from audio sources set on a prefab.
 * On first access, the shared instance is created by instantiating that prefab from Resources and
 * is kept across scenes, and its Awake starts the music. Each public play or stop method maps to a
 * fixed index, so SoundAudioSources needs at least eight entries.
 */
using UnityEngine;

namespace Common.Managers
{
	public class SoundManager : MonoBehaviour
	{
		public AudioSource[] SoundAudioSources;
		public AudioSource[] MusicAudioSources;
		public bool Muted {
			get {
				return muted;
			}
			// Setting Muted silences only the first music source; effects are blocked by the check
			// in PlaySound, and any already playing continue.
			set { 
				muted = value;
				MusicAudioSources [0].mute = muted;
			}
		}

		private static SoundManager sharedManager;
		private bool muted;

		public static SoundManager SharedManager {
			get {
				if (sharedManager == null) {
					GameObject prefab = Instantiate (Resources.Load ("Prefabs/Managers/SoundManager", typeof(GameObject))) as GameObject;
					prefab.name = "SoundManager";
					sharedManager = prefab.GetComponent<SoundManager> ();
					DontDestroyOnLoad (prefab);
				}
				return sharedManager;
			}
		}

		// Use this for initialization
		void Start ()
		{
		}

		void Awake ()
		{
			playBackground ();
		}

		// Update is called once per frame
		void Update ()
		{

		}

		public void playBackground ()
		{
			PlayMusic (0);
		}

		public void playClick ()
		{
			PlaySound (0);
		}

		public void playBuyModification ()
		{
			PlaySound (2);
		}

		public void playClickMan ()
		{
			PlaySound (1);
		}

		public void playHealthWindow ()
		{
			PlaySound (3);
		}

		public void playLoseGame ()
		{
			PlaySound (4);
		}

		public void playWinGame ()
		{
			PlaySound (5);
		}

		public void stopWinGame ()
		{
			StopSound (5);
		}

		public void stopLoseGame ()
		{
			StopSound (4);
		}

		public void playWinMiniGame ()
		{
			PlaySound (6);
		}

		public void playFifthSixBoss () {
			PlaySound (7);
		}

		private void PlaySound (int index)
		{
			if (muted) {
				return;
			}
			SoundAudioSources [index].Play ();
		}

		private void StopSound (int index)
		{
			SoundAudioSources [index].Stop ();
		}

		private void PlayMusic(int index)
		{
			if (muted) {
				return;
			}
			// Music loops until stopped; while muted it is not started at all.
			MusicAudioSources [index].loop = true;
			MusicAudioSources [index].Play ();
		}
	}
}
