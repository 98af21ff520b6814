/*
 * Records, for each animated GameObject, the normalized time of its current state, so other code
 * can read playback progress.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Clock {
	public class AnimPlayInfo : StateMachineBehaviour {
		static Dictionary <GameObject, float> playPercentDic;

		void OnEnable() {
			if (playPercentDic == null) {
				playPercentDic = new Dictionary <GameObject, float>();
			}
		}
		
		// 总是每一帧都会去调用
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			// Overwritten every frame. Integer parts above 1 count the loops of a looping state.
			playPercentDic[animator.gameObject] = stateInfo.normalizedTime;
		}

		/// <summary>
		/// Returns 0 for objects that have no entry yet.
		/// </summary>
		public static float GetPlayPercent(GameObject target) {
			float ret = 0;
			if (playPercentDic != null) {
				playPercentDic.TryGetValue(target, out ret);
			}
			return ret;
		}
	}
}
