using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Global debug state and key bindings.
    /// </summary>
    [DisallowMultipleComponent]
    public class DebugController : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake by the first instance to wake.
        /// </summary>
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
            // Only the first instance survives. A later duplicate destroys its whole GameObject,
            // not just this component.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Panels start hidden regardless of the serialized value.
            showDebugPanels = false; // Başlangıçta HUD gizli
        }

        private void Update()
        {
        }

    }
}
