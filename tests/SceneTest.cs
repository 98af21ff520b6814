using System;
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Tests
{
    /// <summary>
    /// Base of every test: the stand-in holds one scene, so each test starts and ends with it cleared.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest() { EngineLoop.Clear(); }

        public void Dispose() { EngineLoop.Clear(); }

        /// <summary>Steps the given number of frames of dt seconds each.</summary>
        protected static void Step(int frames = 1, float dt = 0.02f)
        {
            for (int i = 0; i < frames; i++)
                EngineLoop.Step(dt);
        }

        /// <summary>A solid box collider of size (w, h) centred at (x, y).</summary>
        internal static GameObject Box(float x, float y, float w, float h)
        {
            var go = new GameObject("Box");
            go.transform.position = new Vector3(x, y, 0);
            go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
            return go;
        }

        internal static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>A GameObject with a PlayMakerFSM whose one state holds the action.</summary>
        protected static T AddActionFsm<T>(GameObject go, out PlayMakerFSM fsm, string state = "State") where T : FsmStateAction, new()
        {
            fsm = go.AddComponent<PlayMakerFSM>();
            T action = FsmState.NewAction<T>();
            fsm.AddState(state, action);
            return action;
        }
    }
}
