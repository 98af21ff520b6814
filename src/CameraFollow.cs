/*
 * Moves this object to follow a target at a stored offset, easing toward each goal with a lerp.
 * Physical mode moves in FixedUpdate and Normal mode in LateUpdate, and both go through
 * UpdateCameraTarget. With a secondary target it aims at the midpoint of the two and pulls back in
 * depth once they spread wider than targetRange of the viewport. An optional BoxCollider2D bounds
 * the view by shifting the position so the visible rectangle stays inside it. Projections use
 * usingCamera when it is set, and otherwise a Camera on this object.
 */
using UnityEngine;

namespace Clock {
[AddComponentMenu("Clock/Camera/Camera Follow")]
public class CameraFollow : MonoBehaviour {
	// 相机模式
	public enum CameraFollowMode {
		Normal,		// 普通，需要手动衔接几个相机
		Physical	// 模拟真实镜头
	}

	public GameObject target;			// 跟随目标
	public GameObject secondaryTarget;	// 第二附属目标，若设置将根据两目标情况来调整镜头
	public BoxCollider2D cameraShowArea;	// 相机可视范围
	private Vector3 cameraOffset;		// 镜头偏移
	private float cameraZ;		// 记录原部署中，镜头的 Z 坐标
	public Vector3 initOffset;	// 初始偏移，如果在 Unity 中预先设置，将以 Unity 中设置值为准

	[Range(0f, 1f)]
	public float smooth = 0.1f;				// 相机修正平滑度
	[Range(0f, 1f)]
	public float targetRange = 0.8f;		// 目标最大范围

	public bool freezeZ = true;				// 时候冻结 Z 坐标的改变
	public bool noXOffset = true;			// 是否忽略 X 轴偏移
	public CameraFollowMode mode = CameraFollowMode.Physical;				// 模式

	public Camera usingCamera { get; set; }

	public Vector3 offset {
		get {
			return cameraOffset;
		}
		// Writes are dropped while there is no target. With freezeZ the incoming z is ignored and
		// replaced by the camera's current depth distance to the target.
		set {
			if (target == null) {
				return;
			}

			if (noXOffset) {
				cameraOffset.x = 0f;
			} else {
				cameraOffset.x = value.x;
			}

			cameraOffset.y = value.y;

			if (freezeZ) {
				cameraOffset.z = this.transform.position.z - target.transform.position.z;
			} else {
				cameraOffset.z = value.z;
			}
		}
	}

	// 跟随相机结束后手动调用
	public void FinishFollowing() {
		// A smoothing of 1 makes the lerp land exactly on the goal, so the camera snaps instead of
		// easing.
		UpdateCameraTarget(1f);
	}

	private void Start() {
		// This depth recorded at start is the depth freezeZ holds, and the reference the
		// single-target case measures drift from.
		this.cameraZ = this.transform.position.z;
		if (target == null) {
			Debug.LogWarning(gameObject.name + " has no target to follow!");
		} else {
			offset = initOffset;
		}

	}

	private void FixedUpdate() {
		// 物理相机使用 FixedUpdate 获取目标位置
		if (mode == CameraFollowMode.Physical) {
			UpdateCameraTarget();
		}
	}

	private void LateUpdate() {
		// 普通相机使用 LateUpdate 获取目标位置
		if (mode == CameraFollowMode.Normal) {
			UpdateCameraTarget();
		}
	}

