// Part of the small replacement for PlayMaker, written from the callers: the variable types the
// actions use (a value, or with UseVariable and Name a reference to an FSM variable), the owner
// choice, events and event targets. FsmBool, FsmInt, FsmFloat and FsmString are saved by the game.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public abstract class NamedVariable
    {
        string name;
        bool useVariable;

        protected NamedVariable() { }

        protected NamedVariable(string name)
        {
            this.name = name;
        }

        protected NamedVariable(NamedVariable source)
        {
            name = source.name;
            useVariable = source.useVariable;
        }

        public string Name { get { return name; } set { name = value; } }
        public bool UseVariable { get { return useVariable; } set { useVariable = value; } }
        public bool IsNone { get { return useVariable && string.IsNullOrEmpty(name); } }
    }

    [Serializable]
    public class FsmBool : NamedVariable
    {
        bool value;
        public FsmBool() { }
        public FsmBool(string name) : base(name) { }
        public FsmBool(FsmBool source) : base(source) { value = source.value; }
        public bool Value { get { return value; } set { this.value = value; } }
        public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
    }

    [Serializable]
    public class FsmInt : NamedVariable
    {
        int value;
        public FsmInt() { }
        public FsmInt(string name) : base(name) { }
        public FsmInt(FsmInt source) : base(source) { value = source.value; }
        public int Value { get { return value; } set { this.value = value; } }
        public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
    }

    [Serializable]
    public class FsmFloat : NamedVariable
    {
        float value;
        public FsmFloat() { }
        public FsmFloat(string name) : base(name) { }
        public FsmFloat(FsmFloat source) : base(source) { value = source.value; }
        public float Value { get { return value; } set { this.value = value; } }
        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }

    [Serializable]
    public class FsmString : NamedVariable
    {
        string value = "";
        public FsmString() { }
        public FsmString(string name) : base(name) { }
        public FsmString(FsmString source) : base(source) { value = source.value; }
        public string Value { get { return value; } set { this.value = value; } }
        public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
    }

    public class FsmVector2 : NamedVariable
    {
        public FsmVector2() { }
        public FsmVector2(string name) : base(name) { }
        public Vector2 Value { get; set; }
        public static implicit operator FsmVector2(Vector2 value) { return new FsmVector2 { Value = value }; }
    }

    public class FsmVector3 : NamedVariable
    {
        public FsmVector3() { }
        public FsmVector3(string name) : base(name) { }
        public Vector3 Value { get; set; }
        public static implicit operator FsmVector3(Vector3 value) { return new FsmVector3 { Value = value }; }
    }

    public class FsmColor : NamedVariable
    {
        public FsmColor() { }
        public Color Value { get; set; }
        public static implicit operator FsmColor(Color value) { return new FsmColor { Value = value }; }
    }

    public class FsmGameObject : NamedVariable
    {
        public FsmGameObject() { }
        public FsmGameObject(string name) : base(name) { }
        public GameObject Value { get; set; }
        public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
    }

    public class FsmObject : NamedVariable
    {
        public FsmObject() { }
        public UnityEngine.Object Value { get; set; }
        public static implicit operator FsmObject(UnityEngine.Object value) { return new FsmObject { Value = value }; }
    }

    public class FsmTexture : NamedVariable
    {
        public FsmTexture() { }
        public Texture Value { get; set; }
        public static implicit operator FsmTexture(Texture value) { return new FsmTexture { Value = value }; }
    }

    public enum OwnerDefaultOption
    {
        UseOwner,
        SpecifyGameObject
    }

    public class FsmOwnerDefault
    {
        public OwnerDefaultOption OwnerOption { get; set; }
        public FsmGameObject GameObject { get; set; }
    }

    public class FsmEvent
    {
        static readonly FsmEvent finished = new FsmEvent("FINISHED");

        public FsmEvent(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public static FsmEvent Finished { get { return finished; } }
    }

    public class FsmEventTarget
    {
        /// <summary>
        /// Only Self and GameObject exist here; PlayMaker's EventTarget also offers further
        /// targets, such as sending to a named FSM or broadcasting to all FSMs.
        /// </summary>
        public enum EventTarget
        {
            Self,
            GameObject
        }

        public EventTarget target;
        public FsmOwnerDefault gameObject;
    }
}
