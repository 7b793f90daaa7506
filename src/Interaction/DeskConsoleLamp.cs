using System;
using Project.Core;
using UnityEngine;

namespace Project.Interaction
{
    /// <summary>
    /// A console status lamp: it shines only while its condition holds, so the console
    /// reads at a glance. An optional attention condition makes the colour pulse
    /// instead while the lamp is off.
    /// </summary>
    [DisallowMultipleComponent]
    public class DeskConsoleLamp : MonoBehaviour
    {
        private Func<bool> isOn;
        private Func<bool> needsAttention;
        private Color      litColor;
        private Color      dimColor;
        private Material   material;

        /// <summary>Wires the lamp to the console's material and the conditions it reads.</summary>
        public void Configure(Material lampMaterial, Color color, Func<bool> onCondition, Func<bool> attentionCondition = null)
        {
            // The lamp destroys this material in OnDestroy, so it must not be one that other
            // objects still use.
            material       = lampMaterial;
            litColor       = color;
            // Lerp toward black keeps 18% of every channel, including alpha. Red (1, 0, 0, 1)
            // becomes (0.18, 0, 0, 0.18).
            dimColor       = Color.Lerp(color, Color.black, 0.82f);
            isOn           = onCondition;
            needsAttention = attentionCondition;

            SetColor(dimColor);
        }

        private void OnDestroy()
        {
            if (material != null) Destroy(material);
        }

        private void Update()
        {
            // Does nothing until Configure has been called.
            if (material == null) return;

            bool lit = SafeInvoke(isOn);
            // Attention is read only while the lamp is off, so a lit lamp never pulses.
            if (!lit && SafeInvoke(needsAttention))
            {
                // 2.4 cycles per second, lit for the first half of each cycle (about 0.21 s on and
                // 0.21 s off). Unscaled time keeps it pulsing while the game is paused.
                bool pulseOn = Mathf.Repeat(Time.unscaledTime * 2.4f, 1f) < 0.5f;
                SetColor(pulseOn ? litColor : dimColor);
                return;
            }

            SetColor(lit ? litColor : dimColor);
        }

        private void SetColor(Color color)
        {
            if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
            if (material.HasProperty("_Color")) material.SetColor("_Color", color);
        }

        private static bool SafeInvoke(Func<bool> condition)
        {
            // A missing condition and a condition that throws both read as false, and the
            // exception is not logged.
            try { return condition != null && condition(); }
            catch (Exception) { return false; }
        }
    }
}
