/*
 * Shows a red "INVENTORY FULL" warning for two seconds whenever the inventory manager reports that
 * it is full. Start subscribes to the manager's OnInventoryFull event, and each event restarts a
 * coroutine that sets the message and then clears it. OnGUI draws the message only while it is
 * non-empty, building its styles lazily on the first frame that draws.
 */
using Project.Data;
using UnityEngine;

namespace Project.Inventory
{
    /// <summary>
    /// Holds a temporary inventory-full warning message.
    /// Automatically listens to InventoryManager's OnInventoryFull event.
    /// </summary>
    [DisallowMultipleComponent]
    public class InventoryHUD : MonoBehaviour
    {
        [Header("Layout Settings")]
        [SerializeField] private float slotWidth = 130f;
        [SerializeField] private float slotHeight = 65f;
        [SerializeField] private float slotSpacing = 10f;
        [SerializeField] private float bottomOffset = 25f;

        [Header("Colors")]
        [SerializeField] private Color selectedSlotColor = new Color(1f, 0.85f, 0.2f, 1f); // Gold/Yellow
        [SerializeField] private Color normalSlotColor = new Color(0.8f, 0.8f, 0.8f, 1f);
        [SerializeField] private Color emptySlotTextColor = new Color(0.5f, 0.5f, 0.5f, 1f);

        private InventoryManager inventoryManager;
        private GUIStyle slotStyle;
        private GUIStyle selectedSlotStyle;
        private GUIStyle warningStyle;
        
        private string warningMessage = string.Empty;
        private Coroutine warningCoroutine;

        private void Start()
        {
            // This is read in Start rather than Awake so the manager's Awake has already set
            // Instance. If it is still null, no subscription is made and it is never retried.
            inventoryManager = InventoryManager.Instance;
            if (inventoryManager != null)
            {
                inventoryManager.OnInventoryFull += HandleInventoryFull;
            }
        }

        private void OnDestroy()
        {
            if (inventoryManager != null)
            {
                // Unsubscribes through the cached reference so the manager stops invoking a
                // handler on this destroyed component.
                inventoryManager.OnInventoryFull -= HandleInventoryFull;
            }
        }

        private void HandleInventoryFull()
        {
            // Stopping the running routine makes each new event restart the full 2-second timer.
            // Without it, an earlier routine would clear the message before the newer warning's
            // time was up.
            if (warningCoroutine != null)
            {
                StopCoroutine(warningCoroutine);
            }
            warningCoroutine = StartCoroutine(ShowWarningRoutine("INVENTORY FULL", 2f));
        }

        private System.Collections.IEnumerator ShowWarningRoutine(string message, float duration)
        {
            warningMessage = message;
            yield return new WaitForSeconds(duration);
            warningMessage = string.Empty;
            // Clearing the handle stops the next event from calling StopCoroutine on a routine
            // that has already finished.
            warningCoroutine = null;
        }

        private void OnGUI()
        {
            // Nothing is drawn and no styles are built until the first warning arrives.
            if (string.IsNullOrEmpty(warningMessage)) return;

            InitStyles();
            // PlayerHUD draws the inventory bar; the warning sits one slot row above it.
            float y = Screen.height - bottomOffset - slotHeight * 2f - slotSpacing;
            // With the defaults, y = Screen.height - 25 - 130 - 10. On a 1080-pixel screen that
            // gives 915, so the 65-pixel-tall label spans 915 to 980 and is centred across the
            // full screen width.
            GUI.Label(new Rect(0f, y, Screen.width, slotHeight), warningMessage, warningStyle);
        }

        /// <summary>
        /// Builds each style once, on first use. GUI.skin is only available inside OnGUI, which is
        /// why this is called from there and not from Start.
        /// </summary>
        private void InitStyles()
        {
            if (slotStyle == null)
            {
                slotStyle = new GUIStyle(GUI.skin.box)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 12,
                    richText = true
                };
                slotStyle.normal.textColor = normalSlotColor;
            }

            if (selectedSlotStyle == null)
            {
                selectedSlotStyle = new GUIStyle(GUI.skin.box)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 12,
                    fontStyle = FontStyle.Bold,
                    richText = true
                };
                selectedSlotStyle.normal.textColor = selectedSlotColor;
            }

            if (warningStyle == null)
            {
                // The warning uses the label skin with a bold 16-point red font. It takes no
                // colour from the serialized fields.
                warningStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 16,
                    fontStyle = FontStyle.Bold
                };
                warningStyle.normal.textColor = Color.red;
            }
        }
    }
}
