/*
 * Chooses one of four materials for the renderer from useAdvanced and useLight, and feeds it
 * per-renderer shader values through a MaterialPropertyBlock. These values are a generated 256x4
 * curve lookup texture, the gray intensity, and the liquefy, blow and grayscale-region settings.
 * Update moves grayIntensity toward a target at a set speed, and OnWillRenderObject pushes the
 * result. In the editor every render rebuilds both material and texture, while in play only a gray
 * change refreshes the property block. The lookup texture is owned here and destroyed with the
 * component.
 */
using UnityEngine;

namespace Clock
{
    [ExecuteInEditMode]
    [AddComponentMenu("Clock/Object/Scene Object")]
    public class SceneObject : MonoBehaviour
    {
        public bool useLight = false;
        public bool useAdvanced = false;
        public bool useLiquefy = false;

        public Material defaultMaterial;
        public Material diffuseMaterial;
        public Material advancedDefaultMaterial;
        public Material advancedDiffuseMaterial;

        public float grayIntensity;
        /// <summary>
        /// The default curves are the identity line from (0,0) to (1,1) with slope 1, so an
        /// untouched channel leaves values unchanged.
        /// </summary>
        public AnimationCurve rgbChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public AnimationCurve redChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public AnimationCurve greenChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        public AnimationCurve blueChannel = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        /// <summary>
        /// Added to the rgb curve's output before clamping, so it shifts all three rows; it reaches
        /// the texture only when the curve texture is regenerated.
        /// </summary>
        public float rgbOffset { get; set; }

        public Texture2D liquefyMaskTex;
        public float liquefyValue;
       
        public Texture2D blowTex;
        public Vector4 blowDirection = Vector4.zero;
        public Vector4 blowTexParam = Vector4.one;

        public bool useCircleGrayscale;
        public bool useHorizontalGrayscale;
        public float grayscaleSmooth;
        public Vector2 grayscaleCenter;
        public float grayscaleRadius;
        public float grayscaleLeft;
        public float grayscaleRight;

        private Texture2D tex;
        private MaterialPropertyBlock texProps;
        private float oldGrayIntensity;
        private float targetGrayIntensity;
        private float grayIntensitySpeed;

        void Awake()
        {
            texProps = new MaterialPropertyBlock();
        }

        void Start()
        {
            // Starting with old and target equal to the current value means there is no fade and
            // no extra refresh until something changes it.
            oldGrayIntensity = grayIntensity;
            targetGrayIntensity = grayIntensity;

            UpdateMaterial();
            UpdateTexture(true);
        }

        void Update()
        {
            if (targetGrayIntensity != grayIntensity)
            {
                float deltaIntensity = grayIntensitySpeed * Time.deltaTime;
                // Example: speed 2 and a 0.1 s frame give a step of 0.2, so going from 0 to 1
                // takes five frames. The last step snaps to the target once the gap is no larger
                // than the step. A speed of 0 leaves the value where it is.
                if (Mathf.Abs(targetGrayIntensity - grayIntensity) <= deltaIntensity)
                {
                    grayIntensity = targetGrayIntensity;
                }
                else
                {
                    grayIntensity += Mathf.Sign(targetGrayIntensity - grayIntensity) * deltaIntensity;
                }
            }
        }

        void OnDisable()
        {
            if (Helper.isInEditMode)
            {
                var sr = GetComponent<SpriteRenderer>();

                if (sr == null)
                {
                    return;
                }

                sr.sharedMaterial = defaultMaterial;
            }
        }

        void OnDestroy()
        {
            // The DontSave curve texture is never unloaded with the scene, so it goes with this
            // component.
            if (tex != null)
            {
                DestroyImmediate(tex);
            }
        }

        void OnWillRenderObject()
        {
            // Play mode regenerates nothing and refreshes only on a gray change, so edits to
            // curves or other fields during play reach the renderer only together with a change in
            // grayIntensity.
            if (Helper.isInEditMode)
            {
                UpdateMaterial();
                UpdateTexture(true);
            }
            else
            {
                if (oldGrayIntensity != grayIntensity)
                {
                    UpdateTexture(false);
                }

                oldGrayIntensity = grayIntensity;
            }
        }

