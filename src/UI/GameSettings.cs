/*
 * Holds the player's preferences as static properties. Initialize reads them from PlayerPrefs
 * before the first scene, clamps each to its range, and hooks scene loads so they are re-applied
 * each time. Each setter clamps the value, stores its key with PlayerPrefs and passes the value
 * on: volume, sensitivity and scanlines go through Apply, brightness through FacilityBrightness,
 * and frame rate through ApplyFrameRate. The gamepad look and terminal cursor factors are only
 * stored for other code to read. Save writes the stored keys out.
 */
using System;
using Project.Core;
using Project.Player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Project.UI
{
    /// <summary>
    /// Semi-persistent audio/control/display preferences. A static bootstrap applies
    /// them at startup and after every scene load so playback scenes do not need a
    /// scene-local settings object.
    /// </summary>
    public static class GameSettings
    {
        private const string VolumeKey = "Settings.MasterVolume";
        private const string SensitivityKey = "Settings.MouseSensitivity";
        private const string ScanlinesKey = "Settings.Scanlines";
        private const string FrameRateKey = "Settings.FrameRateLimit";
        private const string BrightnessKey = "Settings.Brightness";
        private const string TerminalCursorKey = "Settings.TerminalCursor";
        private const string GamepadLookKey = "Settings.GamepadLook";
        private const string VibrationKey = "Settings.Vibration";
        public const float MinGamepadLook = 0.3f, MaxGamepadLook = 2.5f;
        public const float MinTerminalCursor = 0.3f, MaxTerminalCursor = 2f;
        public const float MinBrightness = 0.5f, MaxBrightness = 1.5f;
        private const int DefaultFrameRate = 60;
        public static readonly int[] FrameRateOptions = { 30, 60, 120 };

        /// <summary>
        /// These defaults match the PlayerPrefs fallbacks in Initialize, so a first run and a
        /// missing key give the same values.
        /// </summary>
        public static float MasterVolume { get; private set; } = 1f;
        public static float MouseSensitivity { get; private set; } = 2f;
        public static bool Scanlines { get; private set; } = true;
        public static int FrameRateLimit { get; private set; } = DefaultFrameRate;
        public static float Brightness { get; private set; } = 1f;
        public static float TerminalCursor { get; private set; } = 1f;
        public static float GamepadLook { get; private set; } = 1f;
        public static bool Vibration { get; private set; } = true;
        public const float MinSensitivity = 0.5f, MaxSensitivity = 5f;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialize()
        {
            MasterVolume = Mathf.Clamp01(PlayerPrefs.GetFloat(VolumeKey, 1f));
            MouseSensitivity = Mathf.Clamp(PlayerPrefs.GetFloat(SensitivityKey, 2f), MinSensitivity, MaxSensitivity);
            // Any stored value other than 1 reads as off.
            Scanlines = PlayerPrefs.GetInt(ScanlinesKey, 1) == 1;
            FrameRateLimit = ValidFrameRate(PlayerPrefs.GetInt(FrameRateKey, DefaultFrameRate));
            Brightness = Mathf.Clamp(PlayerPrefs.GetFloat(BrightnessKey, 1f), MinBrightness, MaxBrightness);
            TerminalCursor = Mathf.Clamp(PlayerPrefs.GetFloat(TerminalCursorKey, 1f), MinTerminalCursor, MaxTerminalCursor);
            GamepadLook = Mathf.Clamp(PlayerPrefs.GetFloat(GamepadLookKey, 1f), MinGamepadLook, MaxGamepadLook);
            Vibration = PlayerPrefs.GetInt(VibrationKey, 1) == 1;
            ApplyFrameRate();
            // Removing the handler before adding it keeps a single subscription if Initialize runs
            // again in the same process.
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
            // Only volume is pushed here because no scene objects exist yet before the first load;
            // HandleSceneLoaded runs the full Apply once they do.
            AudioListener.volume = MasterVolume;
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // AudioListener.pause is global and survives scene changes, so a pause left on by the
            // previous scene is cleared before the settings are re-applied.
            AudioListener.pause = false;
            Apply();
        }

        public static void SetMasterVolume(float value)
        {
            MasterVolume = Mathf.Clamp01(value);
            PlayerPrefs.SetFloat(VolumeKey, MasterVolume);
            Apply();
        }

        public static void SetMouseSensitivity(float value)
        {
            MouseSensitivity = Mathf.Clamp(value, MinSensitivity, MaxSensitivity);
            PlayerPrefs.SetFloat(SensitivityKey, MouseSensitivity);
            Apply();
        }

        public static void SetGamepadLook(float value)
        {
            // The value is rounded to one decimal before clamping: 1.26 becomes 1.3, and 3.0
            // clamps to 2.5. There is no Apply call; the value is only stored.
            GamepadLook = Mathf.Clamp(Mathf.Round(value * 10f) / 10f, MinGamepadLook, MaxGamepadLook);
            PlayerPrefs.SetFloat(GamepadLookKey, GamepadLook);
        }

        /// <summary>Master toggle for controller rumble; off stops any live vibration
        /// at once. Persisted rather than live-tuned, like the look and cursor factors.</summary>
        public static void SetVibration(bool enabled)
        {
            Vibration = enabled;
            PlayerPrefs.SetInt(VibrationKey, enabled ? 1 : 0);
            // Turning vibration on plays one short rumble pulse through GameInput.
            if (enabled) GameInput.Rumble(0.8f, 0.8f, 0.35f);
            else GameInput.StopRumble();
        }

        public static void SetTerminalCursor(float value)
        {
            TerminalCursor = Mathf.Clamp(Mathf.Round(value * 10f) / 10f, MinTerminalCursor, MaxTerminalCursor);
            PlayerPrefs.SetFloat(TerminalCursorKey, TerminalCursor);
        }

        public static void SetBrightness(float value)
        {
            Brightness = Mathf.Clamp(Mathf.Round(value * 10f) / 10f, MinBrightness, MaxBrightness);
            PlayerPrefs.SetFloat(BrightnessKey, Brightness);
            // Brightness is pushed through FacilityBrightness and not through Apply, so a scene
            // load does not re-push it from here.
            Environment.FacilityBrightness.Apply();
        }

        public static void SetScanlines(bool enabled)
        {
            Scanlines = enabled;
            PlayerPrefs.SetInt(ScanlinesKey, enabled ? 1 : 0);
            Apply();
        }

        public static void CycleFrameRate(int direction)
        {
            int index = Array.IndexOf(FrameRateOptions, FrameRateLimit);
            // An index of -1 only comes from a value outside the options; it falls back to the
            // default's slot, so stepping starts from 60.
            if (index < 0) index = Array.IndexOf(FrameRateOptions, DefaultFrameRate);
            int count = FrameRateOptions.Length;
            // Adding count before the second modulo handles C#'s negative remainder, so the step
            // wraps both ways. Stepping forward from 120 gives 30, and stepping backward from 30
            // gives (-1 % 3 + 3) % 3 = 2, which is 120. A direction of 0 counts as forward.
            index = ((index + (direction >= 0 ? 1 : -1)) % count + count) % count;
            FrameRateLimit = FrameRateOptions[index];
            PlayerPrefs.SetInt(FrameRateKey, FrameRateLimit);
            ApplyFrameRate();
        }

        private static int ValidFrameRate(int value)
        {
            // A stored rate outside the options, such as 144, falls back to 60.
            return Array.IndexOf(FrameRateOptions, value) < 0 ? DefaultFrameRate : value;
        }

        private static void ApplyFrameRate()
        {
            // targetFrameRate is ignored while vSyncCount is nonzero on most platforms, so vsync
            // is turned off first.
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = FrameRateLimit;
        }

        public static void Save()
        {
            // Setters only stage their keys with PlayerPrefs; this call writes them out.
            PlayerPrefs.Save();
        }

        public static void Apply()
        {
            AudioListener.volume = MasterVolume;
            ApplyFrameRate();

            // The controller is searched for on each call. In scenes without a player controller
            // it is null, and sensitivity reaches the controller on the Apply after a scene with
            // one loads.
            var controller = UnityEngine.Object.FindAnyObjectByType<FirstPersonController>();
            if (controller != null)
            {
                controller.MouseSensitivity = MouseSensitivity;
            }

            if (PlayerHUD.Instance != null)
            {
                PlayerHUD.Instance.EnableRetroScanlines = Scanlines;
            }
        }

        public static string Bar(float t01, int width = 10)
        {
            // t01 is scaled to a cell count and clamped, so out-of-range input still gives width
            // cells. For example, 0.37 with width 10 gives 4 filled cells, [████······], and 1.3
            // fills all 10.
            int filled = Mathf.Clamp(Mathf.RoundToInt(t01 * width), 0, width);
            return "[" + new string('█', filled) + new string('·', width - filled) + "]";
        }
    }
}
