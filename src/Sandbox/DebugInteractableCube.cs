using UnityEngine;
using Project.Interaction;

namespace Project.Sandbox
{
    /// <summary>
    /// =========================================================================
    /// PROJECT SANDBOX: DebugInteractableCube
    /// -------------------------------------------------------------------------
    /// A temporary Cube acting as an interactable prop in the sandbox test scene.
    /// Demonstrates raycast highlight and E-Key interaction logic without needing
    /// complex 3D modeling or door assets.
    /// =========================================================================
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Collider))]
    public class DebugInteractableCube : MonoBehaviour, IInteractable
    {
        [SerializeField] private string promptMessage = "E - Test Küpü ile Etkileşime Geç";
        /// <summary>
        /// Exposed only through CanInteract; Interact and OnMouseDown do not read it.
        /// </summary>
        [SerializeField] private bool canInteract = true;

        public bool CanInteract => canInteract;

        public string GetInteractionPrompt() => promptMessage;

        public void Interact(GameObject interactor)
        {
            // interactor may be null. The null-conditional then logs an empty actor name.
            Debug.Log($"[INTERACTION TEST] '{gameObject.name}' ile başarıyla etkileşime geçildi! Aktör: {interactor?.name}");
        }

        // Mouse click fallback for testing the interaction in the Editor
        private void OnMouseDown()
        {
            // Mouse events depend on the Collider required above. The cube passes itself as the
            // interactor.
            Interact(this.gameObject);
        }
    }
}
