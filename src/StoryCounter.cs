/*
 * Describes one phase of a story counter as parallel lists of FSM state names and their durations.
 * It maps a progress percent across the whole phase to the state that percent falls in and to the
 * progress within that state. Init reads a PlayMaker FSM on a game object to learn, per state,
 * which animator state, layer or talk content it drives and how it moves. The lookups by name
 * search forward, reverse and recover names in turn, and they share periods by index. Two further
 * classes only hold plain fields.
 */
using System;
using UnityEngine;

using Actions = Clock.Actions;

namespace Clock
{
	[Serializable]
	public class CounterPhase : ICloneable
	{
		public string name;
		/// <summary>
		/// stateNames, statePeriods, and, where filled, reverseStateNames and recoverStateNames are
		/// read at matching indexes, so entry i of each belongs to the same step.
		/// </summary>
		public string[] stateNames;
		public string[] reverseStateNames;
		public string[] recoverStateNames;
		public float[] statePeriods;

		public CounterPhase()
		{
			name = "No name";
			stateNames = new string[0];
			reverseStateNames = new string[0];
			recoverStateNames = new string[0];
			statePeriods = new float[0];
		}
		
		public int lastStateNameHash { get; set; }
		public float lastNormalizedTime { get; set; }
		
		public bool isInitialized { get; private set; }
		
		// Props
		public string[] animatorStateNames { get; set; }
		public string[] talkContent { get; set; }
		public string[] talkStateNames { get; set; }
		public int[] animatorLayerIndexs { get; set; }
		public StateType[] stateTypes { get; set; }
		
		public enum StateType
		{
			Origin,
			Distance,
			Talk,
		}

		/// <summary>
		/// The sum of all state periods; every percent in this class is a share of it.
		/// </summary>
		public float totalPeriod
		{
			get
			{
				float totalPeriod = 0.0f;
				foreach (float statePeriod in this.statePeriods)
				{
					totalPeriod += statePeriod;	
				}
				
				return totalPeriod;
			}
		}
		
		public float percent { get; set; }
		/// <summary>
		/// Progress through the current state alone: periods of 1 and 3 at percent 0.5 fall in
		/// state 1, which starts at 0.25 and spans 0.75, giving 0.33.
		/// </summary>
		public float statePercent 
		{
			get 
			{
				float passedPeriod = 0.0f;
				
				for (int i = 0; i < this.currentStateIndex; i++) 
				{
					passedPeriod += this.statePeriods[i]/this.totalPeriod;
				}
				
				return (this.percent - passedPeriod) / (statePeriods[this.currentStateIndex]/this.totalPeriod);
			}
		}
		
		public float statePeriod
		{ 
			get 
			{
				return statePeriods[this.currentStateIndex];
			}
		}
		
		public string stateName 
		{
			get 
			{
				return this.stateNames[this.currentStateIndex];
			}
		}
		
		public bool isReverseCounting { get; set; }
		
		/// <summary>
		/// Forward counting walks the cumulative shares upward and picks the first state whose end
		/// is past percent, while reverse counting walks downward from 1 and picks the first state
		/// whose start is below it. With periods of 1 and 3, the boundary 0.25 lands in state 1
		/// forward and in state 0 in reverse. Percents outside the range fall back to the last
		/// state forward or the first state in reverse.
		/// </summary>
		private int currentStateIndex
		{
			get
			{
				if (!this.isReverseCounting)
				{
					float passedPeriod = 0;
					
					for (int i = 0; i < this.statePeriods.Length; i++) 
					{
						passedPeriod += this.statePeriods[i]/this.totalPeriod;
						
						if (this.percent < passedPeriod)
						{
							return i;	
						}
					}
					
					return this.statePeriods.Length - 1;
				}
				else
				{
					float passedPeriod = 1;
					
					for (int i = this.statePeriods.Length - 1; i >= 0; i--) 
					{
						passedPeriod -= this.statePeriods[i]/this.totalPeriod;
						
						if (this.percent > passedPeriod)
						{
							return i;	
						}
					}
					
					return 0;
				}
			}
		}
		
		/// <summary>
		/// Copies only the configured names and periods, and the arrays are shared by reference.
		/// The runtime properties set by Init and the percent and direction are not copied, so a
		/// clone needs its own Init. Empty recover names are padded with nulls to the state count
		/// so that Init can index them.
		/// </summary>
		public object Clone()
		{
			CounterPhase newPhase = new CounterPhase();
			
			newPhase.name = this.name;

			newPhase.stateNames = this.stateNames;
			newPhase.reverseStateNames = this.reverseStateNames;
			newPhase.recoverStateNames = this.recoverStateNames;

			newPhase.statePeriods = this.statePeriods;

			if (newPhase.recoverStateNames == null || newPhase.recoverStateNames.Length == 0)
				newPhase.recoverStateNames = new string[newPhase.stateNames.Length];

			return newPhase;
		}

