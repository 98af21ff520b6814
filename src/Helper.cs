/*
 * Static helpers shared by the scripts. They answer editor and play state questions, set layers,
 * hide flags and active state down a hierarchy, and read PlayMaker FSM or global variables with a
 * fallback default. They also find a typed action inside a named FSM state, evaluate Bezier
 * curves, list components and strip rich-text tags.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System.Text;

namespace Clock {
public static class Helper {
	// 使用Debug模式
	public static bool isDebuging = true;

	// 各种 GUI 变量的默认宽度
	public static float littleBtnWidth = 30f;
	public static float littlePopupWidth = 40f;
	public static float guiHeight = 18f;
	public static float normalBtnWidth = 120f;

	// Prefabs 目录
	public static string internalPrefabPath = "Prefabs/Internal/";

	#region 环境变量
	// ---
	// 是否处于游戏模式中（非暂停）
	public static bool isPlaying {
		get {
			// This is false while time is frozen, even though the application is playing.
			return Application.isPlaying && Time.timeScale != 0;
		}
	}

	public static bool isUsingEditor {
		get {
			return Application.isEditor;
		}
	}

	public static bool isInEditMode {
		get {
			return Application.isEditor && !Application.isPlaying;
		}
	}

	public static bool isInEditPlayMode {
		get {
			return Application.isEditor && Application.isPlaying;
		}
	}

	public static bool isGamePaused {
		get {
			return Time.timeScale == 0f;
		}
	}
	// ---
	#endregion

	#region GameObject
	// 改变物体及其子物体的层
	public static void ChangeLayer(GameObject gameObject, int layer, bool isRecursion) {
		// The recursion reaches every descendant, not just direct children.
		gameObject.layer = layer;
		if (isRecursion) {
			for (int i = 0; i < gameObject.transform.childCount; i++) {
				GameObject child = gameObject.transform.GetChild (i).gameObject;
				child.layer = layer;
				ChangeLayer (child, layer, isRecursion);
			}
		}
	}
	#endregion

	#region PlayMaker FSM
	public static bool FindFsmBool(GameObject target, string name, bool defVal, string fsmName = "") {

		// The default is returned when the target is null, the FSM is not found or the variable is
		// missing. The same holds for the int and float lookups below.
		bool val = defVal;

		if (target != null) {
			PlayMakerFSM fsm = target.GetGameObjectFsm (fsmName);

			if (fsm != null) {
				FsmBool boolVal = fsm.FsmVariables.FindFsmBool (name);
				if (boolVal != null) {
					val = boolVal.Value;
				}
			}
		}

		return val;
	}

	// 直接在全局变量中寻找布尔值
	public static bool FindGlobalFsmBool(string name, bool defVal) {

		bool val = defVal;

		// 直接在全局变量寻找
		FsmBool boolVal = FsmVariables.GlobalVariables.FindFsmBool (name);
		if (boolVal != null) {
			val = boolVal.Value;
		}

		return val;
	}

	public static int FindFsmInt(GameObject target, string name, int defVal, string fsmName = "") {
		int val = defVal;

		if (target != null) {
			PlayMakerFSM fsm = target.GetGameObjectFsm (fsmName);

			if (fsm != null) {
				FsmInt intVal = fsm.FsmVariables.FindFsmInt (name);
				if (intVal != null) {
					val = intVal.Value;
				}
			}
		}

		return val;
	}

	// 直接在全局变量寻找整形值
	public static int FindGlobalFsmInt(string name, int defVal) {
		int val = defVal;
		FsmInt intVal = FsmVariables.GlobalVariables.FindFsmInt (name);
		if (intVal != null) {
			val = intVal.Value;
		}

		return val;
	}

	/// <summary>
	/// Unlike the bool and int lookups, this one needs the FSM name passed explicitly.
	/// </summary>
	public static float FindFsmFloat(GameObject target, string name, float defVal, string fsmName) {
		float val = defVal;

		if (target != null) {
			PlayMakerFSM fsm = target.GetGameObjectFsm (fsmName);

			if (fsm != null) {
				FsmFloat floatVal = fsm.FsmVariables.FindFsmFloat (name);
				if (floatVal != null) {
					val = floatVal.Value;
				}
			}
		}

		return val;
	}

	// 直接在全局变量寻找浮点值
	public static float FindGlobalFsmFloat(string name, float defVal) {
		float val = defVal;
		FsmFloat floatVal = FsmVariables.GlobalVariables.FindFsmFloat (name);
		if (floatVal != null) {
			val = floatVal.Value;
		}

		return val;
	}

	// 查找 FSM 中的 Action
	public static ActionType FindActionInState<ActionType> (this GameObject gameObject, string fsmName, string stateName, string actionName = null) where ActionType : FsmStateAction {
		// Searches every state with a matching name and returns the first action of the requested
		// type. When actionName is given, the action's Name must also match. It returns null when
		// nothing matches.
		ActionType action = null;

		// 寻找 FSM
		PlayMakerFSM fsm = gameObject.GetGameObjectFsm (fsmName);
		if (fsm != null) {
			// 在 FSM 中寻找状态
			foreach (var state in fsm.FsmStates) {
				if (stateName == state.Name) {
					// 在状态中寻找 Action
					foreach (var act in state.Actions) {
						action = act as ActionType;
						// 发现指定 Action
						if (null != action) {
							// 如果在 Action 中同时指定了名字
							if (actionName == null) {
								// 忽略了名字
								return action;
							} else if (action.Name == actionName) {
								// 有对比条件并且检索成功
								return action;
							}
						}
					}
				}
			}
		}
		return null;
	}
	#endregion

	#region Math
	// 获取贝塞尔曲线上的点
	public static Vector3 GetBezierPoint(Vector3[] pointList, float t) {

		// Reduces the control points by one each call, replacing every pair with its point at t
		// until one point remains. Example: (0,0), (1,1), (2,0) at t 0.5 gives (0.5,0.5) and
		// (1.5,0.5), then (1,0.5). An empty list gives zero, and t is clamped to 0..1.
		if (pointList.Length == 0) {
			return Vector3.zero;
		}

		t = Mathf.Clamp01 (t);

		// For a single point this is an empty array, which goes unused because of the return
		// below.
		Vector3[] pointList2 = new Vector3[pointList.Length - 1];

		if (pointList.Length == 1) {
			return pointList [0];
		}

		for (int i = 0; i < pointList.Length - 1; i++) {
			pointList2 [i] = (1 - t) * pointList [i] + t * pointList [i + 1];
		}

		return GetBezierPoint (pointList2, t);
	}
	#endregion

	// T 类型数据
	public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Component {
		if (includeInactive) {
			// In Unity this also returns objects that are not in a loaded scene, such as prefab
			// assets.
			return Resources.FindObjectsOfTypeAll<T> ();
		} else {
			return GameObject.FindObjectsOfType<T>();
		}
	}


	// 获取带有指定 T 类型的预置物
	public static T[] FindPrefabsOfType<T>() where T : Component {
		return null;
	}

	#region String 相关
	// 富文本内容
	public static string RichTextGetContent(string richText) {
		// Drops everything from each '<' through the next '>', tags included. For example,
		// "a<b>c</b>" becomes "ac". An unclosed '<' drops the rest of the text, and null or empty
		// input gives an empty string.
		if (string.IsNullOrEmpty (richText)) {
			return string.Empty;
		}

		bool hasRichTextFlag = false;
		StringBuilder sb = new StringBuilder (richText.Length);
		for (int i = 0; i < richText.Length; ++i) {
			
			if (richText[i] == '<') {
				hasRichTextFlag = true;
			}

			if (!hasRichTextFlag) {
				sb.Append(richText[i]);
			}

			if (richText[i] == '>') {
				hasRichTextFlag = false;
			}
		}

		return sb.ToString ();
	}
	#endregion

	#region SortingLayers
	public static string[] GetSortingLayerNames() {
		return null;
	}
	#endregion

	#region 游戏物体
	// 递归地为游戏及其子物体设置 HideFlags
	public static void SetHideFlagRecursively(GameObject gameObject, HideFlags hidFlags) {
		// Passing true includes inactive children, and the result also holds the root's own
		// transform.
		Transform[] allChildenList = gameObject.GetComponentsInChildren<Transform> (true);
		foreach (var child in allChildenList) {
			child.gameObject.hideFlags = hidFlags;
		}
	}

	public static void SetActiveRecursively(GameObject gameObject, bool value) {
		// All children are collected before any are deactivated, so the root and every descendant
		// get the value.
		Transform[] allChildenList = gameObject.GetComponentsInChildren<Transform> (true);
		foreach (var child in allChildenList) {
			child.gameObject.SetActive(value);
		}
	}
	#endregion
}
}
