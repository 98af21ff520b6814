/*
 * Swaps this Image's sprite between keyboard art and Xbox 360 controller art. It checks the
 * connected joystick names every frame and updates the sprite only when the result changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Clock
{
    [AddComponentMenu("Scripts/UI/InputImage")]
    [RequireComponent(typeof(Image))]
    public class InputImage : MonoBehaviour
    {
        public Sprite keyboardImage;
        public Sprite xbox360ControllerImage;

        /// <summary>
        /// Starts false, so if no controller is connected, ApplyChanges never runs and the Image
        /// keeps the sprite set on it until a controller appears.
        /// </summary>
        bool isUsingXBox360Controller;

        void Update()
        {
            bool currentIsUsingXBox360Controller = false;
            string[] joystickNames = Input.GetJoystickNames();
            if (joystickNames.Length > 0)
            {
                foreach (var joystickName in joystickNames)
                {
                    // The match is a case-sensitive substring test on the joystick name, and one
                    // match is enough.
                    if (joystickName.Contains("XBOX 360") && !currentIsUsingXBox360Controller)
                    {
                        currentIsUsingXBox360Controller = true;
                    }
                }
            }
            bool isUsingXBox360ControllerChanged = currentIsUsingXBox360Controller != isUsingXBox360Controller;
            if (isUsingXBox360ControllerChanged )
            {
                isUsingXBox360Controller = currentIsUsingXBox360Controller;
                ApplyChanges();
            }
        }

        void ApplyChanges()
        {
            Image imgComponent = GetComponent<Image>();
            if (isUsingXBox360Controller)
            {
                imgComponent.sprite = xbox360ControllerImage;
            }
            else
            {
                imgComponent.sprite = keyboardImage;
            }
        }
    }
}
