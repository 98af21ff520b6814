/*
 * Stops the shared music player if an instance exists, and finishes immediately either way.
 */
namespace Clock.Actions
{
    [HutongGames.PlayMaker.ActionCategory("Clock")]
    public class MusicStop : HutongGames.PlayMaker.FsmStateAction
    {
        public override void OnEnter()
        {
            if (MusicPlayer.instance != null)
            {
                MusicPlayer.instance.Stop();
            }

            Finish();
        }
    }
}
