using System;
using UnityEngine;

namespace Project.Player
{
    /// <summary>
    /// The player's hit points. Creatures call TakeDamage; the HUD, audio and campaign listen
    /// to the events.
    /// </summary>
    [DisallowMultipleComponent]
    public class PlayerHealth : MonoBehaviour
    {
        [Header("Health")]
        [SerializeField] private float maxHealth = 100f;

        /// <summary>Debug god mode. Static, so it stays on across scene loads.</summary>
        public static bool DebugInvulnerable { get; set; }

        /// <summary>Scales incoming damage; armor upgrades lower it.</summary>
        public float DamageMultiplier { get; set; } = 1f;

        public float CurrentHealth { get; private set; }
        public float MaxHealth => maxHealth;
        public bool IsDead { get; private set; }

        public event Action<float> OnHealthChanged;
        public event Action OnPlayerDied;

        private void Awake()
        {
            CurrentHealth = maxHealth;
        }

        public void TakeDamage(float amount)
        {
            if (IsDead || DebugInvulnerable || amount <= 0f) return;

            CurrentHealth = Mathf.Max(0f, CurrentHealth - amount * DamageMultiplier);
            OnHealthChanged?.Invoke(CurrentHealth);

            if (CurrentHealth <= 0f)
            {
                IsDead = true;
                OnPlayerDied?.Invoke();
            }
        }

        public void DebugHeal()
        {
            if (IsDead) return;
            CurrentHealth = maxHealth;
            OnHealthChanged?.Invoke(CurrentHealth);
        }
    }
}
