/*
 * Plays named music clips through one AudioSource that persists across scene loads. Start keeps
 * the first instance as a singleton and destroys any later copy.
 */
using UnityEngine;

namespace Clock {
	[RequireComponent(typeof(AudioSource))]
	[AddComponentMenu("Scripts/Audio/Music Player")]
	public class MusicPlayer : MonoBehaviour {
		public static MusicPlayer instance;

		public AudioClip[] clips;
		[HideInInspector]
		public GameObject musicPlayerPrefab;
		AudioSource audioSource;

		void Start() {
			if (instance != null) {
				DestroyObject(this.gameObject);
			} else {
				DontDestroyOnLoad(this.gameObject);
				instance = this;
			}	

			audioSource = GetComponent <AudioSource>();
		}

		/// <summary>
		/// A call for the clip that is already playing is ignored, so the track does not restart.
		/// </summary>
		public void Play(string name) {
			if (audioSource.clip != null && audioSource.clip.name == name && audioSource.isPlaying) {
				// 如果是同一段音效，不播放，继续
				return;
			}

			AudioClip clip = null;
			// Looks up the clip by name in a linear search; the first match wins.
			foreach (var varClip in clips) {
				if (varClip.name == name) {
					clip = varClip;
					break;
				}
			}

			// An unknown name leaves the current playback untouched.
			if (clip != null) {
				audioSource.Stop();

				audioSource.clip = clip;
				audioSource.Play();
			}
		}

		public void Stop() {
			audioSource.Stop();
		}

		public void ChangePitch(float pitch) {
			audioSource.pitch = pitch;
		}
	}
// end of namespace Clock
}
