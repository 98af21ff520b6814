/*
 * Post-processes a chain of cameras through one shared static texture, screenRT. The first camera
 * copies its own image; each later one draws screenRT and then composites its image over it with
 * shader pass 0, keying out its transparent-black clear color. Each camera then applies optional
 * blur, grayscale and cover color, stores the result back into screenRT for the next camera, and
 * only the camera marked last writes it to the screen.
 */
using UnityEngine;

namespace Clock {
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	[AddComponentMenu("Clock/Camera/Camera Effect")]
	public class CameraEffect : MonoBehaviour {
		public enum GrayscaleType {
			// 全屏作用
			FullScreen,
			// 圆形范围外作用
			OutOfCircle,
			// 水平范围外作用
			Horizontal,
		}

		public enum GrayscaleColorType {
			// 全部灰白化
			All,
			// 黑白点除外
			None,
			// 分层灰白化，目前只是黑白点除外和全部灰白化
			Separated,
		}

		public int blurIterations = 0;
		public float blurSize = 1;
		public float grayscale = 0;
		public GrayscaleType grayscaleType = GrayscaleType.FullScreen;
		public GrayscaleColorType grayscaleColorType = GrayscaleColorType.All;
		public bool useCoverColor = false;

		public Color coverColor = Color.white;
		public float grayscaleSmooth = 0;
		public Vector2 grayscaleCenter = Vector2.zero;
		public float grayscaleRadius = 0;
		public float grayscaleLeft = 0;
		public float grayscaleRight = 0;

		public Shader renderShader;


		/// <summary>
		/// Marks the camera that starts the chain: its source is taken as-is and its clear flags
		/// are left to draw a background.
		/// </summary>
		public bool isFirstRendering {
			get;
			set;
		}

		public bool isLastRendering {
			get;
			set;
		}

		Material renderMaterial;

		static RenderTexture _screenRT;
		/// <summary>
		/// The texture is shared by every CameraEffect and sized to Camera.main. A resize releases
		/// it and builds a new one, and a released texture is created again on the next access.
		/// </summary>
		static RenderTexture screenRT {
			get {
				if (_screenRT == null) {
					_screenRT = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 0);
				}

				if (_screenRT.width != Camera.main.pixelWidth 
				    || _screenRT.height != Camera.main.pixelHeight) {
					_screenRT.Release();
					_screenRT = new RenderTexture(Camera.main.pixelWidth, Camera.main.pixelHeight, 0);
				}

				if (!_screenRT.IsCreated()) {
					_screenRT.Create();
				}

				return _screenRT;
			}
		}

		/// <summary>
		/// Disabling any one instance releases the shared texture; the getter recreates it when it
		/// is next used.
		/// </summary>
		void OnDisable() {
			if (_screenRT != null) {
				_screenRT.Release();
			}
		}

		// The DontSave material is never unloaded with the scene, so it goes with this component.
		void OnDestroy() {
			if (renderMaterial != null) {
				DestroyImmediate(renderMaterial);
			}
		}

		void OnPreRender() {
			Camera currentCamera = GetComponent <Camera>();

			// The first camera must clear to a real background, so any mode other than Skybox or
			// Color is forced to Skybox.
			if (isFirstRendering) {
				if (currentCamera.clearFlags != CameraClearFlags.Skybox 
				    && currentCamera.clearFlags != CameraClearFlags.Color) {
					currentCamera.clearFlags = CameraClearFlags.Skybox;
				}
			} else {

				// Later cameras clear to transparent black; this color is passed as _ClearColor so
				// pass 0 can tell background pixels from drawn ones.
				currentCamera.clearFlags = CameraClearFlags.Color;
				currentCamera.backgroundColor = new Color(0, 0, 0, 0);
			}
		}
	
