/*
 * Drives the gray intensity and RGB offset of SceneObject components and can animate both as a
 * timed cosine blink. Update copies the current values every frame, either to every SceneObject
 * under this object except those in outerList, or to the one on this object only, and then asks
 * each target to rebuild via UpdateTexture.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Clock.Actions {
	[AddComponentMenu("Scripts/Object/Scene Object Color Proxy")]
	public class SceneObjectColorProxy : MonoBehaviour {
		[HideInInspector]
		public float blinkGrayIntensity = 0.5f;
		[HideInInspector]
		public float blinkRGBOffset = 0.5f;
		[Range(-1, 1)]
		public float rgbOffset;
		public float grayIntensity;
		public bool isRecursion = false;
		public List <SceneObject> outerList = new List <SceneObject>();

		/// <summary>
		/// The coroutine is started by name. A second call while one is running starts a second
		/// coroutine, and both write the same two fields.
		/// </summary>
		public void StartBlink(float time) {
			StartCoroutine("Blinking", time);
		}

		/// <summary>
		/// Runs one full cosine period over time seconds. With blinkGrayIntensity 0.5, gray =
		/// 0.25·cos + 0.75: it is 1 at the start, 0.5 at time/2, and 1 again at the end. rgbOffset
		/// = −0.25·cos + 0.25 goes from 0 to 0.5 and back to 0.
		/// </summary>
		IEnumerator Blinking(float time) {
			float cosA = (1 - blinkGrayIntensity) / 2;
			float cosB = Mathf.PI * 2 / time;
			float cosC = (1 + blinkGrayIntensity) / 2;
			float cosD = (0 - blinkRGBOffset) / 2;
			float cosE = (0 + blinkRGBOffset) / 2;

			float curTime = 0;
			while (curTime < time) {
				yield return new WaitForEndOfFrame();
				
				curTime += Time.deltaTime;

				grayIntensity = cosA * Mathf.Cos(cosB * curTime) + cosC;
				rgbOffset = cosD * Mathf.Cos(cosB * curTime) + cosE;
			}

			// Deltas rarely land exactly on time, so the values are snapped to the neutral ends.
			grayIntensity = 1;
			rgbOffset = 0;
		}
		
		void Update() {
			if (isRecursion) {
				// GetComponentsInChildren also returns a SceneObject on this object itself.
				SceneObject[] allSceneObject = GetComponentsInChildren <SceneObject>();
				for (int cnt = 0; cnt < allSceneObject.Length; ++ cnt) {
					SceneObject curSO = allSceneObject[cnt];
					if (outerList.Contains(curSO)) {
						// 除外项
						continue;
					}

					curSO.rgbOffset = rgbOffset;
					curSO.grayIntensity = grayIntensity;
					curSO.SendMessage("UpdateTexture", true);
				}
			} else {
				SceneObject SO = GetComponent <SceneObject>();
				if (SO == null) {
					return;
				}

				// Only a change in rgbOffset triggers a push; grayIntensity is copied along with
				// it.
				if (SO.rgbOffset != rgbOffset) {
					SO.rgbOffset = rgbOffset;
					SO.grayIntensity = grayIntensity;

					SO.SendMessage("UpdateTexture", true);
				}
			}
		}
	}
}
