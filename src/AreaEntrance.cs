/*
 * Describes one entrance between areas by its type, its own name and the name of the entrance it
 * links to. Its entry and exit points are stored in local space and turned into world space
 * through this transform on each read.
 */
using UnityEngine;


namespace Clock {
[RequireComponent(typeof(Collider2D))]
// 切换区域
public class AreaEntrance : MonoBehaviour {
	public EntranceType type;	// 入口类型

	public Vector3 inPosition;
	public Vector3 outPosition;	// 出口

	public string entranceName;			// 入口名称
	public string linkedEntranceName;	// 出口名称


	// 获取世界坐标系下的入口
	public Vector3 worldInPosition {
		get {
			return this.transform.TransformPoint(this.inPosition);
		}
	}	

	// 获取世界坐标系下的出口
	public Vector3 worldOutPosition {
		get {
			return this.transform.TransformPoint(this.outPosition);
		}
	}	

	// 入口类型
	public enum EntranceType {
		Left,
		Right,
		Background		// 回到上一个场景，并安排人物到达最后一次离开的位置
	}
}
}
