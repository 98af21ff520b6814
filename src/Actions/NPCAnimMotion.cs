/*
 * Plays an animator state on the owner object and each frame moves its transform by the root
 * displacement that CharacterAnimation computes from the playing clips, optionally steering it
 * toward a point, a target object or along way points. OnEnter picks a start time, plays or
 * cross-fades, and restores way-point progress from a CounterObject keyed by GetWayName. OnUpdate
 * and OnExit both call DoAnimMotion, which uses lastFrameCount to move at most once per frame.
 * DoAnimMotion translates the target, stores the wrapped normalized time, syncs phase through a
 * CounterObject, and sends reach-point or animation-finish events; OnUpdate sends the countdown
 * event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Text;
using HutongGames.PlayMaker;

namespace Clock.Actions
{
	[HutongGames.PlayMaker.Tooltip("This action will read animator state, and directly apply motion for animation")]
	[HutongGames.PlayMaker.ActionCategory("Character 2d")]
	public class NPCAnimMotion : FsmStateAction
	{
		public NPCAnimMotion()
		{
		}
		#region Public Variabels
		[RequiredField]
		[CheckForComponent(typeof(Animator), typeof(CharacterAnimation))]
		[HutongGames.PlayMaker.Tooltip("Game object need to be apply animation, require CharacterAnimation component attached")]
		public FsmOwnerDefault gameObject;

		[HutongGames.PlayMaker.Tooltip("State name to play in animator")]
		public FsmString stateName;
		[HutongGames.PlayMaker.Tooltip("State name to play in animator")]
		public FsmInt stateNameHash;
		[HutongGames.PlayMaker.Tooltip("Layer index of target state")]
		public FsmInt layerIndex;
		[HutongGames.PlayMaker.Tooltip("Speed parameter name")]
		public FsmString speedParamName;
		[HutongGames.PlayMaker.Tooltip("Speed parameter of the state")]
		public FsmFloat speed;

		[ActionSection("Play")]
		public PlayType playType;
		public FsmFloat fixedNormalizedTime;
		public bool syncPhase;

		[HutongGames.PlayMaker.Tooltip("False to let Transition Duration treated as percent")]
		public bool fixedDuration = false;
		[HutongGames.PlayMaker.Tooltip("Parameter for CrossFade type play")]
		public FsmFloat transitionDuration;

		[HutongGames.PlayMaker.Tooltip("Mode of motion")]
		[ActionSection("Motion")]
		public MotionMode mode;
		[HutongGames.PlayMaker.Tooltip("Mode of CrossFade motion")]
		public CrossFadeMotionMode previousMode;

		[ActionSection("Motion Parameter")]
		public FsmVector3 givenPoint;
		[ActionSection("Motion Parameter")]
		public FsmGameObject givenTarget;
		[ActionSection("Motion Parameter")]
		public FsmGameObject[] wayPoints;
		public bool isBezierWayPoints = false;

		[ActionSection("Event")]
		public FsmEventTarget eventTarget;
		public FsmEvent reachPointEvent;
		public FsmEvent animationFinishEvent;

		[ActionSection("Time")]
		public bool useCountdown;
		public FsmFloat countDownTime;
		public FsmEvent reachTimeEvent;

		[ActionSection("Storage")]
		[UIHint(UIHint.Variable)]
		public FsmFloat storeFixedNormalizedTime;
		
		public enum PlayType
		{
			Play, CrossFade, None
		}

		public enum MotionMode
		{
			OriginOffset, GivenPoint, GivenTarget, GivenWayPoints, NoMotion
		}

		public enum CrossFadeMotionMode
		{
			NoPreviousMotion, OriginPreviousMotion
		}
		#endregion

		/// <summary>
		/// Time.deltaTime saved at the end of OnEnter and of each OnUpdate, so DoAnimMotion works
		/// with the previous frame's value.
		/// </summary>
		float lastDeltaTime;
		float countingTime;
		/// <summary>
		/// Frame of the last applied motion; DoAnimMotion does nothing on this frame or any earlier
		/// one.
		/// </summary>
		int lastFrameCount;
		/// <summary>
		/// Set in OnEnter and cleared after the first OnUpdate, so the animation-finish check never
		/// runs on that first update.
		/// </summary>
		bool isFirstFrame;

		GameObject target;
		Animator animator;
		CharacterAnimation charAnim;
		/// <summary>
		/// Index of the way point last passed; the segment walked ends at wayPointIndex + 1 going
		/// forward, or at wayPointIndex going backward.
		/// </summary>
		int wayPointIndex;
		/// <summary>
		/// Progress along the Bezier through all way points, from 0 to 1.
		/// </summary>
		float bezierPercent;

		/// <summary>
		/// Defaults: speed 1 on the "Speed" parameter, plain Play with fixedNormalizedTime left as
		/// None, and origin-offset motion.
		/// </summary>
		public override void Reset()
		{
			gameObject = null;
			stateName = null;
			layerIndex = null;

			speedParamName = "Speed";
			speed = 1;

			playType = PlayType.Play;
			fixedNormalizedTime = new FsmFloat() { UseVariable = true };
			syncPhase = true;

			fixedDuration = false;
			transitionDuration = 0f;
			mode = MotionMode.OriginOffset;
			previousMode = CrossFadeMotionMode.OriginPreviousMotion;

			givenPoint = null;
			givenTarget = null;
			wayPoints = null;

			useCountdown = false;
			countDownTime = null;
			reachTimeEvent = null;
			storeFixedNormalizedTime = null;
		}

		public override void OnEnter()
		{
			target = Fsm.GetOwnerDefaultTarget(gameObject);
			animator = target.GetComponent<Animator>();
			charAnim = target.GetComponent<CharacterAnimation>();

			if (useCountdown)
			{
				// A non-positive countdown sends reachTimeEvent and calls Finish on entry.
				if (countDownTime.Value <= 0)
				{
					Fsm.Event(eventTarget, reachTimeEvent);
					Finish();
				}
				countingTime = 0f;
			}

			/* Preparing */
			var state = animator.GetCurrentAnimatorStateInfo(layerIndex.Value);
			// True when the animator's current speed parameter and the new speed have opposite
			// signs, e.g. -1 * 1 < 0, so playback direction is reversing; a zero on either side
			// gives false.
			bool speedNegative = animator.GetFloat(speedParamName.Value) * speed.Value < 0;
			bool sameState = state.IsName(stateName.Value);
			animator.SetFloat(speedParamName.Value, speed.Value);

			/* Handle start position */
			float rFixedNormalizedTime = float.NegativeInfinity;
			// Reversing inside the same state with no fixed time mirrors the current position,
			// e.g. normalizedTime 2.3 on a looping state wraps to 0.3 and starts at 0.7.
			if (fixedNormalizedTime.IsNone && sameState && speedNegative)
			{
				rFixedNormalizedTime = state.normalizedTime;
				// A non-looping state outside [0,1) is not mirrored: at or past 1 it restarts at
				// 0, below 0 it restarts at 1.
				if (state.loop || !(rFixedNormalizedTime >= 1 || rFixedNormalizedTime < 0))
				{
					rFixedNormalizedTime = GetRFixedNormalizedTime(rFixedNormalizedTime);
				}
				else
				{
					if (rFixedNormalizedTime >= 1)
					{
						rFixedNormalizedTime = 0;
					}
					else
					{
						rFixedNormalizedTime = 1;
					}
				}
			}
			else if (!fixedNormalizedTime.IsNone)
			{
				// An explicit start time is wrapped into [0,1) and mirrored for negative speed,
				// e.g. 0.2 at speed -1 starts at 0.8.
				if (speed.Value < 0)
					rFixedNormalizedTime = GetRFixedNormalizedTime(fixedNormalizedTime.Value);
				else
					rFixedNormalizedTime = GetFixedNormalizedTime(fixedNormalizedTime.Value);
			}
		
			/* Play state */
			switch (playType)
			{
			case PlayType.Play:
				animator.Play(stateName.Value, layerIndex.Value, rFixedNormalizedTime);
				break;
			case PlayType.CrossFade:
				float transitionDur = transitionDuration.Value;
				if (fixedDuration)
				{
					// When fixedDuration is set, the duration is in seconds and becomes a fraction of
					// the current state's length, so 0.25 s on a 2 s state gives 0.125.
					transitionDur /= state.length;
				}
				animator.CrossFade(stateName.Value, transitionDur, layerIndex.Value, rFixedNormalizedTime);
				break;
			}
			isFirstFrame = true;
			lastFrameCount = Time.frameCount;
			// On a reversal lastFrameCount is one frame ahead, so no motion is applied on the next
			// frame either.
			if (speedNegative)
			{
				lastFrameCount++;
			}

			// Way-point progress is read back from a CounterObject under the key from GetWayName,
			// so entering again with the same state and way points resumes at the saved index and
			// percent.
			if (mode == MotionMode.GivenWayPoints)
			{
				CounterObject co = target.GetComponent<CounterObject>();
				if(co != null)
				{
					wayPointIndex = co.FindWayPointIndex(GetWayName());
					bezierPercent = co.FindBezierPercent(GetWayName());
				}
			}

			lastDeltaTime = Time.deltaTime;
		}

		public override void OnUpdate()
		{
			DoAnimMotion();
			isFirstFrame = false;
			if (useCountdown)
			{
				countingTime += Time.deltaTime;
				if (countingTime >= countDownTime.Value)
				{
					Fsm.Event(eventTarget, reachTimeEvent);
					Finish();
				}
			}
			lastDeltaTime = Time.deltaTime;
		}

		public override void OnExit()
		{
			DoAnimMotion(true);
		}

		/// <summary>
		/// Sums each clip's displacement times its blend weight, current-state clips into offset
		/// and next-state clips into motion, scales both by lossyScale, redirects motion for the
		/// chosen mode and translates the target.
		/// </summary>
		void DoAnimMotion(bool isLastFrame=false)
		{
			if (Time.frameCount <= lastFrameCount)
				return;

			var motion = Vector2.zero;
			var offset = Vector2.zero;

			var state = animator.GetCurrentAnimatorStateInfo(layerIndex.Value);
			var nextState = animator.GetNextAnimatorStateInfo(layerIndex.Value);
			// Current-state clips count only when a CrossFade keeps previous motion, or when
			// another play type has motion enabled.
			if (playType == PlayType.CrossFade && previousMode != CrossFadeMotionMode.NoPreviousMotion
				|| playType != PlayType.CrossFade && mode != MotionMode.NoMotion)
			{
				foreach (var clipMot in animator.GetCurrentAnimatorClipInfo(layerIndex.Value))
				{
					if (state.length > 0)
					{
						// s is the clip time covered by the last frame, e.g. animator speed 1,
						// speed 2 and delta 0.02 give 0.04, so a 2 s state at n 0.5 is evaluated
						// from 0.96 to 1.0.
						var s = animator.speed * speed.Value * lastDeltaTime;
						var n = state.normalizedTime;
						// For negative speed the position is measured from the clip end, matching
						// the mirrored start times chosen in OnEnter.
						if (speed.Value < 0) n = 1 - n;
						if (!state.loop)
							offset += charAnim.AnimEvaluateDeltaNoPeriod(clipMot.clip, state.length * n - s, s) * clipMot.weight;
						else
							offset += charAnim.AnimEvaluateDelta(clipMot.clip, state.length * n - s, s) * clipMot.weight;
					}
				}
			}
			// Next-state clips only exist during a transition; they feed motion whenever the mode
			// is not NoMotion.
			if (mode != MotionMode.NoMotion)
			{
				foreach (var clipMot in animator.GetNextAnimatorClipInfo(layerIndex.Value))
				{
					if (nextState.length > 0)
					{
						var s = animator.speed * speed.Value * lastDeltaTime;
						var n = nextState.normalizedTime;
						if (speed.Value < 0) n = 1 - n;
						if (!nextState.loop)
							motion += charAnim.AnimEvaluateDeltaNoPeriod(clipMot.clip, nextState.length * n - s, s) * clipMot.weight;
						else
							motion += charAnim.AnimEvaluateDelta(clipMot.clip, nextState.length * n - s, s) * clipMot.weight;
					}
				}
			}
			var lossyScale = target.transform.lossyScale;
			motion.x *= lossyScale.x; motion.y *= lossyScale.y;
			offset.x *= lossyScale.x; offset.y *= lossyScale.y;

			// With Play, or with no next state (length 0), offset joins motion and is steered by
			// the mode below; during a cross-fade it stays apart and is added after steering.
			if (playType == PlayType.Play || Mathf.Approximately(nextState.length, 0f))
			{
				motion += offset;
				offset = Vector2.zero;
			}

			bool reachPoint = false;

			Vector2 relative = Vector2.zero;
			switch (mode)
			{
			case MotionMode.OriginOffset:
			case MotionMode.NoMotion:
				break;

			case MotionMode.GivenPoint:
				relative = (givenPoint.Value - target.transform.position);

				// Moves toward the point by the animation's distance capped at the remaining
				// distance, e.g. 0.3 away with 0.5 of motion moves 0.3 and reaches it; z is
				// dropped in the Vector2.
				motion = relative.normalized * Mathf.Min(relative.magnitude, motion.magnitude);
				if (relative.magnitude <= motion.magnitude)
					reachPoint = true;
				break;

			case MotionMode.GivenTarget:
				relative = givenTarget.Value.transform.position - target.transform.position;

				motion = relative.normalized * Mathf.Min(relative.magnitude, motion.magnitude);
				if (relative.magnitude <= motion.magnitude)
					reachPoint = true;
				break;

			case MotionMode.GivenWayPoints:
				// Forward the destination is the next way point; backward it is the one at
				// wayPointIndex.
				int destinationIndex = wayPointIndex + 1;

				if (speed.Value < 0)
					destinationIndex--;

				if (isBezierWayPoints)
				{
					// The animation distance becomes a fraction of the summed straight lengths
					// between way points, e.g. 0.5 over a 10 unit path advances 0.05, and the move
					// is the difference of the curve points at the old and new fraction.
					float totalDistance = 0;
					for (int i = 0; i < wayPoints.Length - 1; i++)
					{
						totalDistance += Vector3.Distance(wayPoints[i].Value.transform.position, wayPoints[i + 1].Value.transform.position);
					}
					// A zero total length would divide by zero below, so the frame is logged and
					// nothing moves.
					if (totalDistance == 0)
					{
						Debug.LogError(Owner.name + "'s NPCAnimMotion in state: " + Owner.GetComponent<PlayMakerFSM>().ActiveStateName + " has error.");
						return;
					}
					float percentDelta = motion.magnitude / totalDistance;
					Vector3[] waypts = new Vector3[wayPoints.Length];
					for (int i = 0; i < waypts.Length; i++)
						waypts[i] = wayPoints[i].Value.transform.position;

					float originPercent = bezierPercent;
					float destinationPercent = bezierPercent + Mathf.Sign(speed.Value) * percentDelta;
					relative = Helper.GetBezierPoint(waypts, destinationPercent) - Helper.GetBezierPoint(waypts, originPercent);
					motion = relative;

					// Progress is clamped at the path end in the travel direction; hitting 0 or 1
					// reaches the point.
					if (speed.Value < 0)
					{
						if (destinationPercent <= 0)
						{
							bezierPercent = 0;
							reachPoint = true;
						}
						else
						{
							bezierPercent = destinationPercent;
						}
					}
					else
					{
						if (destinationPercent >= 1)
						{
							bezierPercent = 1;
							reachPoint = true;
						}
						else
						{
							bezierPercent = destinationPercent;
						}
					}

					CounterObject co = target.GetComponent<CounterObject>();
					if (co != null)
					{
						co.SetBezierPercent(GetWayName(), bezierPercent);
					}
				}
				else
				{
					// bezierWayPoints not enabled
					relative = wayPoints[destinationIndex].Value.transform.position - target.transform.position;
					// If this frame's motion reaches or passes the next way point, the object
					// snaps to it and the index steps on; on the last segment (index Length - 2
					// forward, 0 backward) reachPoint is set instead.
					if (relative.magnitude <= motion.magnitude)
					{
						motion = relative;
						if (speed.Value < 0)
						{
							if(wayPointIndex == 0)
							{
								reachPoint = true;
							}
							else
							{
								wayPointIndex--;
							}
						}
						else
						{
							if(wayPointIndex == wayPoints.Length - 2)
							{
								reachPoint = true;
							}
							else
							{
								wayPointIndex++;
							}
						}
					}
					else
					{
						// Otherwise it moves toward the way point by the full motion length.
						motion = relative.normalized * motion.magnitude;
					}
					
					CounterObject co = target.GetComponent<CounterObject>();
					if(co != null)
					{
						co.SetWayPointIndex(GetWayName(), wayPointIndex);
					}
				}
				
				
				break;
			}
			// Cross-fade offset left from above is added unsteered.
			motion += offset;

			target.transform.Translate(motion);
			// The stored time is wrapped and mirrored for negative speed, the same form OnEnter
			// takes as fixedNormalizedTime.
			if (speed.Value < 0)
				storeFixedNormalizedTime.Value = GetRFixedNormalizedTime(animator.GetCurrentAnimatorStateInfo(layerIndex.Value).normalizedTime);
			else
				storeFixedNormalizedTime.Value = GetFixedNormalizedTime(animator.GetCurrentAnimatorStateInfo(layerIndex.Value).normalizedTime);
			
			// CounterObject is looked up on the target first, then on the FSM owner.
			CounterObject counter = target.GetComponent<CounterObject>();
			if(counter == null)
			{
				counter = Fsm.Owner.GetComponent<CounterObject>();
			}
			if(syncPhase && counter != null)
			{
				counter.SyncPhase(this);
			}

			// The OnExit call only moves and stores; events and Finish run only on updates.
			if (!isLastFrame)
			{
				lastFrameCount = Time.frameCount;
				
				if (mode == MotionMode.GivenPoint || mode == MotionMode.GivenTarget || mode == MotionMode.GivenWayPoints)
				{
					if (reachPoint)
					{
						Fsm.Event(eventTarget, reachPointEvent);
						// With a countdown running, reaching the point only sends the event and
						// the countdown finishes the action.
						if (!useCountdown)
						{
							Finish();
						}
						return;
					}
				}

				if(!isFirstFrame)
				{
					if(mode == MotionMode.OriginOffset || mode == MotionMode.NoMotion)
					{
						// Animation end is reported once normalizedTime reaches 1 while the
						// current state is the requested one, or when no state name is given.
						if(stateName.IsNone || stateName.Value == string.Empty || state.IsName(stateName.Value))
						{
							if(state.normalizedTime >= 1)
							{
								Fsm.Event(eventTarget, animationFinishEvent);
								if (!useCountdown)
								{
									Finish();
								}
							}
						}
					}
				}
			}
		}

		float GetRFixedNormalizedTime(float input)
		{
			return 1 - GetFixedNormalizedTime(input);
		}

		/// <summary>
		/// Wraps into [0,1) by whole steps, e.g. 2.3 gives 0.3 and -0.25 gives 0.75;
		/// GetRFixedNormalizedTime then mirrors 0.3 to 0.7.
		/// </summary>
		float GetFixedNormalizedTime(float input)
		{
			while (input >= 1)
			{
				input -= 1;
			}
			while (input < 0)
			{
				input += 1;
			}
			return input;
		}

		/// <summary>
		/// Key for CounterObject progress: the state name followed by "|" and each way point's
		/// object name, so the same way points under another state keep separate progress.
		/// </summary>
		public string GetWayName()
		{
			StringBuilder sb = new StringBuilder(stateName.Value);
			foreach(FsmGameObject fgo in wayPoints)
			{
				sb.Append("|" + fgo.Value.name);
			}
			return sb.ToString();
		}
	}
}
