/*
 * Marks a trigger area that points at a target object. In edit mode it adds a trigger
 * BoxCollider2D when no 2D collider exists and re-tags itself ActivateArea every frame. When
 * selected, it draws a white line to the target.
 */
using UnityEngine;

namespace Clock {
[AddComponentMenu("Scripts/Object/ActivateArea")]
[ExecuteInEditMode]
// 激活区域
public class ActivateArea : MonoBehaviour {
	public GameObject target;		// 指向的目标
	public bool showClock = true;	// 是否显示时钟

	void Start() {
		// 编辑模式时自动为激活区域添加碰撞体
		if (Helper.isInEditMode) {
			if (GetComponent<Collider2D> () == null) {
				BoxCollider2D collider = this.gameObject.AddComponent<BoxCollider2D> ();
				collider.isTrigger = true;
			}
		}
	}

	void Update() {
		// 编辑模式时自动为激活区域打 Tag
		if (Helper.isInEditMode) {
			this.tag = "ActivateArea";
		}
	}

	void OnDrawGizmosSelected() {
		// 若选择切换的目标
		if (target != null) {
			// 绘制目标路径
			Gizmos.color = Color.white;
			Gizmos.DrawLine(this.transform.position, target.transform.position);
		}
	}
}
}