	// 更新镜头位置
	// 可以传入 updateSmooth 改变镜头移动的平滑度
	// 在重设镜头位置的时候这个参数可设为1
	private void UpdateCameraTarget(float updateSmooth = -1f) {

		// The default of -1, or any value outside 0..1, falls back to the inspector smoothing.
		if (updateSmooth < 0f || updateSmooth > 1f) {
			updateSmooth = this.smooth;
		}

		Camera cam = usingCamera;
		if (cam == null) {
			cam = GetComponent<Camera>();
		}

		// Bails out when neither a camera is assigned nor one sits on this object.
		if (target == null || cam == null) {
			return;
		}

		Vector3 cameraFollowTarget = target.transform.position;

		float zOffset = 0f;

		// 有次要跟随目标时调整镜头
		if (secondaryTarget != null) {
			cameraFollowTarget = (target.transform.position + secondaryTarget.transform.position) / 2;

			// 求出两个镜头在屏幕上的位置之差
			Vector3 target1ScreenPos = cam.WorldToViewportPoint(target.transform.position);
			target1ScreenPos.z = 0f;

			Vector3 target2ScreenPos = cam.WorldToViewportPoint(secondaryTarget.transform.position);
			target2ScreenPos.z = 0f;

			// 两镜头距离
			float dis = Vector3.Distance(target1ScreenPos, target2ScreenPos);
			// Example: a viewport distance of 1.0 with targetRange 0.8 gives a ratio of 1.25, so
			// zOffset is a quarter of the camera-to-midpoint depth and the camera backs away. At a
			// ratio of 1 or less, zOffset stays 0.
			float ratio = dis / targetRange;

			// 比率超过1镜头拉远
			if (ratio > 1f) {
				zOffset = (cameraFollowTarget.z - this.transform.position.z) * (ratio - 1f);
			}

		} else {
			// Without a second target, zOffset is the camera's drift from its recorded depth.
			zOffset = this.cameraZ - this.transform.position.z;
		}


		// 修正相机位置
		Vector3 previousPosition = this.transform.position;
		Vector3 assumeCamPosition = cameraFollowTarget + cameraOffset + Vector3.back * zOffset;

		// 冻结 Z 坐标
		if (freezeZ) {
			// When freezeZ is set, this overrides every depth computed above, including the
			// zoom-out.
			assumeCamPosition.z = this.cameraZ;
		}

		//上一帧镜头位置和调整后的镜头位置做插值以产生一个平滑的移动效果
		assumeCamPosition = Vector3.Lerp(previousPosition, assumeCamPosition, updateSmooth);

		// 实施镜头位置
		this.transform.position = assumeCamPosition;

		// 限制镜头位置
		if (cameraShowArea != null) {
			// 镜头范围的四角坐标（世界坐标系）
			Vector3 areaWorldPosition = cameraShowArea.transform.TransformPoint(cameraShowArea.offset);
			// The half size goes through TransformVector so the area's scale is applied.
			Vector3 areaWorldSize = cameraShowArea.transform.TransformVector(cameraShowArea.size / 2);
			Vector3 areaMin = areaWorldPosition - areaWorldSize;
			Vector3 areaMax = areaWorldPosition + areaWorldSize;

			// 镜头视角边界（世界坐标系）
			Vector3 cameraMin = cam.ViewportToWorldPoint(new Vector3(0, 0, cameraShowArea.transform.position.z - this.transform.position.z));
			Vector3 cameraMax = cam.ViewportToWorldPoint(new Vector3(1, 1, cameraShowArea.transform.position.z - this.transform.position.z));

			// 镜头视角对于镜头限制范围的坐标偏移值
			Vector3 distanceMin = cameraMin - areaMin;
			Vector3 distanceMax = cameraMax - areaMax;

			// 最小的偏移值满足镜头限制范围时
			// 如果偏移值为负数，说明镜头超出了镜头限制范围
			if (distanceMin.x < 0f) {
				assumeCamPosition.x -= distanceMin.x;
			}
			// 最大的偏移值满足镜头限制范围时
			// 如果偏移值为正数，说明镜头超出了镜头限制范围
			else if (distanceMax.x > 0f) {
				assumeCamPosition.x -= distanceMax.x;
			}

			if (distanceMin.y < 0f) {
				assumeCamPosition.y -= distanceMin.y;
			} else if (distanceMax.y > 0f) {
				assumeCamPosition.y -= distanceMax.y;
			}

			this.transform.position = assumeCamPosition;
		}
	}
	/// <summary>
	/// Draws the target icon and the full show area as a flat wire box, its depth squashed to
	/// float.Epsilon.
	/// </summary>
	void OnDrawGizmos() {
		if (target != null) {
			Gizmos.DrawIcon(target.transform.position, "Target.png");
			Gizmos.color = Color.yellow;
			Gizmos.DrawIcon(target.transform.position, "Target.png");
			Gizmos.color = Color.white;
		}
		if (cameraShowArea != null) {
			// 相机显示范围的世界坐标
			Vector3 areaWorldPosition = cameraShowArea.transform.TransformPoint(cameraShowArea.offset);
			Vector3 areaWorldSize = cameraShowArea.transform.TransformVector(cameraShowArea.size);
			areaWorldSize.z = float.Epsilon;
			Gizmos.DrawWireCube(areaWorldPosition, areaWorldSize);
		}
	}
}
}
