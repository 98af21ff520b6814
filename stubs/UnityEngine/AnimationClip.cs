// Stand-in for UnityEngine's AnimationClip: a named clip of a given length (the host sets both).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length;

        public AnimationClip()
        {
        }

        public AnimationClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }
}
