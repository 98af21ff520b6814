/*
 * Empty marker component that HUDManager finds and toggles as the pause menu.
 */
using UnityEngine;

namespace Clock
{
    public class PauseMenuFunctionality : MonoBehaviour
    {
    }
}
