/*
 * Runs a string-named state machine through SendMessage. GotoState sends StateEnd_<old> with the
 * new name and StateBegin_<new> with the previous name. It then restarts UpdateState, which sends
 * State_<name> on each tick, paced by stateUpdateMode.
 */
using UnityEngine;
using System.Collections;

public abstract class StatementBase : MonoBehaviour {
	public string currentState{ get; private set; }
	public StateUpdateMode stateUpdateMode{ get; set; }
	public float stateUpdatePeriod{ get; set; }

	public void GotoState(string stateName) {
		if (currentState != null) {
			SendMessage("StateEnd_" + currentState, stateName, SendMessageOptions.DontRequireReceiver);
			// StopCoroutine by name works here only because UpdateState is started by name.
			StopCoroutine("UpdateState");
		}
		var previousState = currentState;
		currentState = stateName;
		SendMessage("StateBegin_" + currentState, previousState, SendMessageOptions.DontRequireReceiver);
		StartCoroutine("UpdateState");
	}

	IEnumerator UpdateState() {
		while (true) {
			if (currentState != null)
				SendMessage("State_" + currentState);

			switch (stateUpdateMode) {
				case StateUpdateMode.Update:
					yield return null;
					break;
				case StateUpdateMode.FixedUpdate:
					yield return new WaitForFixedUpdate();
					break;
				case StateUpdateMode.EndOfFrameUpdate:
					yield return new WaitForEndOfFrame();
					break;
				case StateUpdateMode.CustomUpdate:
					// CustomUpdate ticks every stateUpdatePeriod seconds rather than every frame.
					yield return new WaitForSeconds(stateUpdatePeriod);
					break;
			}
		}
	}
}
