/*
 * Turns strike events from ErrorManager into booth feedback: a timed alert strip on screen, a
 * generated buzzer or siren, and red/green strike lights that flash and then settle back to the
 * current error count. Start subscribes to the manager's add, max and reset events, so the
 * manager's Instance must already exist by then, and OnDestroy unsubscribes. Each handler sets the
 * alert text and a timer; Update counts the timer down in unscaled time, and OnGUI draws the text
 * while it is non-empty. Both audio clips are generated once in Awake. Each new alert stops the
 * previous flash coroutine before starting its own.
 */
using System.Collections;
using UnityEngine;
using Project.Core;

namespace Project.UI
{
    /// <summary>
    /// Manages booth indicators for mistakes.
    /// Red warning lights represent accumulated mistakes (strikes).
    /// Plays an alarm buzzer and flash when a mistake is registered, and a siren when the maximum is reached.
    /// </summary>
    [DisallowMultipleComponent]
    public class BoothAlarmSystem : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; a second instance destroys its own GameObject and leaves the first one
        /// registered.
        /// </summary>
        public static BoothAlarmSystem Instance { get; private set; }

        [Header("Physical Indicator References (Optional)")]
        [Tooltip("Optional scene lights representing the 3 strikes. If unassigned, synthesized indicators are created on the booth console.")]
        [SerializeField] private Light[] strikeLights = new Light[3];

        [Header("Audio Settings")]
        [SerializeField] private float buzzerVolume = 0.85f;

        private AudioSource audioSource;
        private AudioClip warningBuzzerClip;
        private AudioClip alarmSirenClip;
        private Coroutine alertFlashRoutine;
        /// <summary>
        /// An empty string means no alert, and OnGUI returns at once.
        /// </summary>
        private string activeAlertMessage = string.Empty;
        /// <summary>
        /// Seconds left on the current alert, in unscaled time: 4.5 for a strike and 8 for the
        /// maximum.
        /// </summary>
        private float alertMessageTimer;

        private Texture2D bulbRedTex;
        private Texture2D bulbGreenTex;
        private Texture2D bulbOffTex;

