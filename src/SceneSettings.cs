/*
 * Gives static access to a scene's depthStep and creates a SceneSettings component when none
 * exists.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Setting/Scene")]
public class SceneSettings : MonoBehaviour {
    public float depthStep = 0.1f;

    private static SceneSettings instance
    {
        get
        {
            // Searched on every call; when none is found, the component is added to an existing
            // GameObject named Settings, or to a new one, so DepthStep always has an instance to
            // read.
            SceneSettings result = FindObjectOfType<SceneSettings>();
            if (result == null)
            {
                GameObject settings = GameObject.Find("Settings");
                if (settings == null)
                {
                    settings = new GameObject("Settings");
                }
                result = settings.AddComponent<SceneSettings>();
            }
            return result;
        }
    }

    public static float DepthStep
    {
        get
        {
            return instance.depthStep;
        }
    }
}
