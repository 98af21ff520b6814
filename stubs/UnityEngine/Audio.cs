// Stand-in for UnityEngine's AudioSource and AudioClip: nothing is heard; a playing source's time
// advances each frame by the frame time times its pitch, stopping at the clip's end unless looping.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }

        /// <summary>
        /// channels and stream are dropped, and the clip holds no sample data, unlike Unity's,
        /// which allocates it; only samples and frequency feed length.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.samples = lengthSamples;
            clip.frequency = frequency;
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        // Playing again starts from the beginning; otherwise, after a pause too, from time.
        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            if (isPlaying)
            {
                time = 0f;
            }
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0f;
        }

        internal static void StepAll(float dt)
        {
            foreach (AudioSource s in FindObjectsOfType<AudioSource>())
            {
                if (s.enabled && s.isPlaying && s.clip != null)
                {
                    s.Advance(dt);
                }
            }
        }

        void Advance(float dt)
        {
            float length = clip.length;
            time += dt * pitch;
            if (time >= length || time < 0f)
            {
                if (loop && length > 0f)
                {
                    time = (time % length + length) % length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
