/*
 * Draws the top debug panel, showing the game state, current night, shift flag, clock and whether
 * time is running, each read from a core manager. Awake fills any manager not assigned in the
 * Inspector with the first instance found in the scene.
 */
using UnityEngine;
using Project.Core;

namespace Project.Sandbox
{
    /// <summary>
    /// =========================================================================
    /// PROJECT SANDBOX: SandboxDebugHUD
    /// -------------------------------------------------------------------------
    /// Holds references to the core gameplay managers (Game, Day and Time)
    /// for sandbox diagnostics, finding them in the scene when not assigned.
    /// =========================================================================
    /// </summary>
    [DisallowMultipleComponent]
    public class SandboxDebugHUD : MonoBehaviour
    {
        [Header("Manager References")]
        [SerializeField] private Project.Core.GameManager gameManager;
        [SerializeField] private Project.Core.DayManager dayManager;
        [SerializeField] private Project.Core.TimeManager timeManager;

        private void Awake()
        {
            // Each lookup runs only when its field is empty, so Inspector assignments take
            // precedence.
            if (gameManager == null)
                gameManager = FindFirstObjectByType<Project.Core.GameManager>();
            
            if (dayManager == null)
                dayManager = FindFirstObjectByType<Project.Core.DayManager>();
            
            if (timeManager == null)
                timeManager = FindFirstObjectByType<Project.Core.TimeManager>();
        }

        private void OnGUI()
        {
            if (DebugController.Instance == null || !DebugController.Instance.ShowDebugPanels) return;

            // Occupies y 10 to 120, the topmost of the stacked debug panels.
            GUILayout.BeginArea(new Rect(10f, 10f, 300f, 110f), GUI.skin.box);
            GUILayout.Label("<b>SANDBOX</b>");
            // Each line falls back when its manager is missing: "-" for state and night, "--:--"
            // for the clock, and False for both flags.
            GUILayout.Label($"State: {(gameManager != null ? gameManager.CurrentState.ToString() : "-")}");
            GUILayout.Label($"Night: {(dayManager != null ? dayManager.CurrentDay.ToString() : "-")}   Shift active: {(dayManager != null && dayManager.IsShiftActive)}");
            GUILayout.Label($"Clock: {(timeManager != null ? timeManager.FormattedTime : "--:--")}   Running: {(timeManager != null && timeManager.IsRunning)}");
            GUILayout.EndArea();
        }
    }
}
