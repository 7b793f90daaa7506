/*
 * Tests PlayerHealth on a bare GameObject without booting a scene, by calling its damage and heal
 * methods and recording its events.
 */
using Project.Player;
using UnityEngine;
using Xunit;

namespace Project.Tests
{
    public class PlayerHealthTests : GameTest
    {
        private static PlayerHealth NewPlayer() => new GameObject("Player").AddComponent<PlayerHealth>();

        [Fact]
        public void DamageIsScaledAndDeathIsRaisedOnce()
        {
            PlayerHealth health = NewPlayer();
            int deaths = 0;
            float reported = -1f;
            health.OnPlayerDied += () => deaths++;
            health.OnHealthChanged += value => reported = value;

            health.DamageMultiplier = 0.5f;
            // With a 0.5 multiplier, 40 damage removes 20, so from full health (100, as 80
            // implies) both CurrentHealth and the reported value are 80.
            health.TakeDamage(40f);
            Assert.Equal(80f, health.CurrentHealth);
            Assert.Equal(80f, reported);

            health.DamageMultiplier = 1f;
            health.TakeDamage(500f);
            // Overkill must clamp health at 0, and a further hit on a dead player must not raise
            // OnPlayerDied a second time.
            health.TakeDamage(10f);
            Assert.True(health.IsDead);
            Assert.Equal(0f, health.CurrentHealth);
            Assert.Equal(1, deaths);
        }

        [Fact]
        public void InvulnerableTakesNothingAndHealRestoresFull()
        {
            PlayerHealth health = NewPlayer();
            // The static flag is reset in finally so a failed assertion cannot leave later tests
            // invulnerable.
            PlayerHealth.DebugInvulnerable = true;
            try
            {
                health.TakeDamage(50f);
                Assert.Equal(health.MaxHealth, health.CurrentHealth);
            }
            finally
            {
                PlayerHealth.DebugInvulnerable = false;
            }

            health.TakeDamage(30f);
            health.DebugHeal();
            Assert.Equal(health.MaxHealth, health.CurrentHealth);
        }
    }
}
