/*
 * Forwards hold-to-interact calls from the generator model to the first GeneratorPanel found in
 * the scene at Start, so model and panel share one repair state and prompt.
 */
using Project.Core;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Jeneratör modeli üzerindeki Hold E etkileşimini sahnedeki GeneratorPanel'e iletir.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class GeneratorModelInteraction : MonoBehaviour, IHoldInteractable
    {
        private GeneratorPanel panel;

        private void Start()
        {
            panel = FindFirstObjectByType<GeneratorPanel>();
        }

        public bool CanInteract => panel != null && panel.CanInteract;

        /// <summary>
        /// Until the panel is found, or if none exists, this reports a one-second hold while
        /// CanInteract stays false.
        /// </summary>
        public float HoldDuration => panel != null ? panel.HoldDuration : 1f;

        public void OnHoldProgress(float progress01)
        {
            panel?.OnHoldProgress(progress01);
        }

        public string GetInteractionPrompt()
        {
            if (panel == null) return string.Empty;
            return panel.GetInteractionPrompt();
        }

        public void Interact(GameObject interactor)
        {
            panel?.Interact(interactor);
        }
    }
}