		/// <summary>
		/// Fills the per-state runtime arrays, one slot per state name, from NPCAnimMotion and
		/// NPCTalk actions found in the named FSM. When the main state has no such action, it falls
		/// back to the recover state's actions.
		/// </summary>
		public void Init(GameObject gameObject, string fsmName)
		{
			var counterFSM = HutongGames.PlayMaker.ActionHelpers.GetGameObjectFsm(gameObject, fsmName);
			var animator = gameObject.GetComponent<Animator>();

			this.animatorStateNames = new string[stateNames.Length];
			this.talkStateNames = new string[stateNames.Length];
			this.talkContent = new string[stateNames.Length];
			this.animatorLayerIndexs = new int[stateNames.Length];

			this.stateTypes = new StateType[stateNames.Length];
			
			// The FSM data is set up when it is not yet initialized, before its states are
			// searched for actions.
			if (!counterFSM.Fsm.Initialized)
				counterFSM.Fsm.InitData();

			for (int i = 0; i < this.stateNames.Length; i++)
			{
				// 取得 Phase 設定之 State 的 Action
				var counterAction = gameObject.FindActionInState<Actions.NPCAnimMotion>(fsmName, this.stateNames[i]);

				if (counterAction == null && !string.IsNullOrEmpty(this.recoverStateNames[i]))
					counterAction = gameObject.FindActionInState<Actions.NPCAnimMotion>(fsmName, this.recoverStateNames[i]);

				// 取得 Phase 設定之 State 的 對話 Action
				var counterTalkAction = gameObject.FindActionInState<Actions.NPCTalk>(fsmName, this.stateNames[i]);

				if (counterTalkAction == null && !string.IsNullOrEmpty(this.recoverStateNames[i]))
					counterTalkAction = gameObject.FindActionInState<Actions.NPCTalk>(fsmName, this.recoverStateNames[i]);
				
				// 如果該 State 的 Motion  Action 不存在, 或是它不是 Attach , 則指定為 Talk
				if (counterAction == null || !counterAction.syncPhase)
				{
					// 連對話都無, Error
					if (counterTalkAction == null)
					{
						// A state with neither action keeps its default slots: type Origin, with
						// no names.
						Debug.LogError(gameObject.name + ": " + this.stateNames[i] + " can\'t find NPCAnimMotion");
					}
					else
					{
						this.talkStateNames[i] = counterTalkAction.talkStateName.Value;
						this.talkContent[i] = counterTalkAction.talkContent.Value;

						this.stateTypes[i] = StateType.Talk;
					}
				}
				// 是與 Phase Attach 的 Motion Action
				else
				{
					this.animatorStateNames[i] = counterAction.stateName.Value;
					this.animatorLayerIndexs[i] = counterAction.layerIndex.Value;

					// Waypoint-driven motion is marked Distance; any other attached motion is
					// marked Origin.
					if (counterAction.mode == Actions.NPCAnimMotion.MotionMode.GivenWayPoints)
						this.stateTypes[i] = StateType.Distance;
					else
						this.stateTypes[i] = StateType.Origin;
				}
			}
			
			this.isInitialized = true;
		}
		
		/// <summary>
		/// 指定名稱是否與 Phase 的 動作, 返回動作, 後退動作衝突
		/// </summary>
		public bool HasState(string actionStateName)
		{
			foreach (string currentStateName in this.stateNames)
				if (actionStateName == currentStateName)
					return true;

			foreach (string reverseStateName in this.reverseStateNames)
				if (actionStateName == reverseStateName)
					return true;

			foreach (string recoverStateName in this.recoverStateNames)
				if (actionStateName == recoverStateName)
					return true;

			return false;
		}
		
		/// <summary>
		/// The first match wins, in the order current, reverse, recover, and the period comes from
		/// the same index. With periods of 1 and 3, a match on reverseStateNames[1] returns 3; no
		/// match returns 0.
		/// </summary>
		public float GetStatePeriodByFSMStateName(string name)
		{
			// Current States
			for (int i = 0; i < this.stateNames.Length; i++)
			{
				if (this.stateNames[i] == name)
				{
					return this.statePeriods[i];
				}
			}
				
			// Reverse States
			for (int i = 0; i < this.reverseStateNames.Length; i++)
			{
				if (this.reverseStateNames[i] == name)
				{
					return this.statePeriods[i];
				}
			}

			// Recover States
			for (int i = 0; i < this.recoverStateNames.Length; i++)
			{
				if (this.recoverStateNames[i] == name)
				{
					return this.statePeriods[i];
				}
			}

			// Not Found
			return 0.0f;
		}
		
		/// <summary>
		/// Runs the same search but returns the state's share of totalPeriod: the match above gives
		/// 3 of 4, which is 0.75.
		/// </summary>
		public float GetStatePeriodPercentByFSMStateName(string name)
		{
			// Current States
			for (int i = 0; i < this.stateNames.Length; i++)
			{
				if (this.stateNames[i] == name)
				{
					return this.statePeriods[i]/this.totalPeriod;
				}
			}
				
			// Reverse States
			for (int i = 0; i < this.reverseStateNames.Length; i++)
			{
				if (this.reverseStateNames[i] == name)
				{
					return this.statePeriods[i]/this.totalPeriod;
				}
			}

			// Recover States
			for (int i = 0; i < this.recoverStateNames.Length; i++)
			{
				if (this.recoverStateNames[i] == name)
				{
					return this.statePeriods[i]/this.totalPeriod;
				}
			}

			// Not Found
			return 0.0f;
		}
	}

	public class NPCAnimMotionStorage
	{
		public string stateName;
		public int wayPointIndex;
		public float bezierPercent;
	}

	public class NPCTalkStorage
	{
		public string talkContent;
		public int fontSize;

		public float talkPercent;
		public float bubbleAlpha;

		public Vector2 bubbleSize;
		public Vector3 bubbleOffset;
		
		public string stateName;
	}
}
