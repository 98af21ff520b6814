/*
 * Forwards Unity's OnLevelWasLoaded message to registered parameterless delegates and drops the
 * level index. Nothing is forwarded when no handler is registered.
 */
using UnityEngine;

public class PlayMakerExEventProxy : MonoBehaviour {
	public delegate void OnLevelWasLoadedDelegate();
	private OnLevelWasLoadedDelegate OnLevelWasLoadedDelegates;
	public void AddOnLevelWasLoadedDelegate(OnLevelWasLoadedDelegate del) {
		OnLevelWasLoadedDelegates += del;
	}
	public void RemoveOnLevelWasLoadedDelegate(OnLevelWasLoadedDelegate del) {
		OnLevelWasLoadedDelegates -= del;
	}
	void OnLevelWasLoaded(int level) {
		if (OnLevelWasLoadedDelegates != null) {
			OnLevelWasLoadedDelegates();
		}
	}
}
