/*
 * Plays an audio clip through an AudioProxy on the NPC, adding one if missing, with the clip
 * position tied to the phase on the NPC's CounterObject. OnEnter applies loop, volume, spatial
 * blend and pitch; the first OnUpdate seeks the clip, and every update reapplies pitch and starts
 * the clip when it is not playing and the phase time falls inside it.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[ActionCategory("Clock")]
	public class NPCAudio : FsmStateAction
	{
		public NPCAudio()
		{
		}
		
		[RequiredField]
		[HutongGames.PlayMaker.Tooltip("Who is playing audio?")]
		public FsmOwnerDefault npc;
		
		[ObjectType(typeof(AudioClip))]
		[RequiredField]
		public FsmObject audioClip;
		
		public FsmBool isLoop;
		
		[HasFloatSlider(0, 1)]
		public FsmFloat volume;

		[HasFloatSlider(0, 1)]
		public FsmFloat spatialBlend;

		public FsmFloat speed;

		public FsmFloat preBlankTime;
		
		public FsmFloat postBlankTime;
		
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
			isLoop = false;
			volume = 1;
			speed = 1;
			preBlankTime = 0f;
			postBlankTime = 0f;
		}

		public override void OnEnter()
		{
			GameObject npcObj = Fsm.GetOwnerDefaultTarget(npc);
			
			_proxy = npcObj.GetComponent<AudioProxy>();
			
			if(_proxy == null)
			{
				_proxy = npcObj.AddComponent<AudioProxy>();
			}
			
			_proxy.SetAudio(typedAudioClip);
			_proxy.SetAudioLoop(typedAudioClip, isLoop.Value);
			_proxy.SetAudioVolume(typedAudioClip, volume.Value);
			_proxy.SetSpatialBlend(typedAudioClip, spatialBlend.Value);
			_proxy.SetAudioPitch(typedAudioClip, speed.Value);

			// The seek needs the CounterObject phase, so it waits for the first OnUpdate.
			isFirstFrame = true;
		}
		
		bool isFirstFrame;
		
		public override void OnUpdate()
		{
			if(isFirstFrame)
			{
				CounterObject counter = Fsm.GetOwnerDefaultTarget(npc).GetComponent<CounterObject>();
				float percent = counter.topPhase.statePercent;
				float period = counter.topPhase.statePeriod;
				// Phase time is percent times period, shifted by preBlankTime, e.g. 0.5 of a 4 s
				// period with preBlankTime 1 gives 1 s; results are clamped to the clip length.
				float timePos = percent * period;
				float rawPos = timePos - preBlankTime.Value;
				float pos = Mathf.Clamp(rawPos, 0f, typedAudioClip.length);
				_proxy.SetAudioTime(typedAudioClip, pos);
				
				isFirstFrame = false;
			}
			DoAudio();
		}

		public override void OnExit()
		{

		}

		void DoAudio()
		{
			_proxy.SetAudioPitch(typedAudioClip, speed.Value);
			
			if (!_proxy.IsPlaying(typedAudioClip))
			{
				CounterObject counter = Fsm.GetOwnerDefaultTarget(npc).GetComponent<CounterObject>();
				float percent = counter.topPhase.statePercent;
				float period = counter.topPhase.statePeriod;
				float timePos = percent * period;
				float rawPos = timePos - preBlankTime.Value;
				// if in audio range
				if(rawPos >= 0 && rawPos < typedAudioClip.length)
				{
					_proxy.PlayAudio(typedAudioClip);
				}
			}
		}
	}
}
