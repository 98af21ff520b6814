/*
 * Empty marker component that HUDManager finds in order to show or hide the HUD.
 */
using UnityEngine;

namespace Clock
{
    [AddComponentMenu("Scripts/UI/HUD UI")]
    public class HUDUI : MonoBehaviour
    {
    }
}
