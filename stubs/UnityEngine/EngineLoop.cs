// Not a Unity API: the host's part of the stand-in. Steps frames in Unity's order (fixed steps,
// Start, Update, coroutines, animators, audio, LateUpdate, render pass, end of frame, destroys),
// loads levels, clears the scene between tests and sets the host-given Input/Application state.
using System;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static double fixedTime;

        public static void Step(float seconds)
        {
            Time.frameCount++;
            Time.deltaTime = seconds * Time.timeScale;
            SendStart();
            if (Time.fixedDeltaTime > 0) fixedTime += Time.deltaTime;
            else fixedTime = 0;
            while (Time.fixedDeltaTime > 0 && fixedTime >= Time.fixedDeltaTime - 1e-6)
            {
                fixedTime -= Time.fixedDeltaTime;
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
                Rigidbody2D.StepAll(Time.fixedDeltaTime);
                Coroutine.ResumeFixed();
                Time.deltaTime = frameDelta;
            }
            SendStart();
            Send("Update");
            Coroutine.ResumeUpdate();
            Animator.StepAll(Time.deltaTime);
            AudioSource.StepAll(Time.deltaTime);
            Send("LateUpdate");
            Camera.RenderAll();
            Coroutine.ResumeEndOfFrame();
            Object.DestroyPending();
            Input.buttonsDown.Clear();
            // Time.time is the time at the beginning of a frame: the earlier frames' sum.
            Time.time += Time.deltaTime;
        }

        static void SendStart()
        {
            foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
            {
                if (mb.started || mb.destroyed || !mb.isActiveAndEnabled) continue;
                mb.started = true;
                mb.Call("Start");
            }
        }

        static void Send(string message)
        {
            foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) mb.Call(message);
        }

        public static void LoadLevel(string name, int index = 0)
        {
            foreach (GameObject go in GameObject.sceneObjects.ToArray())
                if (go.transform.m_Parent == null && !go.keepOnLoad) Object.DestroyImmediate(go);
            Application.loadedLevelName = name;
            foreach (MonoBehaviour mb in MonoBehaviour.all.ToArray())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) mb.Call("OnLevelWasLoaded", index, true);
        }

        public static void Clear()
        {
            foreach (GameObject go in GameObject.sceneObjects)
            {
                go.destroyed = true;
                foreach (Component c in go.m_Components) c.destroyed = true;
            }
            GameObject.sceneObjects.Clear();
            MonoBehaviour.all.Clear();
            Coroutine.running.Clear();
            Object.pendingDestroy.Clear();
            Resources.loaded.Clear();
            Physics2D.Clear();
            Time.deltaTime = 0;
            Time.time = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            fixedTime = 0;
            Input.buttonsDown.Clear();
            Input.joystickNames = new string[0];
            Application.isEditor = false;
            Application.loadedLevelName = "";
            Application.persistentDataPath = Application.defaultDataPath;
        }

        // The button counts as pressed down until the end of the next Step.
        public static void PressButton(string buttonName) { Input.buttonsDown.Add(buttonName); }

        public static void SetJoystickNames(params string[] names) { Input.joystickNames = names; }

        public static void SetEditor(bool isEditor) { Application.isEditor = isEditor; }

        public static void SetPersistentDataPath(string path) { Application.persistentDataPath = path; }
    }
}