        private GUIStyle alertBoxStyle;
        private GUIStyle alertTextStyle;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            SetupAudio();
            SetupTextures();
        }

        private void Start()
        {
            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnErrorAdded += HandleErrorAdded;
                ErrorManager.Instance.OnMaxErrorsReached += HandleMaxErrorsReached;
                ErrorManager.Instance.OnErrorsReset += HandleErrorsReset;
            }

            // Syncs the lights with errors counted before this component started, or shows every
            // light green when no manager exists.
            UpdatePhysicalLights(ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0);
        }

        private void OnDestroy()
        {
            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnErrorAdded -= HandleErrorAdded;
                ErrorManager.Instance.OnMaxErrorsReached -= HandleMaxErrorsReached;
                ErrorManager.Instance.OnErrorsReset -= HandleErrorsReset;
            }

            // These textures are runtime objects made in SetupTextures, so they must be destroyed
            // explicitly to free them.
            if (bulbRedTex != null) Destroy(bulbRedTex);
            if (bulbGreenTex != null) Destroy(bulbGreenTex);
            if (bulbOffTex != null) Destroy(bulbOffTex);
        }

        private void Update()
        {
            if (alertMessageTimer > 0f)
            {
                // Unscaled time lets the alert expire even while Time.timeScale is zero.
                alertMessageTimer -= Time.unscaledDeltaTime;
                if (alertMessageTimer <= 0f)
                {
                    activeAlertMessage = string.Empty;
                }
            }
        }

        private void SetupAudio()
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }

            audioSource.playOnAwake = false;
            // 0.4 makes the source 40 percent 3D and 60 percent 2D, so distance and panning affect
            // it only partly.
            audioSource.spatialBlend = 0.4f;

            warningBuzzerClip = GenerateWarningBuzzerClip();
            alarmSirenClip = GenerateAlarmSirenClip();
        }

        private void SetupTextures()
        {
            bulbRedTex = CreateSolidTexture(new Color(1.0f, 0.15f, 0.15f, 1.0f));
            bulbGreenTex = CreateSolidTexture(new Color(0.15f, 0.9f, 0.25f, 1.0f));
            bulbOffTex = CreateSolidTexture(new Color(0.2f, 0.22f, 0.2f, 1.0f));
        }

        private Texture2D CreateSolidTexture(Color color)
        {
            // 16 by 16 is 256 pixels, which matches the array length SetPixels needs to fill the
            // whole texture. Apply uploads the pixels.
            Texture2D tex = new Texture2D(16, 16);
            Color[] pixels = new Color[256];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
            tex.SetPixels(pixels);
            tex.Apply();
            return tex;
        }

        private void HandleErrorAdded(int amount, int totalErrors)
        {
            // Falls back to 3 when the manager is gone.
            int capacity = ErrorManager.Instance != null ? ErrorManager.Instance.MaxErrorCapacity : 3;
            // For example, a second strike out of 3 shows "STRIKE 2 OF 3".
            activeAlertMessage = $"SECURITY PROTOCOL VIOLATION // STRIKE {totalErrors} OF {capacity}";
            alertMessageTimer = 4.5f;

            PlayWarningSound();
            UpdatePhysicalLights(totalErrors);

            // Stops a running flash so two routines do not fight over the light intensities.
            if (alertFlashRoutine != null) StopCoroutine(alertFlashRoutine);
            // An ordinary strike gets 3 pulses. Once the total reaches capacity it gets 8 pulses
            // of 0.36 s each, about 2.9 s.
            alertFlashRoutine = StartCoroutine(FlashWarningRoutine(totalErrors < capacity ? 3 : 8));
        }

        private void HandleMaxErrorsReached()
        {
            activeAlertMessage = "CRITICAL BREACH // MAXIMUM STRIKE CAPACITY EXCEEDED // LOCKDOWN";
            alertMessageTimer = 8f;

            PlayAlarmSiren();
            // Lights the first three slots red whatever the manager's capacity is.
            UpdatePhysicalLights(3);

            if (alertFlashRoutine != null) StopCoroutine(alertFlashRoutine);
            // 12 pulses take about 4.3 s of real time.
            alertFlashRoutine = StartCoroutine(FlashWarningRoutine(12));
        }

        private void HandleErrorsReset()
        {
            activeAlertMessage = string.Empty;
            alertMessageTimer = 0f;
            // A running flash is not stopped here; when it ends it restores the lights from
            // CurrentErrors.
            UpdatePhysicalLights(0);
        }

        private void UpdatePhysicalLights(int errorCount)
        {
            for (int i = 0; i < strikeLights.Length; i++)
            {
                if (strikeLights[i] == null) continue;

                // With errorCount 2 and three lights, slots 0 and 1 glow red at intensity 2, and
                // slot 2 stays dim green at 0.4. Lights beyond the count stay enabled rather than
                // switched off.
                if (i < errorCount)
                {
                    strikeLights[i].enabled = true;
                    strikeLights[i].color = Color.red;
                    strikeLights[i].intensity = 2.0f;
                }
                else
                {
                    strikeLights[i].enabled = true;
                    strikeLights[i].color = new Color(0.1f, 0.8f, 0.2f);
                    strikeLights[i].intensity = 0.4f;
                }
            }
        }

        /// <summary>
        /// Each pulse drives every assigned light to 3.5 and then to 0.2. Only intensity is
        /// changed, so colours set by UpdatePhysicalLights stay red or green during the flash.
        /// </summary>
        private IEnumerator FlashWarningRoutine(int pulses)
        {
            for (int p = 0; p < pulses; p++)
            {
                for (int i = 0; i < strikeLights.Length; i++)
                {
                    if (strikeLights[i] != null) strikeLights[i].intensity = 3.5f;
                }
                // Realtime waits keep the flash at the same speed when timeScale is changed or
                // zero.
                yield return new WaitForSecondsRealtime(0.18f);

                for (int i = 0; i < strikeLights.Length; i++)
                {
                    if (strikeLights[i] != null) strikeLights[i].intensity = 0.2f;
                }
                yield return new WaitForSecondsRealtime(0.18f);
            }

            // Reads the count again rather than using the value that started the flash, so strikes
            // or resets made during the flash show up.
            UpdatePhysicalLights(ErrorManager.Instance != null ? ErrorManager.Instance.CurrentErrors : 0);
        }

        public void PlayWarningSound()
        {
            if (audioSource != null && warningBuzzerClip != null)
            {
                // PlayOneShot does not replace the source clip, so buzzers can overlap each other
                // and a playing siren.
                audioSource.PlayOneShot(warningBuzzerClip, buzzerVolume);
            }
        }

        public void PlayAlarmSiren()
        {
            if (audioSource != null && alarmSirenClip != null)
            {
                // The siren replaces the source clip and calls Play, so a repeated max event
                // restarts it rather than layering it.
                audioSource.clip = alarmSirenClip;
                audioSource.loop = false;
                audioSource.volume = buzzerVolume * 1.1f;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Synthesizes a harsh electronic alert tone using Unity AudioClip generation.
        /// </summary>
        private AudioClip GenerateWarningBuzzerClip()
        {
            int sampleRate = 44100;
            float duration = 0.65f;
            // 44100 × 0.65 floors to 28665 mono samples.
            int sampleCount = Mathf.FloorToInt(sampleRate * duration);
            float[] data = new float[sampleCount];

            for (int i = 0; i < sampleCount; i++)
            {
                float t = (float)i / sampleRate;
                // The sign of a 180 Hz sine gives a square wave at 0.4; a 360 Hz sine at 0.2 adds
                // the octave, so samples stay within ±0.6.
                float wave = Mathf.Sign(Mathf.Sin(2.0f * Mathf.PI * 180.0f * t)) * 0.4f;
                float harmonic = Mathf.Sin(2.0f * Mathf.PI * 360.0f * t) * 0.2f;
                // Fades linearly from 1.0 at the first sample to 0.6 at the end.
                float envelope = 1.0f - ((t / duration) * 0.4f);
                data[i] = (wave + harmonic) * envelope;
            }

            AudioClip clip = AudioClip.Create("WarningBuzzer", sampleCount, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private AudioClip GenerateAlarmSirenClip()
        {
            int sampleRate = 44100;
            float duration = 2.4f;
            // 2.4 s gives 105840 samples.
            int sampleCount = Mathf.FloorToInt(sampleRate * duration);
            float[] data = new float[sampleCount];
            float phase = 0f;

            for (int i = 0; i < sampleCount; i++)
            {
                float t = (float)i / sampleRate;
                // Sweeps between 150 and 850 Hz at 1.5 cycles per second, so the clip holds 3.6
                // sweeps.
                float freq = 500.0f + 350.0f * Mathf.Sin(2.0f * Mathf.PI * 1.5f * t);
                // Accumulating phase sample by sample keeps the wave continuous as the frequency
                // changes. Evaluating sin(2π·freq·t) directly would not follow the sweep
                // correctly.
                phase += 2.0f * Mathf.PI * freq / sampleRate;
                // Wrapping keeps the phase small so float precision does not drift over the clip.
                if (phase > 2.0f * Mathf.PI) phase -= 2.0f * Mathf.PI;
                float sqWave = Mathf.Sign(Mathf.Sin(phase));
                data[i] = sqWave * 0.35f;
            }

            AudioClip clip = AudioClip.Create("AlarmSiren", sampleCount, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        private void OnGUI()
        {
            if (string.IsNullOrEmpty(activeAlertMessage)) return;

            // The strip is not drawn while either interaction flag is set or the campaign ending
            // is visible.
            if (Project.Interaction.SecurityTerminal.IsAnyAccessing || 
                Project.Interaction.IDCardPhysical.IsAnyInspecting) return;

            if (Project.Campaign.CampaignEndingUI.Instance != null && 
                Project.Campaign.CampaignEndingUI.Instance.IsEndingVisible) return;

            // Layout uses a reference space 1080 units high. At 1280×720 the scale is about 0.667
            // and logicalW becomes 1920, so the strip always spans the full screen width.
            float scale = Screen.height / 1080f;
            Matrix4x4 originalMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));

            float logicalW = Screen.width / scale;

            // Created lazily because GUI.skin can only be read inside OnGUI.
            if (alertTextStyle == null)
            {
                alertTextStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontSize = 24,
                    fontStyle = FontStyle.Bold,
                    font = RetroUI.HudFont
                };
            }

            // pulse swings between 0.5 and 1.0 at about 0.95 Hz, so the text alpha runs from 0.875
            // to 1.0 and the border alpha from 0.5 to 1.0.
            float pulse = 0.75f + 0.25f * Mathf.Sin(Time.unscaledTime * 6.0f);
            Color textColor = new Color(1.0f, 0.82f, 0.78f, 0.75f + 0.25f * pulse);
            Color barColor = new Color(0.12f, 0.0f, 0.0f, 0.72f);
            Color borderColor = new Color(0.95f, 0.12f, 0.1f, pulse);

            // Alarm strip across the top of the screen
            GUI.color = barColor;
            // The strip covers logical y 150 to 206. The two 2-unit borders sit on its top and
            // bottom edges.
            GUI.DrawTexture(new Rect(0f, 150f, logicalW, 56f), Texture2D.whiteTexture);
            GUI.color = borderColor;
            GUI.DrawTexture(new Rect(0f, 150f, logicalW, 2f), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(0f, 204f, logicalW, 2f), Texture2D.whiteTexture);

            alertTextStyle.normal.textColor = textColor;
            // GUI.color tints the label too, so it is reset to stop the text taking the border
            // colour.
            GUI.color = Color.white;
            GUI.Label(new Rect(0f, 150f, logicalW, 56f), activeAlertMessage, alertTextStyle);

            // Restores the matrix so later GUI drawing in the frame is not scaled.
            GUI.matrix = originalMatrix;
        }
    }
}
