// Stand-in for UnityEngine's Input: the buttons pressed down this frame and the joystick names,
// both set by the host through EngineLoop.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static HashSet<string> buttonsDown = new HashSet<string>();
        internal static string[] joystickNames = new string[0];

        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }

        public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }
    }
}