        void UpdateTexture(bool shouldGenCurveTex)
        {
            var renderer = GetComponent<Renderer>();

            if (renderer == null)
            {
                return;
            }

            if (tex == null)
            {
                // The texture is linear with no sRGB conversion and clamped so lookups at 0 and 1
                // don't wrap; DontSave keeps it out of the saved scene.
                tex = new Texture2D(256, 4, TextureFormat.ARGB32, false, true);
                tex.hideFlags = HideFlags.DontSave;
                tex.wrapMode = TextureWrapMode.Clamp;
            }

            if (shouldGenCurveTex)
            {
                // Each of the 256 columns takes the curves at column / 255, from 0 to 1.
                for (int column = 0; column < 256; column++)
                {
                    float i = column / 255.0f;
                    // All three rows start from rgbChannel plus rgbOffset, clamped to 0..1, then
                    // pass through redChannel, greenChannel and blueChannel for rows 0, 1 and 2.
                    // With identity curves and rgbOffset 0.2, column 128 gives about 0.502 + 0.2 =
                    // 0.702 in each row.
                    float rgb = Mathf.Clamp(rgbChannel.Evaluate(i) + rgbOffset, 0.0f, 1.0f);
                    float g = Mathf.Clamp(rgbChannel.Evaluate(i) + rgbOffset, 0.0f, 1.0f);
                    float b = Mathf.Clamp(rgbChannel.Evaluate(i) + rgbOffset, 0.0f, 1.0f);
                    rgb = Mathf.Clamp(redChannel.Evaluate(rgb), 0.0f, 1.0f);
                    g = Mathf.Clamp(greenChannel.Evaluate(g), 0.0f, 1.0f);
                    b = Mathf.Clamp(blueChannel.Evaluate(b), 0.0f, 1.0f);

                    tex.SetPixel(column, 0, new Color(rgb, rgb, rgb));
                    tex.SetPixel(column, 1, new Color(g, g, g));
                    tex.SetPixel(column, 2, new Color(b, b, b));
                }

                tex.Apply();
            }

            if (texProps != null)
            {
                texProps.Clear();
                // Reading the renderer's current block first keeps properties set on it elsewhere;
                // the calls below overwrite only their own names.
                renderer.GetPropertyBlock(texProps);
                texProps.SetTexture("_CurveTex", tex);
                texProps.SetFloat("_GrayIntensity", grayIntensity);
                texProps.SetFloat("_UseLiquefy", useLiquefy ? 1.0f : 0.0f);
                texProps.SetTexture("_LiquefyMaskTex", liquefyMaskTex != null ? liquefyMaskTex : Texture2D.whiteTexture);
                texProps.SetTexture("_BlowTex", blowTex != null ? blowTex : Texture2D.blackTexture);
                if (Helper.isInEditMode)
                {
                    // In the editor the blow effect is neutralized with a zero direction and unit
                    // parameters.
                    texProps.SetVector("_BlowDirection", Vector2.zero);
                    texProps.SetVector("_BlowTexParam", Vector4.one);
                }
                else
                {
                    texProps.SetVector("_BlowDirection", blowDirection);
                    texProps.SetVector("_BlowTexParam", blowTexParam);
                }
                texProps.SetFloat("_UseCircleGrayscale", useCircleGrayscale ? 1.0f : 0.0f);
                texProps.SetFloat("_UseHorizontalGrayscale", useHorizontalGrayscale ? 1.0f : 0.0f);
                Vector4 param = Vector4.zero;
                // Circle wins if both modes are on. Circle packs (centerX, centerY, radius,
                // smooth), horizontal packs (left, right, smooth, smooth), and with neither mode
                // the vector stays zero.
                if (useCircleGrayscale)
                {
                    param = new Vector4(grayscaleCenter.x, grayscaleCenter.y, grayscaleRadius, grayscaleSmooth);
                }
                else if (useHorizontalGrayscale)
                {
                    param = new Vector4(grayscaleLeft, grayscaleRight, grayscaleSmooth, grayscaleSmooth);
                }
                texProps.SetVector("_GrayscaleParameter", param);
                texProps.SetFloat("_LiquefyValue", liquefyValue);

                renderer.SetPropertyBlock(texProps);
            }
        }

        void UpdateMaterial()
        {
            var renderer = GetComponent<Renderer>();

            if (renderer == null)
            {
                return;
            }

            Material mat = null;

            if (useAdvanced)
            {
                if (useLight)
                {
                    mat = advancedDiffuseMaterial;
                }
                else
                {
                    mat = advancedDefaultMaterial;
                }
            }
            else if (useLight)
            {
                mat = diffuseMaterial;
            }
            else
            {
                mat = defaultMaterial;
            }

            if (mat != renderer.sharedMaterial)
            {
                renderer.sharedMaterial = mat;
            }
        }

        /// <summary>
        /// The fade runs in Update and reaches the renderer on the next render that sees the
        /// changed value.
        /// </summary>
        public void LinearChangeGrayIntensityTo(float intensity, float changeSpeed)
        {
            targetGrayIntensity = intensity;
            grayIntensitySpeed = changeSpeed;
        }

        public void InstantChangeGrayIntensityTo(float intensity)
        {
            grayIntensity = intensity;
            targetGrayIntensity = intensity;
        }
    }
}
