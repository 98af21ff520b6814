/*
 * At Start, creates one child trigger per CliffPointInfo at that entry's local offset. Each child
 * gets a circle trigger of triggerRadius, the CliffArea tag and a CliffPoint whose dirSignal is 1
 * when dir is 0 and -1 otherwise. SetCliffActive then turns a trigger on or off by its index in
 * that list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Clock {
[RequireComponent(typeof(Collider2D))]
[AddComponentMenu("Scripts/Object/Cliff")]
// 悬崖
public class Cliff : MonoBehaviour {

	GameObject[] cliffTriggers;				// 悬崖触发器

	public float triggerRadius = 0.5f;			// 触发半径

	public List<CliffPointInfo> cliffPointList = new List<CliffPointInfo>();

	// Use this for initialization
	void Start () {
		cliffTriggers = new GameObject[cliffPointList.Count];
		int triggerIndex = 0;

		foreach (var pt in cliffPointList) {
			float dirSignal = pt.dir == 0? 1f : -1f;

			// 创建挂悬触发器
			GameObject newObj = new GameObject ("Cliff Trigger", typeof(CircleCollider2D), typeof(CliffPoint));
			newObj.transform.parent = this.transform;
			newObj.transform.localPosition = pt.offset;
			newObj.transform.localScale = Vector3.one;
			newObj.transform.localRotation = Quaternion.identity;
			newObj.tag = "CliffArea";
			newObj.GetComponent<CircleCollider2D> ().offset = Vector2.zero;
			newObj.GetComponent<CircleCollider2D> ().radius = triggerRadius;
			newObj.GetComponent<CircleCollider2D> ().isTrigger = true;
			newObj.GetComponent<CliffPoint> ().dirSignal = dirSignal;

			// Trigger indices match cliffPointList order, and SetCliffActive relies on that.
			cliffTriggers [triggerIndex++] = newObj;
		}

	}

	public void SetCliffActive(int index, bool isActive) {
		// Calls made before Start has built the triggers, or with an out-of-range index, do
		// nothing.
		if (cliffTriggers == null) {
			return;
		}

		if (index >= 0 && index < cliffTriggers.Length) {
			cliffTriggers [index].SetActive (isActive);
		}
	}
}
}
