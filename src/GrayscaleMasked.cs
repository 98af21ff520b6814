/*
 * Blits the frame through the base class material, passing it a mask texture, a ramp offset and a
 * mask transform. The transform's xy is the center's offset from mid-screen, and its zw is the
 * inverse scale.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

[AddComponentMenu("Image Effects/Color Adjustments/Grayscale Masked")]
[ExecuteInEditMode]
public class GrayscaleMasked : ImageEffectBase {

	// 遮罩贴图
	public Texture2D textureMask;

	// 缩放
	public float scale = 1f;

	// 中心点
	public Vector2 center = new Vector2(0.5f, 0.5f);

	// 渐变偏移量
	public float rampOffset = 0f;

    void OnRenderImage(RenderTexture source, RenderTexture destination) 
	{
		// 规范缩放
		float scaleFact = (scale != 0)? (1f/scale) : float.MaxValue;

		Vector2 offset = center - new Vector2(0.5f, 0.5f);

		Vector4 texTransform = new Vector4(offset.x, offset.y, scaleFact, scaleFact);

		// 传送给 Shader
		material.SetTexture("_MaskTex", textureMask);
		material.SetVector("_MaskTransform", texTransform);
		material.SetFloat("_RampOffset", rampOffset);

		// 渲染输出
        Graphics.Blit(source, destination, material);
    }
}
