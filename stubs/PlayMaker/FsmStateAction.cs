// Part of the small replacement for PlayMaker, written from the callers: the base of every action,
// and the field preparation the editor and PlayMaker's loading do (empty fields filled, variables
// named by a field shared with the FSM's or the global variable of that name).
using System;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        internal bool bound;
        internal bool awoken;

        protected FsmStateAction()
        {
            Enabled = true;
        }

        public string Name { get; set; }
        public bool Enabled { get; set; }
        public Fsm Fsm { get; internal set; }
        public GameObject Owner { get; internal set; }
        public FsmState State { get; internal set; }
        public bool Finished { get; internal set; }

        public void Finish()
        {
            Finished = true;
        }

        public virtual void Reset() { }
        public virtual void Awake() { }
        public virtual void OnEnter() { }
        public virtual void OnUpdate() { }
        public virtual void OnFixedUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnExit() { }

        // Empty variable fields get a fresh variable (None when the field takes only a variable:
        // UIHint.Variable), arrays get their missing elements; with variables given, a field that
        // names a variable (UseVariable and Name) is replaced by that variable itself.
        internal static void PrepareFields(FsmStateAction action, FsmVariables variables)
        {
            foreach (FieldInfo f in action.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type t = f.FieldType;
                object value = f.GetValue(action);
                if (typeof(NamedVariable).IsAssignableFrom(t))
                {
                    f.SetValue(action, Prepare((NamedVariable)value, t, IsVariableOnly(f), variables));
                }
                else if (t == typeof(FsmOwnerDefault))
                {
                    FsmOwnerDefault owner = (FsmOwnerDefault)value ?? new FsmOwnerDefault();
                    owner.GameObject = (FsmGameObject)Prepare(owner.GameObject, typeof(FsmGameObject), false, variables);
                    f.SetValue(action, owner);
                }
                else if (t.IsArray && typeof(NamedVariable).IsAssignableFrom(t.GetElementType()))
                {
                    Array array = (Array)value ?? Array.CreateInstance(t.GetElementType(), 0);
                    for (int i = 0; i < array.Length; i++)
                        array.SetValue(Prepare((NamedVariable)array.GetValue(i), t.GetElementType(), false, variables), i);
                    f.SetValue(action, array);
                }
            }
        }

        static bool IsVariableOnly(FieldInfo f)
        {
            UIHintAttribute hint = (UIHintAttribute)Attribute.GetCustomAttribute(f, typeof(UIHintAttribute));
            return hint != null && hint.Hint == UIHint.Variable;
        }

        static NamedVariable Prepare(NamedVariable v, Type type, bool variableOnly, FsmVariables variables)
        {
            if (v == null)
            {
                v = (NamedVariable)Activator.CreateInstance(type);
                v.UseVariable = variableOnly;
                return v;
            }
            if (variables == null || !v.UseVariable || string.IsNullOrEmpty(v.Name))
                return v;
            NamedVariable found = variables.Find(v.Name, type) ?? FsmVariables.GlobalVariables.Find(v.Name, type);
            if (found == null)
                Debug.LogWarning("No " + type.Name + " variable named " + v.Name);
            else
                found.UseVariable = true; // the field still reads as a variable reference
            return found ?? v;
        }
    }
}
