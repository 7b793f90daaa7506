/*
 * A desk button that sends its configured decision to the CheckpointManager singleton when
 * interacted with. It responds only while an NPC is at the booth and no decision is being
 * processed. Awake tints the first child renderer with the button colour.
 */
using UnityEngine;
using Project.Interaction;

namespace Project.Checkpoint
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class CheckpointButton : MonoBehaviour, IInteractable
    {
        [Header("Button Configuration")]
        [SerializeField] private CheckpointDecisionType decisionType = CheckpointDecisionType.Allow;
        [SerializeField] private string promptText = "E - Grant Entry Access";
        [SerializeField] private Color buttonColor = Color.green;

        // Shared press visual for the desk button.
        public DeskButtonVisual Visual { get; set; }

        private Renderer buttonRenderer;

        public CheckpointDecisionType DecisionType => decisionType;
        public Color ButtonColor => buttonColor;

        public bool CanInteract =>
            CheckpointManager.Instance != null &&
            CheckpointManager.Instance.HasNPCAtBooth &&
            !CheckpointManager.Instance.IsProcessingDecision;

        private void Awake()
        {
            buttonRenderer = GetComponentInChildren<Renderer>();
            if (buttonRenderer != null)
            {
                // Reading .material gives this renderer its own material instance, so tinting one
                // button leaves others sharing the same material unchanged.
                buttonRenderer.material.color = buttonColor;
            }
        }

        public string GetInteractionPrompt()
        {
            // An empty prompt means there is nothing to show while interaction is blocked.
            if (!CanInteract) return string.Empty;
            return promptText;
        }

        public void Interact(GameObject interactor)
        {
            // The gate is checked again here, so a blocked press neither plays the press visual
            // nor reaches MakeDecision.
            if (!CanInteract) return;

            if (Visual != null) Visual.Press();

            CheckpointManager.Instance.MakeDecision(decisionType);
        }
    }
}
