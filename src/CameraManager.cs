/*
 * Keeps a set of layered cameras in step every frame, in edit mode too. Each set CameraEffect is
 * reset to its local origin with no rotation and given the shared field of view. Only the last
 * array slot shows the cover color. The first set camera is flagged as rendering first and the
 * last set camera as rendering last. The CameraFollow on this object is pointed at the first set
 * camera.
 */
using UnityEngine;

namespace Clock {
[RequireComponent (typeof(Clock.CameraFollow))]
[ExecuteInEditMode]
[AddComponentMenu("Scripts/Camera/Camera Manager")]
// 控制一组摄像机
public class CameraManager : MonoBehaviour {
	public Shader renderShader;		// 渲染 Shader
	public CameraEffect[] cameras;	// 受控的摄像机

	// 视野大小
	public float fieldOfView = 60f;

	void Update () {
		// 设置摄像机
		foreach (var cam in cameras) {
			if (cam == null) {
				continue;
			}

			// 重置摄像机
			cam.transform.localPosition = Vector2.zero;
			cam.transform.localRotation = Quaternion.identity;

			// 不显示遮罩
			cam.useCoverColor = false;

			// 重设摄像机视野
			cam.GetComponent<Camera> ().fieldOfView = this.fieldOfView;
		}

		// 前景摄像机显示遮罩
		// The cover stays with the last array slot; an empty last slot shows no cover.
		if (cameras.Length > 0 && cameras[cameras.Length-1] != null) {
			cameras[cameras.Length-1].useCoverColor = true;
		}

		// 第一个有效的摄像机为背景摄像机
		bool found = false;
		// Every set camera's flag is rewritten each frame, so reordering the array moves the role
		// without stale flags.
		for (int i = 0; i < cameras.Length; i++) {
			CameraEffect cam = cameras[i];
			if (cam == null) {
				continue;
			}

			if (!found) {
				cam.isFirstRendering = true;
				found = true;
			} else {
				cam.isFirstRendering = false;
			}
		}

		// 最后一个有效的摄像机为前景摄像机
		found = false;
		for (int i = cameras.Length - 1; i >= 0; i--) {
			CameraEffect cam = cameras[i];
			if (cam == null) {
				continue;
			}

			if (!found) {
				cam.isLastRendering = true;
				found = true;
			} else {
				cam.isLastRendering = false;
			}
		}

		// 跟随组件使用第一个摄像机
		if (cameras != null && cameras.Length > 0) {
			CameraFollow follow = GetComponent<CameraFollow> ();
			// The first camera that is set, as for the background camera above.
			CameraEffect firstCamera = System.Array.Find(cameras, cam => cam != null);
			if (follow != null && firstCamera != null) {
				follow.usingCamera = firstCamera.GetComponent<Camera> ();
			}
		}
	}

	// 获取指定层级的摄像机效果
	public CameraEffect GetCameraEffect(int layer) {
		foreach (var cam in cameras) {
			if (cam == null) {
				continue;
			}

			// 摄像机组件
			Camera camera = cam.GetComponent<Camera> ();

			// 含有指定的层级，返回当前的摄像机效果
			if ((camera.cullingMask & (1 << layer)) != 0) {
				return cam;
			}
		}
		return null;
	}

	// 设置和获取颜色遮罩
	public Color coverColor {
		// Both read and write touch only the last array slot. Reading gives clear when the array
		// is empty or that slot is null, and writing is then ignored.
		get {
			// 没有摄像机
			if (cameras.Length == 0 || cameras[cameras.Length-1] == null) {
				return Color.clear;
			}

			return cameras[cameras.Length-1].coverColor;
		}
		set {
			if (cameras.Length > 0 && cameras[cameras.Length-1] != null) {
				cameras [cameras.Length - 1].coverColor = value;
			}
		}
	}
}
}
