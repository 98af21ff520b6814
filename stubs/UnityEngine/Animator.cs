// Stand-in for UnityEngine's Animator, AnimatorStateInfo and AnimatorClipInfo, with AnimatorState as
// the host's way to define the controller's states (in Unity the editor builds them).
// Per layer: a current state and, during a cross-fade, a next one; normalized time advances each
// frame by dt * speed * |speed parameter| / clip length; StateMachineBehaviours get their callbacks.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AnimatorState
    {
        public string name;
        /// <summary>
        /// One clip per state: Unity's states can also hold a blend tree, so the clip infos here
        /// list at most one clip for each of current and next.
        /// </summary>
        public AnimationClip clip;
        public int layer;
        public bool loop;
        public string speedParameter;
        public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        internal int shortNameHash;
        internal int fullPathHash;

        // Creates the behaviour and sends it OnEnable, as a ScriptableObject gets when created.
        public T AddStateMachineBehaviour<T>() where T : StateMachineBehaviour, new()
        {
            T b = new T();
            behaviours.Add(b);
            for (Type t = b.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod("OnEnable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(b, null);
                    break;
                }
            }
            return b;
        }
    }

    public struct AnimatorStateInfo
    {
        internal bool valid;
        internal int shortNameHash;
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public bool loop { get; internal set; }

        public bool IsName(string name)
        {
            int h = Animator.StringToHash(name);
            return valid && (h == shortNameHash || h == fullPathHash);
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        class Slot
        {
            public AnimatorState state;
            public float time;
            public bool entered;
        }

        class Layer
        {
            public Slot current, next;
            public float fade, fadeDuration;
            public List<Slot> exits = new List<Slot>();
        }

        public float speed = 1f;
        readonly List<AnimatorState> states = new List<AnimatorState>();
        readonly List<Layer> layers = new List<Layer>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        // Host API: adds a state; the first state of a layer is its default state.
        public AnimatorState AddState(string name, AnimationClip clip, int layer = 0, bool loop = true, string speedParameter = null)
        {
            AnimatorState s = new AnimatorState();
            s.name = name;
            s.clip = clip;
            s.layer = layer;
            s.loop = loop;
            s.speedParameter = speedParameter;
            s.shortNameHash = StringToHash(name);
            s.fullPathHash = StringToHash((layer == 0 ? "Base Layer" : "Layer " + layer) + "." + name);
            states.Add(s);
            while (layers.Count <= layer)
                layers.Add(new Layer());
            if (layers[layer].current == null)
                layers[layer].current = new Slot { state = s };
            return s;
        }

        public int layerCount { get { return layers.Count; } }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "")
                h = (h ^ c) * 16777619;
            return (int)h;
        }

        public float GetFloat(string name)
        {
            float v;
            floats.TryGetValue(name, out v);
            return v;
        }

        public void SetFloat(string name, float value)
        {
            // Any name is accepted and stored, and GetFloat gives 0 for a name never set. Unity
            // only sets parameters defined on its controller and warns about others.
            floats[name] = value;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            AnimatorState s = Find(stateNameHash, ref layer);
            if (s == null)
                return;
            Layer l = layers[layer];
            Slot keep = l.current != null && l.current.state == s ? l.current : l.next != null && l.next.state == s ? l.next : null;
            if (l.current != keep)
                Leave(l, l.current);
            if (l.next != keep)
                Leave(l, l.next);
            l.next = null;
            l.current = keep ?? new Slot { state = s };
            if (!float.IsNegativeInfinity(normalizedTime))
                l.current.time = normalizedTime;
        }

        // transitionDuration is a fraction of the current state's length.
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int hash = StringToHash(stateName);
            AnimatorState s = Find(hash, ref layer);
            if (s == null)
                return;
            Layer l = layers[layer];
            if (l.current == null || l.current.state == s)
            {
                Play(hash, layer, normalizedTime);
                return;
            }
            Slot keep = l.next != null && l.next.state == s ? l.next : null;
            if (l.next != keep)
                Leave(l, l.next);
            if (keep == null)
                l.fade = 0f;
            l.next = keep ?? new Slot { state = s };
            l.fadeDuration = transitionDuration * Info(l.current).length;
            if (!float.IsNegativeInfinity(normalizedTime))
                l.next.time = normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return Info(layerIndex < layers.Count ? layers[layerIndex].current : null);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return Info(layerIndex < layers.Count ? layers[layerIndex].next : null);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex >= layers.Count)
                return new AnimatorClipInfo[0];
            Layer l = layers[layerIndex];
            return ClipInfo(l.current, l.next == null ? 1f : 1f - FadeWeight(l));
        }

        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex >= layers.Count)
                return new AnimatorClipInfo[0];
            Layer l = layers[layerIndex];
            return ClipInfo(l.next, FadeWeight(l));
        }

        internal static void StepAll(float dt)
        {
            foreach (Animator a in Object.FindObjectsOfType<Animator>())
                if (a.isActiveAndEnabled)
                    a.Step(dt);
        }

        void Step(float dt)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                Layer l = layers[i];
                List<Slot> exits = l.exits;
                l.exits = new List<Slot>();
                foreach (Slot x in exits)
                    Call(x, i, 2);
                Advance(l.current, dt);
                Advance(l.next, dt);
                if (l.next != null)
                {
                    l.fade += dt * speed;
                    if (l.fade >= l.fadeDuration)
                    {
                        Slot old = l.current;
                        l.current = l.next;
                        l.next = null;
                        if (old.entered)
                            Call(old, i, 2);
                    }
                }
                Notify(l.current, i);
                Notify(l.next, i);
            }
        }

        AnimatorState Find(int hash, ref int layer)
        {
            foreach (AnimatorState s in states)
            {
                if ((layer == -1 || s.layer == layer) && (s.shortNameHash == hash || s.fullPathHash == hash))
                {
                    layer = s.layer;
                    return s;
                }
            }
            Debug.LogWarning("Animator.GotoState: State could not be found");
            return null;
        }

        void Leave(Layer l, Slot slot)
        {
            if (slot != null && slot.entered)
                l.exits.Add(slot);
        }

        void Advance(Slot slot, float dt)
        {
            if (slot == null || slot.state.clip == null || slot.state.clip.length <= 0f)
                return;
            float mul = slot.state.speedParameter != null ? GetFloat(slot.state.speedParameter) : 1f;
            // A negative speed parameter plays the clip backward: normalized time still counts up and
            // the clip is at 1 - normalizedTime, as the motion and phase actions read it.
            slot.time += dt * speed * Math.Abs(mul) / slot.state.clip.length;
        }

        void Notify(Slot slot, int layer)
        {
            if (slot == null)
                return;
            if (slot.entered)
            {
                Call(slot, layer, 1);
            }
            else
            {
                slot.entered = true;
                Call(slot, layer, 0);
            }
        }

        // kind: 0 enter, 1 update, 2 exit
        void Call(Slot slot, int layer, int kind)
        {
            AnimatorStateInfo info = Info(slot);
            foreach (StateMachineBehaviour b in slot.state.behaviours.ToArray())
            {
                if (kind == 0)
                    b.OnStateEnter(this, info, layer);
                else if (kind == 1)
                    b.OnStateUpdate(this, info, layer);
                else
                    b.OnStateExit(this, info, layer);
            }
        }

        static float FadeWeight(Layer l)
        {
            if (l.next == null)
                return 0f;
            return l.fadeDuration > 0f ? Math.Min(l.fade / l.fadeDuration, 1f) : 1f;
        }

        static AnimatorStateInfo Info(Slot slot)
        {
            AnimatorStateInfo info = new AnimatorStateInfo();
            if (slot != null)
            {
                info.valid = true;
                info.shortNameHash = slot.state.shortNameHash;
                info.fullPathHash = slot.state.fullPathHash;
                info.normalizedTime = slot.time;
                info.length = slot.state.clip != null ? slot.state.clip.length : 0f;
                info.loop = slot.state.loop;
            }
            return info;
        }

        static AnimatorClipInfo[] ClipInfo(Slot slot, float weight)
        {
            if (slot == null || slot.state.clip == null)
                return new AnimatorClipInfo[0];
            AnimatorClipInfo c = new AnimatorClipInfo();
            c.clip = slot.state.clip;
            c.weight = weight;
            return new AnimatorClipInfo[] { c };
        }
    }
}
