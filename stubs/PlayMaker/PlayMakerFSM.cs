// Part of the small replacement for PlayMaker, written from the callers: the PlayMakerFSM component
// (global namespace, as src/ uses it) that runs its Fsm from the engine's messages, and ActionHelpers.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
    Fsm fsm;

    public Fsm Fsm
    {
        get
        {
            if (fsm == null)
                fsm = new Fsm(this);
            return fsm;
        }
    }

    public string FsmName { get { return Fsm.Name; } set { Fsm.Name = value; } }

    public FsmState[] FsmStates { get { return Fsm.States; } }

    public string ActiveStateName { get { return Fsm.ActiveState == null ? "" : Fsm.ActiveState.Name; } }

    public FsmVariables FsmVariables { get { return Fsm.Variables; } }

    // Host API: adds a state; the first state added becomes the start state unless one is set.
    public FsmState AddState(string name, params FsmStateAction[] actions)
    {
        return Fsm.AddState(name, actions);
    }

    public void SetState(string stateName)
    {
        Fsm.SetState(stateName);
    }

    void Awake()
    {
        Fsm.Awake();
    }

    void Start()
    {
        Fsm.Start();
    }

    void Update()
    {
        Fsm.Update();
    }

    void FixedUpdate()
    {
        Fsm.FixedUpdate();
    }

    void LateUpdate()
    {
        Fsm.LateUpdate();
    }
}

namespace HutongGames.PlayMaker
{
    public static class ActionHelpers
    {
        // An empty name takes the first FSM on the object.
        public static PlayMakerFSM GetGameObjectFsm(this GameObject go, string fsmName)
        {
            if (go == null)
                return null;
            foreach (PlayMakerFSM f in go.GetComponents<PlayMakerFSM>())
            {
                if (string.IsNullOrEmpty(fsmName) || f.FsmName == fsmName)
                    return f;
            }
            return null;
        }
    }
}
