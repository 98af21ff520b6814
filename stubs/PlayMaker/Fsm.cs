// Part of the small replacement for PlayMaker, written from the callers: the state machine (Fsm) with
// its states (FsmState) and transitions by event name, and FsmTime.
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class Fsm
    {
        readonly List<FsmState> states = new List<FsmState>();
        int entries; // counts state entries, so a pass sees when an event has left its state
        bool finishedSent;
        bool awake;
        bool exiting; // an event sent while a state is being left is dropped

        public Fsm(PlayMakerFSM owner)
        {
            Owner = owner;
            Name = "FSM";
            Variables = new FsmVariables();
        }

        public string Name { get; set; }
        public PlayMakerFSM Owner { get; private set; }
        public GameObject GameObject { get { return Owner == null ? null : Owner.gameObject; } }
        public FsmVariables Variables { get; set; }
        public string StartState { get; set; }
        public FsmState ActiveState { get; private set; }
        public FsmState[] States { get { return states.ToArray(); } }
        public bool Initialized { get; private set; }

        public FsmState AddState(string name, params FsmStateAction[] actions)
        {
            FsmState s = new FsmState(name);
            s.AddAction(actions);
            states.Add(s);
            // Here the first state added becomes the start state unless StartState is already set;
            // in PlayMaker the start state is chosen in the editor, not by the order of adding.
            if (StartState == null)
                StartState = name;
            return s;
        }

        public FsmState GetState(string stateName)
        {
            foreach (FsmState s in states)
            {
                if (s.Name == stateName)
                    return s;
            }
            return null;
        }

        // Binds each action to this FSM: Fsm, Owner, State, defaults for empty fields and the
        // variables its fields name. Actions added later are bound when their state is entered.
        public void InitData()
        {
            foreach (FsmState s in states)
            {
                foreach (FsmStateAction a in s.Actions)
                    Bind(s, a);
            }
            Initialized = true;
        }

        void Bind(FsmState s, FsmStateAction a)
        {
            if (!a.bound)
            {
                a.bound = true;
                a.Fsm = this;
                a.Owner = GameObject;
                a.State = s;
                FsmStateAction.PrepareFields(a, Variables);
            }
            if (awake && !a.awoken)
            {
                a.awoken = true;
                a.Awake();
            }
        }

        internal void Awake()
        {
            awake = true;
            InitData();
        }

        internal void Start()
        {
            Awake();
            if (ActiveState == null && StartState != null)
                SetState(StartState);
        }

        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null)
                return null;
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
                return GameObject;
            return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
        }

        public void Event(FsmEvent fsmEvent)
        {
            if (fsmEvent != null)
                Event(fsmEvent.Name);
        }

        // Takes the active state's transition for the event at once; an event without one is ignored.
        public void Event(string eventName)
        {
            if (ActiveState == null || eventName == null || exiting)
                return;
            string to = ActiveState.GetTransition(eventName);
            if (to == null)
                return;
            FsmState next = GetState(to);
            if (next == null)
            {
                Debug.LogError("FSM " + Name + ": no state " + to + " for event " + eventName);
                return;
            }
            SwitchState(next);
        }

        // A null target means this FSM.
        public void Event(FsmEventTarget eventTarget, FsmEvent fsmEvent)
        {
            // Only Self is told apart: every other target sends to all FSMs on the resolved
            // GameObject. PlayMaker can also send to one named FSM, broadcast to all FSMs, or
            // reach the host and sub-FSMs.
            if (eventTarget == null || eventTarget.target == FsmEventTarget.EventTarget.Self)
            {
                Event(fsmEvent);
                return;
            }
            GameObject go = GetOwnerDefaultTarget(eventTarget.gameObject);
            if (go == null)
                return;
            foreach (PlayMakerFSM f in go.GetComponents<PlayMakerFSM>())
                f.Fsm.Event(fsmEvent);
        }

        public void SetState(string stateName)
        {
            FsmState s = GetState(stateName);
            if (s == null)
                Debug.LogError("FSM " + Name + ": no state " + stateName);
            else
                SwitchState(s);
        }

        /// <summary>
        /// Entering a state runs at once, with no limit on chained transitions, unlike PlayMaker,
        /// which stops an FSM that exceeds its max loop count of state changes in one frame.
        /// </summary>
        void SwitchState(FsmState next)
        {
            if (ActiveState != null)
            {
                exiting = true;
                foreach (FsmStateAction a in ActiveState.Actions)
                {
                    if (a.Enabled)
                        a.OnExit();
                }
                exiting = false;
            }
            entries++;
            int entry = entries;
            ActiveState = next;
            finishedSent = false;
            foreach (FsmStateAction a in next.Actions)
            {
                Bind(next, a);
                a.Finished = false;
            }
            foreach (FsmStateAction a in next.Actions)
            {
                if (!a.Enabled)
                    continue;
                a.OnEnter();
                if (entry != entries)
                    return;
            }
            CheckFinished();
        }

        internal void Update()
        {
            Pass(0);
        }

        internal void FixedUpdate()
        {
            Pass(1);
        }

        internal void LateUpdate()
        {
            Pass(2);
        }

        void Pass(int step)
        {
            if (ActiveState == null)
                return;
            int entry = entries;
            foreach (FsmStateAction a in ActiveState.Actions)
            {
                if (!a.Enabled || a.Finished)
                    continue;
                if (step == 0)
                    a.OnUpdate();
                else if (step == 1)
                    a.OnFixedUpdate();
                else
                    a.OnLateUpdate();
                if (entry != entries)
                    return;
            }
            CheckFinished();
        }

        // FINISHED goes out once, when every enabled action of the active state has finished.
        void CheckFinished()
        {
            if (finishedSent)
                return;
            foreach (FsmStateAction a in ActiveState.Actions)
            {
                if (a.Enabled && !a.Finished)
                    return;
            }
            finishedSent = true;
            Event(FsmEvent.Finished);
        }
    }

    public class FsmState
    {
        FsmStateAction[] actions = new FsmStateAction[0];
        readonly Dictionary<string, string> transitions = new Dictionary<string, string>();

        public FsmState(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public FsmStateAction[] Actions { get { return actions; } }

        // Host API: a new action with its Reset() defaults, as the editor gives them.
        public static T NewAction<T>() where T : FsmStateAction, new()
        {
            T a = new T();
            a.Reset();
            FsmStateAction.PrepareFields(a, null);
            return a;
        }

        public T AddAction<T>() where T : FsmStateAction, new()
        {
            T a = NewAction<T>();
            AddAction(a);
            return a;
        }

        public FsmState AddAction(params FsmStateAction[] added)
        {
            List<FsmStateAction> list = new List<FsmStateAction>(actions);
            list.AddRange(added);
            actions = list.ToArray();
            return this;
        }

        public FsmState AddTransition(string eventName, string toState)
        {
            transitions[eventName] = toState;
            return this;
        }

        internal string GetTransition(string eventName)
        {
            string to;
            return transitions.TryGetValue(eventName, out to) ? to : null;
        }
    }

    public static class FsmTime
    {
        public static void DebugLog()
        {
            Debug.Log("Time: " + Time.time + " DeltaTime: " + Time.deltaTime + " FrameCount: " + Time.frameCount);
        }
    }
}
