/*
 * Wraps an angle in degrees into the range 0 to 360 each frame. Before each render, it passes the
 * angle in radians as the y of radianUV through a property block, so the shared material stays
 * unchanged.
 */
using UnityEngine;

namespace Clock {
[ExecuteInEditMode]
[AddComponentMenu("Scripts/Object/ClockEffect")]
public class CircleEffect : MonoBehaviour {
	[Range(0f, 360f)]
	public float theta;

	void Update() {
		// 规范方向
		while (theta < 0f) {
			theta += 360f;
		}

		while (theta > 360f) {
			theta -= 360f;
		}
	}

	void OnWillRenderObject() {
		Renderer renderer = this.GetComponent<Renderer> ();

		if (renderer == null) {
			return;
		}

		MaterialPropertyBlock block = new MaterialPropertyBlock ();
		renderer.GetPropertyBlock (block);
		block.SetVector ("radianUV", new Vector4(0f, theta * Mathf.Deg2Rad, 0f, 0.5f));
		renderer.SetPropertyBlock (block);
	}
}
}
