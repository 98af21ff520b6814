/*
 * Receives animation events through AnimEventFunc with the event name. It keeps two kinds of
 * state. One-shot flags become true when their event fires. Begin/end ranges flip in-range on
 * either event and save the new value in GameInfo.currentData under a key built from this object's
 * full name, so ranges survive a reload.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Clock {
	public class PlayMakerAnimatorEventProxy : MonoBehaviour {

		protected Dictionary <string, bool> triggerDic = new Dictionary <string, bool>();
		Dictionary <string, AnimatorEventTriggerCount> triggerCountDic = new Dictionary <string, AnimatorEventTriggerCount>();

		class AnimatorEventTriggerCount {
			public string beginEventName;
			public string endEventName;
			public bool isInRange;
		}

		public void AddCheckEvent(string eventName) {
			// Registering again resets the flag to false, even after it has fired.
			triggerDic[eventName] = false;
		}

		/// <summary>
		/// Throws KeyNotFoundException for a name that was never registered. The same holds for
		/// IsInRange.
		/// </summary>
		public bool IsTriggered(string eventName) {
			return triggerDic[eventName];
		}

		/// <summary>
		/// A range already registered is kept as it is. A new one starts from the saved value, or
		/// false when none is saved.
		/// </summary>
		public void AddRangeChecking(string beginEventName, string endEventName) {
			string key = GetKey(beginEventName, endEventName);

			if (!triggerCountDic.ContainsKey(key)) {
				triggerCountDic[key] = new AnimatorEventTriggerCount();

				triggerCountDic[key].beginEventName = beginEventName;
				triggerCountDic[key].endEventName = endEventName;

				string val = GameInfo.currentData.GetExtraData(key);
				if (string.IsNullOrEmpty(val)) {
					triggerCountDic[key].isInRange = false;
				} else {
					triggerCountDic[key].isInRange = bool.Parse(val);
				}
			}
		}

		public bool IsInRange(string beginEventName, string endEventName) {
			string key = GetKey(beginEventName, endEventName);
			return triggerCountDic[key].isInRange;
		}
	
		void AnimEventFunc(string eventName) {
			// Matches are collected first, because assigning into triggerDic while enumerating its
			// Keys would invalidate the enumerator.
			List <string> changeKey = new List <string>();

			foreach (var varKey in triggerDic.Keys) {
				if (varKey == eventName) {
					changeKey.Add(varKey);
				}
			}

			foreach (var varKey in changeKey) {
				triggerDic[varKey] = true;
			}

			foreach (var varInfo in triggerCountDic.Values) {
				if (varInfo.beginEventName == eventName || varInfo.endEventName == eventName) {
					// Either event flips the state. For begin "A" and end "B", A sets it true and
					// B false, while A fired twice returns it to false.
					varInfo.isInRange = !varInfo.isInRange;

					GameInfo.currentData.SetExtraData(GetKey(varInfo.beginEventName, varInfo.endEventName),
					 varInfo.isInRange.ToString());
				}
			}
		}

		/// <summary>
		/// The key has the form &lt;full object name&gt;:begin|end, so ranges are kept apart per
		/// object.
		/// </summary>
		string GetKey(string beginEventName, string endEventName) {
			return GameData.GetFullName(this.gameObject) + ":" + beginEventName + "|" + endEventName;
		}
	}

}
