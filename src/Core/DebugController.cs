/*
 * Keeps one global instance that toggles the debug panel flag and cycles the shift clock speed
 * from the keyboard. Update reads the keys each frame and writes
 * TimeManager.Instance.DebugTimeMultiplier. OnGUI draws the speed label only while the selected
 * speed is above 1x.
 */
using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Global debug state and key bindings.
    /// </summary>
    [DisallowMultipleComponent]
    public class DebugController : MonoBehaviour
    {
        public static DebugController Instance { get; private set; }

        [Header("Master Debug Switch")]
        [Tooltip("Geliştirici HUD ve debug test panellerinin görünürlüğü.")]
        [SerializeField] private bool showDebugPanels = true;

        [Header("Keybindings")]
        [SerializeField] private KeyCode toggleDebugKey = KeyCode.F1;

        [Tooltip("Vardiya saatini hızlandırır: 1x -> 5x -> 20x -> 1x (yalnızca Editor / development build).")]
        [SerializeField] private KeyCode timeSpeedKey = KeyCode.F2;

        private static readonly float[] TimeSpeeds = { 1f, 5f, 20f };
        private int timeSpeedIndex;

        private GUIStyle speedStyle;

        public bool ShowDebugPanels => showDebugPanels;

        private void Awake()
        {
            // A later copy destroys its own GameObject, so Instance keeps pointing at the first
            // one.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // This overrides the Inspector value, so only the toggle key can show the panels.
            showDebugPanels = false; // Başlangıçta HUD gizli
        }

        private void Update()
        {
            if (Input.GetKeyDown(toggleDebugKey))
            {
                showDebugPanels = !showDebugPanels;
            }

            // Without a TimeManager the key is ignored and the speed index does not move.
            if (Input.GetKeyDown(timeSpeedKey) && TimeManager.Instance != null)
            {
                // Steps through the speeds and wraps back to 1x after the fastest.
                timeSpeedIndex = (timeSpeedIndex + 1) % TimeSpeeds.Length;
                TimeManager.Instance.DebugTimeMultiplier = TimeSpeeds[timeSpeedIndex];
                Debug.Log($"[DEBUG] Shift clock speed {TimeSpeeds[timeSpeedIndex]}x");
            }
        }

        private void OnGUI()
        {
            // The current clock speed is shown only while it differs from 1x.
            if (timeSpeedIndex == 0) return;
            // Built on the first draw, because GUI.skin is only usable inside OnGUI.
            if (speedStyle == null)
            {
                speedStyle = new GUIStyle(GUI.skin.label) { fontSize = 18, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperRight };
                speedStyle.normal.textColor = new Color(1f, 0.75f, 0.30f);
            }
            // Placed 210 px from the right edge in a right-aligned 200 px box, so it stays
            // top-right at any resolution.
            GUI.Label(new Rect(Screen.width - 210f, 10f, 200f, 30f), $"CLOCK {TimeSpeeds[timeSpeedIndex]}x", speedStyle);
        }

    }
}
