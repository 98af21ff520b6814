/*
 * Switches the player's state machine between its own input and external input by setting its
 * UsingExternalInput flag from isBlocking, either once or every frame. Each call also zeroes the
 * four external axis variables, so turning external input on leaves the player without input until
 * something writes those axes.
 */
using HutongGames.PlayMaker;

namespace Clock.Actions
{
    [ActionCategory("Character 2d")]
    public class NewController2dBlockInput : FsmStateAction
    {
        [RequiredField]
        [CheckForComponent(typeof(CharacterController2DNew))]
        public FsmGameObject player;
        public FsmBool isBlocking;
        public bool isEveryFrame;

        private PlayMakerFSM playerFSM;

        public override void Reset()
        {
            player = null;
            isBlocking = false;
            isEveryFrame = false;
        }

        public override void OnEnter()
        {
            // The first PlayMakerFSM on the player is cached on enter; if there is none, every
            // call logs and returns.
            playerFSM = player.Value.GetComponent<PlayMakerFSM>();
            DoBlockInput();
            if (!isEveryFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoBlockInput();
        }

        void DoBlockInput()
        {
            if (playerFSM == null)
            {
                UnityEngine.Debug.Log("Error happend");
                return;
            }
            playerFSM.FsmVariables.FindFsmBool("UsingExternalInput").Value = isBlocking.Value;
            playerFSM.FsmVariables.FindFsmFloat("ExHoriAxis").Value = 0;
            playerFSM.FsmVariables.FindFsmFloat("ExVertAxis").Value = 0;
            playerFSM.FsmVariables.FindFsmFloat("ExAbsorbAxis").Value = 0;
            playerFSM.FsmVariables.FindFsmFloat("ExGiveAxis").Value = 0;
        }
    }
}
