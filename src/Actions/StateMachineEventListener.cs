/*
 * Relays Animator state-machine callbacks to any number of subscribers. Callers register and
 * unregister through the Add/Remove pairs, which combine into private multicast delegates. Each
 * override invokes its chain only when it is non-null and passes on everything except the
 * Animator. An unsubscribed callback is silently ignored.
 */
using UnityEngine;

namespace Clock.Actions {
	public class StateMachineEventListener : StateMachineBehaviour {
		/// <summary>
		/// Used for per-state callbacks (enter, update, exit): it receives the state info and the
		/// layer index.
		/// </summary>
		public delegate void StateDelegate(AnimatorStateInfo stateInfo, int layerIndex);	
		private StateDelegate OnStateEnterDelegates;

		private StateDelegate OnStateUpdateDelegates;

		private StateDelegate OnStateExitDelegates;

		/// <summary>
		/// Used for sub-state-machine enter and exit, which carry only the path hash of the
		/// machine.
		/// </summary>
		public delegate void StateMachineDelegate(int stateMachinePathHash);
		private StateMachineDelegate OnStateMachineEnterDelegates;

		private StateMachineDelegate OnStateMachineExitDelegates;

		/// <summary>
		/// Delegates are combined with +=. Adding the same handler twice makes it run twice, and
		/// each Remove takes out one copy.
		/// </summary>
		public void AddOnStateEnterDelegate(StateDelegate del) {
			OnStateEnterDelegates += del;
		}
		public void RemoveOnStateEnterDelegate(StateDelegate del) {
			OnStateEnterDelegates -= del;
		}

		public void AddOnStateUpdateDelegate(StateDelegate del) {
			OnStateUpdateDelegates += del;
		}
		public void RemoveOnStateUpdateDelegate(StateDelegate del) {
			OnStateUpdateDelegates -= del;
		}

		public void AddOnStateExitDelegate(StateDelegate del) {
			OnStateExitDelegates += del;
		}
		public void RemoveOnStateExitDelegate(StateDelegate del) {
			OnStateExitDelegates -= del;
		}

		public void AddOnStateMachineEnterDelegate(StateMachineDelegate del) {
			OnStateMachineEnterDelegates += del;
		}
		public void RemoveOnStateMachineEnterDelegate(StateMachineDelegate del) {
			OnStateMachineEnterDelegates -= del;
		}

		public void AddOnStateMachineExitDelegate(StateMachineDelegate del) {
			OnStateMachineExitDelegates += del;
		}
		public void RemoveOnStateMachineExitDelegate(StateMachineDelegate del) {
			OnStateMachineExitDelegates -= del;
		}

		/// <summary>
		/// Checking for null first is needed because invoking an empty delegate field would throw.
		/// </summary>
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			if (OnStateEnterDelegates != null) {
				OnStateEnterDelegates(stateInfo, layerIndex);
			}
		}

		// 总是每一帧都会去调用
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			// Runs once per frame while the state is active, so subscribers here should stay
			// cheap.
			if (OnStateUpdateDelegates != null) {
				OnStateUpdateDelegates(stateInfo, layerIndex);
			}
		}
		
		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			if (OnStateExitDelegates != null) {
				OnStateExitDelegates(stateInfo, layerIndex);
			}			
		}
		
		/// <summary>
		/// Fires when the Animator enters a sub-state machine, not an ordinary state.
		/// </summary>
		override public void OnStateMachineEnter(Animator animator, int stateMachinePathHash) {
			if (OnStateMachineEnterDelegates != null) {
				OnStateMachineEnterDelegates(stateMachinePathHash);
			}
		}
		
		override public void OnStateMachineExit(Animator animator, int stateMachinePathHash) {
			if (OnStateMachineExitDelegates != null) {
				OnStateMachineExitDelegates(stateMachinePathHash);
			}
		}

	}

}
