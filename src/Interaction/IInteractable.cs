using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// Interaction contract for objects the player can use.
    /// </summary>
    public interface IInteractable
    {
        /// <summary>
        /// The interactor argument identifies which GameObject performed the interaction.
        /// </summary>
        void Interact(UnityEngine.GameObject interactor);
        string GetInteractionPrompt();
        /// <summary>
        /// A read-only flag that each implementation computes for itself.
        /// </summary>
        bool CanInteract { get; }
    }

    /// <summary>
    /// Hold interaction: the player has to keep holding the button to complete it.
    /// </summary>
    public interface IHoldInteractable : IInteractable
    {
        /// <summary>Seconds of continuous holding required to complete the interaction.</summary>
        float HoldDuration { get; }
        /// <summary>Reports hold progress in the range 0..1.</summary>
        void OnHoldProgress(float progress01);
    }
}
