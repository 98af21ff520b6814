/*
 * Starts the named track on the shared music player when one exists, then finishes at once either
 * way.
 */
namespace Clock.Actions
{
    [HutongGames.PlayMaker.ActionCategory("Clock")]
    public class MusicPlay : HutongGames.PlayMaker.FsmStateAction
    {
        public HutongGames.PlayMaker.FsmString musicName;

        public override void Reset()
        {
            musicName = null;
        }

        public override void OnEnter()
        {
            if (MusicPlayer.instance != null)
            {
                MusicPlayer.instance.Play(musicName.Value);
            }
            Finish();
        }
    }
}