		void OnRenderImage(RenderTexture source, RenderTexture destination) {
			if (Camera.main == null) {
				Debug.LogError("Render error: no main camera");
				return;
			}

			if (renderMaterial == null && renderShader != null) {
				renderMaterial = new Material(renderShader);
				renderMaterial.hideFlags = HideFlags.DontSave;
			}
			Camera currentCamera = GetComponent <Camera>();

			// The working texture uses the main camera's pixel size, while the blur and grayscale
			// temporaries use the source size.
			RenderTexture tempRT1 = RenderTexture.GetTemporary(Camera.main.pixelWidth, Camera.main.pixelHeight);

			if (!isFirstRendering) {
				// 如果是第二重，那么第二重的输入是屏幕图，然后再将第一重的结果放到第二重
				Graphics.Blit(screenRT, tempRT1);

				renderMaterial.SetFloat("_UseClearColor", 1);
				renderMaterial.SetColor("_ClearColor", currentCamera.backgroundColor);
				Graphics.Blit(source, tempRT1, renderMaterial, 0);
			} else {
				Graphics.Blit(source, tempRT1);
			}

			// 模糊
			if (blurIterations != 0 && blurSize != 0) {
				RenderTexture rt1 = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
				RenderTexture rt2 = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);

				Graphics.Blit(tempRT1, rt1);

				renderMaterial.SetFloat("_BlurSize", blurSize);

				for (int cnt = 0; cnt < blurIterations; ++ cnt) {
					Graphics.Blit(rt1, rt2, renderMaterial, 1);

					Graphics.Blit(rt2, rt1, renderMaterial, 2);
				}

				Graphics.Blit(screenRT, tempRT1);
				renderMaterial.SetFloat("_UseClearColor", 0);
				Graphics.Blit(rt1, tempRT1, renderMaterial, 0);

				RenderTexture.ReleaseTemporary(rt2);
				RenderTexture.ReleaseTemporary(rt1);
			}



			// 开始画功能
			if (grayscaleColorType == GrayscaleColorType.All) {
				if (grayscale != 0) {
					// 灰色化
					RenderTexture tempRT2 = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
					renderMaterial.SetFloat("_Grayscale", grayscale);
					if (GrayscaleType.FullScreen == grayscaleType) {
						// 灰度化全屏
						Graphics.Blit(tempRT1, tempRT2, renderMaterial, 3);
					} else if (GrayscaleType.OutOfCircle == grayscaleType) {
						// 灰度化圆以外
						renderMaterial.SetVector("_GrayscaleParameter", 
						                         new Vector4(grayscaleCenter.x, grayscaleCenter.y, grayscaleRadius, grayscaleSmooth));
						Graphics.Blit(tempRT1, tempRT2, renderMaterial, 4);
					} else if (GrayscaleType.Horizontal == grayscaleType) {
						// Packs the band as (left, right, smoothing, smoothing).
						renderMaterial.SetVector("_GrayscaleParameter", 
						                         new Vector4(grayscaleLeft, grayscaleRight, grayscaleSmooth, grayscaleSmooth));
						Graphics.Blit(tempRT1, tempRT2, renderMaterial, 5);
					}
					// The grayscaled image is composited back into tempRT1 without keying, so it
					// replaces what was there.
					renderMaterial.SetFloat("_UseClearColor", 0);
					Graphics.Blit(tempRT2, tempRT1, renderMaterial, 0);
					RenderTexture.ReleaseTemporary(tempRT2);
				}
			}



			// cover color
			if (useCoverColor) {
				RenderTexture tempRT2 = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
				renderMaterial.SetColor("_CoverColor", coverColor);
				Graphics.Blit(tempRT1, tempRT2, renderMaterial, 6);
				Graphics.Blit(tempRT2, tempRT1);
				RenderTexture.ReleaseTemporary(tempRT2);
			}

			// The result is stored so the next camera in the chain starts from it.
			Graphics.Blit(tempRT1, screenRT);

			// 如果是最后一遍，那么给输出的是destination，否则是rt
			if (isLastRendering) {
				Graphics.Blit(screenRT, destination);
			}

			RenderTexture.ReleaseTemporary(tempRT1);
		}

	}
// end of namespace Clock
}
