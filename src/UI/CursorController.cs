/*
 * Keeps the cursor's lock mode and visibility in step with game state. A single persistent
 * instance is created after the first scene loads. It recomputes the wanted state every LateUpdate
 * and writes it only when it has changed, with forced writes at Start and when focus returns. The
 * cursor locks while gameplay input is allowed and no menu, panel, dialogue or report is open, and
 * it also locks during cutscenes and, while input is allowed, during terminal access.
 */
using Project.Core;
using Project.Interaction;
using UnityEngine;

namespace Project.UI
{
    /// <summary>
    /// The very late execution order makes this LateUpdate run after the LateUpdate of scripts with
    /// lower order, so its cursor state stands at the end of each frame.
    /// </summary>
    [DefaultExecutionOrder(10000)]
    [DisallowMultipleComponent]
    public class CursorController : MonoBehaviour
    {
        private static CursorController instance;
        /// <summary>
        /// This reflects only ShouldLock, so it can report a free cursor during a cutscene or
        /// terminal session that Apply still locks.
        /// </summary>
        public static bool IsCursorFree => !ShouldLock();

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void CreateOnSceneLoad()
        {
            if (instance != null)
            {
                return;
            }

            var controllerObject = new GameObject("CursorController");
            DontDestroyOnLoad(controllerObject);
            instance = controllerObject.AddComponent<CursorController>();
        }

        private void Awake()
        {
            // AddComponent in CreateOnSceneLoad runs Awake before instance is assigned, so the
            // created object passes this check; any later copy, such as one placed in a scene,
            // destroys itself.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
        }

        private void Start()
        {
            Apply(force: true);
        }

        private void LateUpdate()
        {
            Apply(force: false);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                Apply(force: true);
            }
        }

        private static void Apply(bool force)
        {
            // Never lock while defocused; LateUpdate can run before focus actually changes.
            if (!Application.isFocused)
            {
                return;
            }

            // IsAnyUIOpen counts terminal access as open UI, which makes ShouldLock false; the
            // third clause locks again for that case while gameplay input is allowed.
            bool locked = GameManager.IsCutscene || ShouldLock() ||
                        (GameManager.IsGameplayInputAllowed && SecurityTerminal.IsAnyAccessing);
            var wanted = locked ? CursorLockMode.Locked : CursorLockMode.None;
            // Skipping unchanged state avoids writing the cursor every frame; a forced call writes
            // even when the values already match.
            if (!force && Cursor.lockState == wanted && Cursor.visible == !locked)
            {
                return;
            }

            Cursor.lockState = wanted;
            Cursor.visible = !locked;
        }

        private static bool ShouldLock()
        {
            return GameManager.IsGameplayInputAllowed && !IsAnyUIOpen();
        }

        private static bool IsAnyUIOpen()
        {
            return MainMenuUI.IsOpen || DebugPanel.IsOpen || PauseMenuUI.IsPaused ||
                   SecurityTerminal.IsAnyAccessing || IDCardPhysical.IsAnyInspecting ||
                   Scientist.ScientistDialogueUI.IsOpen ||
                   (ShiftReportUI.Instance != null && ShiftReportUI.Instance.IsReportVisible) ||
                   (Campaign.CampaignEndingUI.Instance != null && Campaign.CampaignEndingUI.Instance.IsEndingVisible);
        }
    }
}
