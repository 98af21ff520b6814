/*
 * Pauses or stops one audio clip on the NPC's AudioProxy, adding the proxy if it is missing, and
 * finishes in the same frame it enters.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	public class NPCStopAudio : FsmStateAction
	{
		public NPCStopAudio()
		{
			
		}
		
		[RequiredField]
		[HutongGames.PlayMaker.Tooltip("Who is playing audio?")]
		public FsmOwnerDefault npc;

		[ObjectType(typeof(AudioClip))]
		[RequiredField]
		public FsmObject audioClip;

		public enum StopType
		{
			Pause, Stop
		}

		public StopType type;

		AudioProxy _proxy;

		public AudioClip typedAudioClip
		{
			get
			{
				return audioClip.Value as AudioClip;
			}
		}

		public override void Reset()
		{
			npc = null;
			audioClip = null;
		}

		public override void OnEnter()
		{
			GameObject npcObj = Fsm.GetOwnerDefaultTarget(npc);
			
			_proxy = npcObj.GetComponent<AudioProxy>();
			
			if(_proxy == null)
			{
				_proxy = npcObj.AddComponent<AudioProxy>();
			}

			// The clip is passed to the proxy, so only that clip is paused or stopped.
			switch(type)
			{
			case StopType.Pause:
				_proxy.PauseAudio(typedAudioClip);
				break;
			case StopType.Stop:
				_proxy.StopAudio(typedAudioClip);
				break;
			}

			Finish();
		}
	}
}
