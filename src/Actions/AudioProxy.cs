/*
 * Gives this GameObject one AudioSource, which the audioSource property adds on first access, and
 * exposes clip setting, playback and property setters for it. Every method goes through that
 * property, so any call, even IsPlaying, creates the source if it is missing. Most methods ignore
 * their clip argument. SetAudio, PlayAudio, SetAudioTime and IsSet use it, and PlayAudio swaps in
 * the given clip before it plays.
 */
using UnityEngine;

namespace Clock.Actions
{
    public class AudioProxy : MonoBehaviour
    {
        AudioSource _audioSource;
        AudioSource audioSource
        {
            get
            {
                if (_audioSource == null)
                {
                    // The field caches the added source. Unity's overloaded == also treats a
                    // destroyed AudioSource as null, so a removed source is replaced on the next
                    // access.
                    _audioSource = gameObject.AddComponent<AudioSource>(); 
                }

                return _audioSource;
            }
        }

        public void SetAudio(AudioClip clip)
        {
            if (audioSource.clip != clip)
            {
                audioSource.clip = clip;
            }
        }

        public void PlayAudio(AudioClip clip)
        {
            if (audioSource.clip != clip)
            {
                audioSource.clip = clip;
            }

            audioSource.Play();
        }

        public void StopAudio(AudioClip clip)
        {
            if (audioSource != null)
            {
                audioSource.Stop();
            }
        }

        public void PauseAudio(AudioClip clip)
        {
            if (audioSource != null)
            {
                audioSource.Pause();
            }
        }

        public void SetAudioLoop(AudioClip clip, bool loop)
        {
            if (audioSource != null)
            {
                audioSource.loop = loop;
            }
        }

        public void SetAudioVolume(AudioClip clip, float volume)
        {
            if (audioSource != null)
            {
                audioSource.volume = volume;
            }
        }

        public void SetAudioTime(AudioClip clip, float time)
        {
            if (audioSource != null)
            {
                // Clamps the time to the range 0 to the clip length minus 1 ms, using the passed
                // clip's length, so that clip must not be null. With a 2 s clip, a time of 5 seeks
                // to 1.999 and a time of -1 seeks to 0.
                audioSource.time = Mathf.Clamp(time, 0f, clip.length - 0.001f);
            }
        }

        public void SetAudioPitch(AudioClip clip, float pitch)
        {
            if (audioSource != null)
            {
                audioSource.pitch = pitch;
            }
        }

        public void SetSpatialBlend(AudioClip clip, float spatialBlend)
        {
            if (audioSource != null)
            {
                audioSource.spatialBlend = spatialBlend;
            }
        }

        public bool IsPlaying(AudioClip clip)
        {
            if (audioSource != null)
            {
                return audioSource.isPlaying;
            }

            return false;
        }

        public bool IsSet(AudioClip clip)
        {
            if (audioSource != null)
            {
                return audioSource.clip == clip;
            }

            return false;
        }
    }
}
