/*
 * Marks one cliff edge with a direction sign and classifies how a player can climb it from where
 * they stand. The climb type depends on the player's height relative to the point and, for
 * climbing up, on whether the facing direction matches the sign.
 */
using UnityEngine;

namespace Clock {
// 悬崖标记脚本
[AddComponentMenu("")]
public class CliffPoint : MonoBehaviour {

	// 方向信号
	public float dirSignal { get; set; }

	// 是否可半爬。不能爬则返回 false。
	public bool IsHalfClimb(CharacterController2D character) {
		return false;
	}
	
	// 是否可全爬。不能爬则返回 false。
	public bool IsFullClimb(CharacterController2D character) {
		return false;
	}
	
	// 是否可半爬。不能爬则返回 false。
	public bool IsHalfCliff(CharacterController2D character) {
		return false;
	}
	
	// 获取悬挂位置
	public Vector2 GetHangPosition(CharacterController2D character, bool isHalf) {
		return Vector2.zero;
	}
	
	// 获取下去位置
	public Vector2 GetDownPosition(CharacterController2D character, bool isHalf) {
		return Vector2.zero;
	}

	// 评估目标攀爬类型
	public ClimbType EvaluateClimb(CharacterController2DNew player, float faceDir) {
		// 角色相对悬崖位置
		Vector3 relativePos = player.transform.position - this.transform.position;

		// 评估边界values
		Vector2 fullClimbArea = new Vector2 (-0.485f, -0.704f);
		// Only the y values act as thresholds. Below -0.704 the result is Full, at or above 0.35
		// (half of 0.7) it is Down, and in between it is Half.
		Vector2 halfClimbArea = new Vector2 (0.231789f, 0.7f);

		// 超过全爬高度
		if (relativePos.y < fullClimbArea.y) {

			// 与角色朝向一致
			if (dirSignal * faceDir > 0f) {
				// 可以全爬
				return ClimbType.Full;
			} else {
				// A faceDir of 0, or one opposite in sign to dirSignal, gives None for Full and
				// Half.
				return ClimbType.None;
			}
		}

		// 不低于下去高度
		if (relativePos.y >= halfClimbArea.y*0.5f) {
			
			// With dirSignal 1 and a player width of 1, a relative x of -0.4 gives 0.1, so the
			// result is Down. A relative x of -0.6 gives -0.1, so the result is None.
			if ((relativePos.x + dirSignal * player.size.x / 2) * dirSignal > 0f) {
				// 可以下去
				return ClimbType.Down;
			} else {
				return ClimbType.None;
			}
		}

		// 在悬崖高度
		else {
			// 与角色朝向一致
			if (dirSignal * faceDir > 0f) {
				// 可以半爬
				return ClimbType.Half;
			} else {
				return ClimbType.None;
			}
		}
	}

	// 攀爬类型
	public enum ClimbType {
		None,
		Half,		// 半爬
		Full,		// 全爬
		Down,		// 下去
	}
}
}
