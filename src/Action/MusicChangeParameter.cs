/*
 * Sets the music player's pitch from an FSM float, once on entering the state, or again on every
 * update when isEveryFrame is set.
 */
using UnityEngine;

namespace Clock.Action
{
    [HutongGames.PlayMaker.ActionCategory("Clock")]
    public class MusicChangeParameter : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.HasFloatSlider(-3, 3)]
        public HutongGames.PlayMaker.FsmFloat pitch;

        public bool isEveryFrame;

        public override void Reset()
        {
            pitch = new HutongGames.PlayMaker.FsmFloat() { UseVariable = true};
        }

        public override void OnEnter()
        {
            DoChangeParameter();

            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoChangeParameter();
        }

        void DoChangeParameter()
        {
            // No call is made while there is no player instance or the pitch is set to none, so
            // the current pitch stays as it is.
            if (MusicPlayer.instance != null && !pitch.IsNone)
            {
                MusicPlayer.instance.ChangePitch(pitch.Value);
            }
        }
    }
}
