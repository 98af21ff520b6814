/*
 * Pauses and resumes the game from one input button and finds HUD pieces among its children. Pause
 * shows the pause menu and stops both game time and physics stepping by zeroing timeScale and
 * fixedDeltaTime. Resume hides the menu and restores the physics step captured in Awake. The
 * lookups search the children on every access instead of caching.
 */
using UnityEngine;

namespace Clock
{
    [AddComponentMenu("Scripts/UI/HUDManager")]
    public class HUDManager : MonoBehaviour
    {
        public string pauseButtonName;

        /// <summary>
        /// Holds the physics step read in Awake, so Resume can put it back after Pause has set it
        /// to zero.
        /// </summary>
        float fixedDeltaTime = 0.02f;

        public CollectionImage collection
        {
            get
            {
                return GetComponentInChildren<CollectionImage>();
            }
        }

        public PauseMenuFunctionality pauseMenu
        {
            get
            {
                // Inactive children are included because Pause and Resume toggle this menu's
                // GameObject, and a hidden menu must still be found before it can be shown.
                var pauseMenu = GetComponentsInChildren<PauseMenuFunctionality>(true);
                if (pauseMenu.Length == 0)
                {
                    return null;
                }
                else if (pauseMenu.Length == 1)
                {
                    return pauseMenu[0];
                }
                Debug.LogWarning("Multi pause menu has been found in HUDManager");
                return pauseMenu[0];
            }
        }
        public HUDUI hudUi
        {
            get
            {
                var hudUis = GetComponentsInChildren<HUDUI>(true);
                if (hudUis.Length == 0)
                {
                    return null;
                }
                else if (hudUis.Length == 1)
                {
                    return hudUis[0];
                }
                Debug.LogWarning("Multi HUDUI has been found in HUDManager");
                return hudUis[0];
            }
        }

        public static HUDManager hud
        {
            get
            {
                // Scans the scene on every access; when there are several managers, it logs an
                // error and returns the first one found.
                var huds = FindObjectsOfType<HUDManager>();
                if (huds.Length == 0)
                {
                    return null;
                }
                if (huds.Length > 1)
                {
                    Debug.LogError("Find more than one HUDManager");
                }
                return huds[0];
            }
        }

        void Awake()
        {
            fixedDeltaTime = Time.fixedDeltaTime;
        }

        void Update()
        {
            // Which method runs depends on Helper.isGamePaused, not on a flag kept in this class.
            if (Input.GetButtonDown(pauseButtonName))
            {
                if (!Helper.isGamePaused)
                {
                    Pause();
                }else
                {
                    Resume();
                }
            }
        }

        public void Pause()
        {
            if (pauseMenu != null)
            {
                pauseMenu.gameObject.SetActive(true);
            }
            Time.timeScale = 0f;
            Time.fixedDeltaTime = 0f;
        }

        public void Resume()
        {
            if (pauseMenu != null)
            {
                pauseMenu.gameObject.SetActive(false);
            }
            Time.timeScale = 1f;
            Time.fixedDeltaTime = fixedDeltaTime;
        }

        public void SetHUDActive(bool value)
        {
            if (hudUi != null)
            {
                hudUi.gameObject.SetActive(value);
            }
        }
    }
}
