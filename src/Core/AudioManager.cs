/*
 * Plays every game sound from one scene-wide instance, mostly by reacting to gameplay events
 * rather than being called directly. Awake removes duplicates, creates any missing AudioSources
 * and fills each empty clip field, first from Resources for the shotgun clips and otherwise by
 * synthesizing mono 44.1 kHz samples in code. Start then finds the player and a Door, subscribes
 * to the player, door, task, economy, error, creature and day events, and starts a silent
 * heartbeat loop and the ambient hum. One-shots share sfxSource, the generator alarm owns
 * loopSource, and the heartbeat and drone each have their own looping source. OnDestroy removes
 * the same subscriptions.
 */
using System;
using Project.Creature;
using Project.Interaction;
using Project.Player;
using Project.Tasks;
using UnityEngine;

namespace Project.Core
{
    /// <summary>
    /// Veri odasi atmosfer, savas, gorev ve veri tuketimi ses sistemi.
    /// Procedural WAV uretimi run time de asset paketleri olmadan sessizligi onler.
    /// Inspector den gelen AudioClip referanslari procedural dosyalari gecersiz kilar.
    /// </summary>
    [DisallowMultipleComponent]
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Sources can be assigned in the Inspector and then keep their own settings; any left
        /// empty are added to this GameObject by EnsureAudioSources with looping set as needed.
        /// </summary>
        [Header("Audio Sources")]
        [SerializeField] private AudioSource sfxSource;
        [SerializeField] private AudioSource loopSource;
        [SerializeField] private AudioSource heartbeatSource;
        [SerializeField] private AudioSource ambientDroneSource;

        /// <summary>
        /// A clip assigned in the Inspector is kept; any left empty is filled once in Awake by
        /// EnsureProceduralClips.
        /// </summary>
        [Header("Combat & Player Clips")]
        [SerializeField] private AudioClip shotgunFireClip;
        [SerializeField] private AudioClip shotgunPumpClip;
        [SerializeField] private AudioClip playerHitClip;
        [SerializeField] private AudioClip heartbeatLoopClip;
        [SerializeField] private AudioClip playerDeathClip;

        [Header("Facility & Tasks Clips")]
        [SerializeField] private AudioClip doorMoveClip;
        [SerializeField] private AudioClip generatorAlarmLoopClip;
        [SerializeField] private AudioClip taskSuccessClip;
        [SerializeField] private AudioClip taskFailClip;
        [SerializeField] private AudioClip ambientHumLoopClip;
        /// <summary>
        /// Read only when a GeneratorTask starts in HandleTaskStarted, so a change while the alarm
        /// is already playing takes effect at the next start.
        /// </summary>
        [Tooltip("Jeneratör arıza alarmının ses seviyesi.")]
        [Range(0.0f, 1.0f)]
        [SerializeField] private float generatorAlarmLoopVolume = 0.14f;

        [Header("Creature Clips")]
        [SerializeField] private AudioClip creatureGrowlClip;
        [SerializeField] private AudioClip creatureNeutralizedClip;

        [Header("Feedback & Economy Clips")]
        [SerializeField] private AudioClip tokenEarnedClip;
        [SerializeField] private AudioClip errorBuzzerClip;
        [SerializeField] private AudioClip legitimateAllowChimeClip;

        /// <summary>
        /// Cached in Start so that UnbindEvents detaches from exactly these objects.
        /// </summary>
        private PlayerHealth playerHealth;
        private Door securityDoor;
        private DayManager boundDayManager;
        /// <summary>
        /// Health from the previous change event, used to detect damage; -1 means no baseline,
        /// which suppresses the hit sound until one is recorded.
        /// </summary>
        private float lastHeardHealth = -1f;

        /// <summary>
        /// Assigned in Awake; a second AudioManager destroys its own GameObject instead of
        /// replacing this one.
        /// </summary>
        public static AudioManager Instance { get; private set; }

        private void Awake()
        {
            // Destroy removes the whole GameObject, including any other components on it, and the
            // return keeps the duplicate from creating sources or clips.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            // Sources and clips are prepared in Awake so they exist before any Start in the scene
            // can call the public Play methods, while scene lookups and event binding wait for
            // Start.
            EnsureAudioSources();
            EnsureProceduralClips();
        }

        private void Start()
        {
            FindSceneReferences();
            BindEvents();
            SetupHeartbeat();
            StartAmbientDrone();
        }

        private void OnDestroy()
        {
            UnbindEvents();
        }

        private void EnsureAudioSources()
        {
            if (sfxSource == null)
            {
                // sfxSource is left non-looping because it is only used through PlayOneShot.
                sfxSource = gameObject.AddComponent<AudioSource>();
                sfxSource.playOnAwake = false;
            }

            if (loopSource == null)
            {
                loopSource = gameObject.AddComponent<AudioSource>();
                loopSource.playOnAwake = false;
                loopSource.loop = true;
            }

            if (heartbeatSource == null)
            {
                heartbeatSource = gameObject.AddComponent<AudioSource>();
                heartbeatSource.playOnAwake = false;
                heartbeatSource.loop = true;
            }

            if (ambientDroneSource == null)
            {
                ambientDroneSource = gameObject.AddComponent<AudioSource>();
                ambientDroneSource.playOnAwake = false;
                ambientDroneSource.loop = true;
                // Only an initial value; StartAmbientDrone sets 0.32 whenever a hum clip exists,
                // and EnsureProceduralClips always provides one.
                ambientDroneSource.volume = 0.35f;
            }
        }

        /// <summary>
        /// Each clip follows the same priority: Inspector value, then (for the two shotgun clips
        /// only) Resources, then synthesis. shotgunPumpClip has no synthesizer, so if Resources has
        /// no asset it stays null and PlayShotgunPump does nothing because of the null check in
        /// PlaySFX.
        /// </summary>
        private void EnsureProceduralClips()
        {
            if (shotgunFireClip == null)
            {
                // Resources.Load returns null when the asset is missing, which lets the
                // synthesized fallback below take over.
                shotgunFireClip = Resources.Load<AudioClip>("sesler/pompali/shotgun");
            }

            if (shotgunPumpClip == null)
            {
                shotgunPumpClip = Resources.Load<AudioClip>("sesler/pompali/shotgun_pump");
            }

            // The synthesizers run once per AudioManager; the generated clips live in memory and
            // are never written to disk.
            if (shotgunFireClip == null) shotgunFireClip = SynthesizeShotgunSound();
            if (playerHitClip == null) playerHitClip = SynthesizeHitSound();
            if (heartbeatLoopClip == null) heartbeatLoopClip = SynthesizeHeartbeatSound();
            if (playerDeathClip == null) playerDeathClip = SynthesizeDeathSound();
            if (doorMoveClip == null) doorMoveClip = SynthesizeDoorSound();
            if (generatorAlarmLoopClip == null) generatorAlarmLoopClip = SynthesizeAlarmSound();
            if (taskSuccessClip == null) taskSuccessClip = SynthesizeSuccessSound();
            if (taskFailClip == null) taskFailClip = SynthesizeFailSound();
            if (tokenEarnedClip == null) tokenEarnedClip = SynthesizeTokenSound();
            if (errorBuzzerClip == null) errorBuzzerClip = SynthesizeBuzzerSound();
            if (creatureGrowlClip == null) creatureGrowlClip = SynthesizeCreatureGrowl();
            if (creatureNeutralizedClip == null) creatureNeutralizedClip = SynthesizeCreatureDeath();
            if (ambientHumLoopClip == null) ambientHumLoopClip = SynthesizeAmbientHum();
        }

        private void StartAmbientDrone()
        {
            if (ambientDroneSource != null && ambientHumLoopClip != null)
            {
                ambientDroneSource.clip = ambientHumLoopClip;
                ambientDroneSource.volume = 0.32f;
                ambientDroneSource.Play();
            }
        }

        private void FindSceneReferences()
        {
            // Only the first object tagged Player is used; if it has no PlayerHealth, heartbeat,
            // hit and death sounds never play.
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerHealth = player.GetComponent<PlayerHealth>();
            }

            // Only the first Door found gets door sounds; any other door plays nothing from this
            // class.
            securityDoor = FindFirstObjectByType<Door>();
        }

        private void BindEvents()
        {
            if (playerHealth != null)
            {
                // Seeds the damage baseline so that the very first drop in health already plays
                // the hit sound.
                lastHeardHealth = playerHealth.CurrentHealth;
                playerHealth.OnHealthChanged += HandleHealthChanged;
                playerHealth.OnPlayerDied += HandlePlayerDied;
            }

            if (securityDoor != null)
            {
                securityDoor.OnDoorStateChanged += HandleDoorStateChanged;
            }

            // Handlers attach only to managers whose Instance is already set when Start runs; a
            // manager created later is never bound here.
            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskStarted += HandleTaskStarted;
                TaskManager.Instance.OnTaskResolved += HandleTaskResolved;
            }

            if (EconomyManager.Instance != null)
            {
                EconomyManager.Instance.OnTokensChanged += HandleTokensChanged;
            }

            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnErrorAdded += HandleErrorAdded;
            }

            // The event is static and outlives this component, which is why UnbindEvents must
            // remove the handler when the component is destroyed.
            CreatureController.OnAnyCreatureNeutralized += HandleCreatureNeutralized;

            // The DayManager is stored so that unbinding reaches this exact object even if
            // GameManager.Instance has changed or been cleared by destroy time.
            boundDayManager = GameManager.Instance != null ? GameManager.Instance.DayManager : null;
            if (boundDayManager != null)
            {
                boundDayManager.OnShiftStarted += HandleShiftBoundary;
                boundDayManager.OnShiftEnded += HandleShiftBoundary;
            }
        }

        /// <summary>
        /// Unlike the day manager, the task, economy and error managers are looked up again here,
        /// so removal targets whichever object is their Instance at destroy time.
        /// </summary>
        private void UnbindEvents()
        {
            if (boundDayManager != null)
            {
                boundDayManager.OnShiftStarted -= HandleShiftBoundary;
                boundDayManager.OnShiftEnded -= HandleShiftBoundary;
                boundDayManager = null;
            }

            if (playerHealth != null)
            {
                playerHealth.OnHealthChanged -= HandleHealthChanged;
                playerHealth.OnPlayerDied -= HandlePlayerDied;
            }

            if (securityDoor != null)
            {
                securityDoor.OnDoorStateChanged -= HandleDoorStateChanged;
            }

            if (TaskManager.Instance != null)
            {
                TaskManager.Instance.OnTaskStarted -= HandleTaskStarted;
                TaskManager.Instance.OnTaskResolved -= HandleTaskResolved;
            }

            if (EconomyManager.Instance != null)
            {
                EconomyManager.Instance.OnTokensChanged -= HandleTokensChanged;
            }

            if (ErrorManager.Instance != null)
            {
                ErrorManager.Instance.OnErrorAdded -= HandleErrorAdded;
            }

            CreatureController.OnAnyCreatureNeutralized -= HandleCreatureNeutralized;
        }

        /// <summary>
        /// The heartbeat plays from the start at volume zero, so HandleHealthChanged only has to
        /// adjust volume and pitch and never start or stop the loop.
        /// </summary>
        private void SetupHeartbeat()
        {
            if (heartbeatSource != null && heartbeatLoopClip != null)
            {
                heartbeatSource.clip = heartbeatLoopClip;
                heartbeatSource.volume = 0.0f;
                heartbeatSource.Play();
            }
        }

        /// <summary>
        /// PlayOneShot lets overlapping effects mix on the single sfxSource; volume is a scale on
        /// that source's own volume, and a null clip or source makes the call a no-op.
        /// </summary>
        public void PlaySFX(AudioClip clip, float volume = 1.0f)
        {
            if (clip == null || sfxSource == null)
            {
                return;
            }

            sfxSource.PlayOneShot(clip, volume);
        }

        public void PlayShotgunFire()
        {
            PlaySFX(shotgunFireClip, 1.0f);
        }

        public void PlayShotgunPump()
        {
            PlaySFX(shotgunPumpClip, 0.9f);
        }

        public void PlayCreatureGrowl()
        {
            PlaySFX(creatureGrowlClip, 0.9f);
        }

        public void PlayNeutralizedSound()
        {
            PlaySFX(creatureNeutralizedClip, 0.9f);
        }

        /// <summary>
        /// Heartbeat intensity grows as health falls below 35%. Example with MaxHealth 100: at
        /// health 20, normalized is 0.2, t = 1 − 0.2/0.35 ≈ 0.43, volume ≈ 0.36 and pitch ≈ 1.17.
        /// At 34, t ≈ 0.03, so the 0.25 floor applies and the heartbeat jumps in at that volume.
        /// Near zero, t approaches 1, giving volume 0.85 and pitch 1.4. At exactly 0 health, or at
        /// 35% and above, volume returns to 0.
        /// </summary>
        private void HandleHealthChanged(float currentHealth)
        {
            if (playerHealth == null)
            {
                return;
            }

            float normalizedHealth = currentHealth / playerHealth.MaxHealth;
            if (normalizedHealth < 0.35f && currentHealth > 0f)
            {
                if (heartbeatSource != null)
                {
                    float t = 1f - (normalizedHealth / 0.35f);
                    heartbeatSource.volume = Mathf.Clamp(t * 0.85f, 0.25f, 0.95f);
                    heartbeatSource.pitch = Mathf.Clamp(1.0f + (t * 0.4f), 1.0f, 1.4f);
                }
            }
            else if (heartbeatSource != null)
            {
                heartbeatSource.volume = 0f;
            }

            // Only a drop of more than 0.01 counts as a hit, so heals and tiny rounding changes
            // such as 50 to 49.995 stay silent.
            if (lastHeardHealth >= 0f && currentHealth < lastHeardHealth - 0.01f)
            {
                PlaySFX(playerHitClip, 0.70f);
            }

            lastHeardHealth = currentHealth;
        }

        /// <summary>
        /// Stop halts the heartbeat entirely. Later health changes only set its volume and nothing
        /// in this class plays it again, so it stays silent after death. The drone is lowered to
        /// 0.1 and is not restored here.
        /// </summary>
        private void HandlePlayerDied()
        {
            if (heartbeatSource != null)
            {
                heartbeatSource.Stop();
            }
            if (ambientDroneSource != null)
            {
                ambientDroneSource.volume = 0.1f;
            }
            PlaySFX(playerDeathClip, 1.0f);
        }

        /// <summary>
        /// The same clip plays for both opening and closing; isOpen is not used.
        /// </summary>
        private void HandleDoorStateChanged(bool isOpen)
        {
            PlaySFX(doorMoveClip, 0.75f);
        }

        /// <summary>
        /// Any shift start or end silences the alarm; the day number is ignored.
        /// </summary>
        private void HandleShiftBoundary(int day)
        {
            StopGeneratorAlarm();
        }

        /// <summary>
        /// The clip comparison keeps this from cutting off some other loop that happens to be on
        /// loopSource; it is public so other scripts can silence the alarm.
        /// </summary>
        public void StopGeneratorAlarm()
        {
            if (loopSource != null && loopSource.isPlaying && loopSource.clip == generatorAlarmLoopClip)
            {
                loopSource.Stop();
            }
        }

        /// <summary>
        /// Only a GeneratorTask starts the alarm. Play restarts the loop from its beginning and
        /// replaces whatever clip loopSource held.
        /// </summary>
        private void HandleTaskStarted(TaskBase task)
        {
            if (task is GeneratorTask && generatorAlarmLoopClip != null && loopSource != null)
            {
                loopSource.clip = generatorAlarmLoopClip;
                loopSource.volume = generatorAlarmLoopVolume;
                loopSource.Play();
            }
        }

        /// <summary>
        /// For a GeneratorTask, loopSource is stopped whatever clip it is playing, without the clip
        /// check used in StopGeneratorAlarm. Any state other than Completed or Failed plays no
        /// result sound.
        /// </summary>
        private void HandleTaskResolved(TaskBase task)
        {
            if (task is GeneratorTask && loopSource != null && loopSource.isPlaying)
            {
                loopSource.Stop();
            }

            if (task.CurrentState == TaskState.Completed)
            {
                PlaySFX(taskSuccessClip, 0.8f);
            }
            else if (task.CurrentState == TaskState.Failed)
            {
                PlaySFX(taskFailClip, 0.9f);
            }
        }

        /// <summary>
        /// Only gains play the chime; spending or a zero change is silent.
        /// </summary>
        private void HandleTokensChanged(int changedAmount, int currentTotal)
        {
            if (changedAmount > 0)
            {
                PlaySFX(tokenEarnedClip, 0.8f);
            }
        }

        /// <summary>
        /// Every error event plays the buzzer once, whatever the amount added.
        /// </summary>
        private void HandleErrorAdded(int addedAmount, int totalErrors)
        {
            PlaySFX(errorBuzzerClip, 0.95f);
        }

        /// <summary>
        /// Plays the same clip and volume as PlayNeutralizedSound, once for each creature event.
        /// </summary>
        private void HandleCreatureNeutralized(CreatureController creature)
        {
            PlaySFX(creatureNeutralizedClip, 0.9f);
        }

        /// <summary>
        /// Builds a blast of about 0.55 s. The tone's frequency term slides from 85 Hz toward 28 Hz
        /// as t grows, reaching about 54 Hz at the end because t stops at 0.55. UnityEngine.Random
        /// noise makes each run's clip different, and the clamp keeps samples within ±1.
        /// </summary>
        private AudioClip SynthesizeShotgunSound()
        {
            int sampleRate = 44100;
            float duration = 0.55f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float envelope = Mathf.Exp(-t * 9.5f);
                float tonal = Mathf.Sin(2.0f * Mathf.PI * Mathf.Lerp(85f, 28f, t) * t);
                float noise = ((UnityEngine.Random.value * 2f) - 1f) * Mathf.Exp(-t * 13f);
                samples[i] = Mathf.Clamp((tonal * 0.75f + noise * 0.85f) * envelope, -1f, 1f);
            }

            // The arguments are length in samples, one channel, the sample rate and stream off, so
            // the whole buffer is supplied at once by SetData at offset 0.
            AudioClip clip = AudioClip.Create("Procedural_ShotgunFire", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A seeded System.Random makes this clip identical on every run. Two chained one-pole
        /// low-pass filters with coefficients 0.06 and 0.2 darken white noise. The phase is
        /// accumulated, so the pitch glide from 78 to 48 Hz over the first 80 ms stays continuous.
        /// Tanh soft-clips the mix, keeping output within ±0.85.
        /// </summary>
        private AudioClip SynthesizeHitSound()
        {
            int sampleRate = 44100;
            float duration = 0.45f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            var rng = new System.Random(311);
            float noiseLp = 0f, bodyLp = 0f, phase = 0f;
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float n = (float)rng.NextDouble() * 2f - 1f;
                noiseLp += (n - noiseLp) * 0.06f;
                bodyLp += (noiseLp - bodyLp) * 0.2f;
                phase += 2f * Mathf.PI * Mathf.Lerp(78f, 48f, Mathf.Clamp01(t / 0.08f)) / sampleRate;
                float boom = Mathf.Sin(phase) * Mathf.Exp(-t * 16f);
                float punch = bodyLp * 3.2f * Mathf.Exp(-t * 30f);
                float crunch = (t < 0.08f && rng.NextDouble() < 0.035) ? n * 1.6f : 0f;
                float tail = bodyLp * 1.2f * Mathf.Exp(-t * 5f);
                samples[i] = (float)System.Math.Tanh((boom * 0.9f + punch + crunch + tail) * 1.4f) * 0.85f;
            }
            AudioClip clip = AudioClip.Create("Procedural_PlayerHit", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A one-second loop with two beats: 55 Hz from 0 to 0.12 s and 65 Hz from 0.20 to 0.32 s.
        /// Each beat is shaped by a half-sine window, so it starts and ends at zero and the silent
        /// remainder loops without clicks. At the 1.4 pitch set by HandleHealthChanged, the period
        /// shortens to about 0.71 s.
        /// </summary>
        private AudioClip SynthesizeHeartbeatSound()
        {
            int sampleRate = 44100;
            float duration = 1.0f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float val = 0f;
                if (t >= 0f && t < 0.12f)
                {
                    float norm = t / 0.12f;
                    val += Mathf.Sin(2.0f * Mathf.PI * 55.0f * t) * Mathf.Sin(norm * Mathf.PI) * 0.9f;
                }
                else if (t >= 0.20f && t < 0.32f)
                {
                    float norm = (t - 0.20f) / 0.12f;
                    val += Mathf.Sin(2.0f * Mathf.PI * 65.0f * t) * Mathf.Sin(norm * Mathf.PI) * 0.75f;
                }
                samples[i] = val;
            }

            AudioClip clip = AudioClip.Create("Procedural_Heartbeat", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A seeded 2.6-second clip layered in time. The impact decays with exp(−9t). Crackle pops
        /// occur only in the first 0.25 s, with a chance that falls linearly to zero. A 52 Hz ghost
        /// tone starts at 0.55 s, its phase beginning from zero then. The drop layer swells over
        /// 0.4 s and decays slowly with exp(−1.1t), carrying the tail. Tanh bounds the sum to
        /// ±0.85.
        /// </summary>
        private AudioClip SynthesizeDeathSound()
        {
            int sampleRate = 44100;
            float duration = 2.6f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            var rng = new System.Random(6061);
            float noiseLp = 0f, bodyLp = 0f, drop = 0f, phase = 0f, bassPhase = 0f;
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                // smothered noise impact that decays fast
                float n = (float)rng.NextDouble() * 2f - 1f;
                noiseLp += (n - noiseLp) * 0.05f;
                bodyLp += (noiseLp - bodyLp) * 0.15f;
                phase += 2f * Mathf.PI * Mathf.Lerp(70f, 38f, Mathf.Clamp01(t / 0.15f)) / sampleRate;
                float impact = (Mathf.Sin(phase) + bodyLp * 2.5f) * Mathf.Exp(-t * 9f);
                float crack = (t < 0.25f && rng.NextDouble() < 0.03 * (1f - t / 0.25f)) ? n * 1.8f : 0f;
                float ghost = 0f;
                if (t > 0.55f)
                {
                    float tg = t - 0.55f;
                    bassPhase += 2f * Mathf.PI * 52f / sampleRate;
                    ghost = (Mathf.Sin(bassPhase) * 0.8f + bodyLp * 2f) * Mathf.Exp(-tg * 12f);
                }
                drop = bodyLp * 1.5f * Mathf.Clamp01(t / 0.4f) * Mathf.Exp(-t * 1.1f);
                samples[i] = (float)System.Math.Tanh((impact + crack + ghost + drop) * 1.3f) * 0.85f;
            }
            AudioClip clip = AudioClip.Create("Procedural_PlayerDeath", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// Noise fades linearly to zero by 0.8 s over a constant 90 Hz tone, and a 40 ms noise
        /// burst between 0.72 and 0.76 s ends the movement. The noise is unseeded, so each run
        /// differs.
        /// </summary>
        private AudioClip SynthesizeDoorSound()
        {
            int sampleRate = 44100;
            float duration = 0.85f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float noise = (UnityEngine.Random.value * 2f - 1f) * 0.25f * Mathf.Clamp01(1f - t / 0.8f);
                float pitched = Mathf.Sin(2.0f * Mathf.PI * 90.0f * t) * 0.3f;
                float clap = (t > 0.72f && t < 0.76f) ? (UnityEngine.Random.value * 2f - 1f) * 0.8f : 0f;
                samples[i] = (noise + pitched) * 0.7f + clap;
            }

            AudioClip clip = AudioClip.Create("Procedural_DoorMove", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A one-second two-tone square-wave loop, built from the sign of a sine: 720 Hz for the
        /// first half and 540 Hz for the second, at a fixed ±0.45.
        /// </summary>
        private AudioClip SynthesizeAlarmSound()
        {
            int sampleRate = 44100;
            float duration = 1.0f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float freq = t < 0.5f ? 720.0f : 540.0f;
                float val = Mathf.Sin(2.0f * Mathf.PI * freq * t) >= 0f ? 0.45f : -0.45f;
                samples[i] = val;
            }

            AudioClip clip = AudioClip.Create("Procedural_GeneratorAlarm", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// Two notes, 587.33 Hz until 0.16 s and then 880 Hz. Because t % 0.16 restarts the decay,
        /// the envelope resets at 0.16 s and again at 0.32 s. For example, at t = 0.33 the envelope
        /// is exp(−0.08) ≈ 0.92, giving a short third attack in the last 30 ms.
        /// </summary>
        private AudioClip SynthesizeSuccessSound()
        {
            int sampleRate = 44100;
            float duration = 0.35f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float freq = t < 0.16f ? 587.33f : 880.0f;
                float envelope = Mathf.Exp(-(t % 0.16f) * 8f);
                samples[i] = Mathf.Sin(2.0f * Mathf.PI * freq * t) * envelope * 0.4f;
            }

            AudioClip clip = AudioClip.Create("Procedural_TaskSuccess", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A 130 Hz sawtooth: (t·130) % 1 ramps from 0 to 1 each period and is mapped to −1..1. It
        /// decays with exp(−4.5t) to about 0.17 by the 0.4 s end, with a peak of 0.45.
        /// </summary>
        private AudioClip SynthesizeFailSound()
        {
            int sampleRate = 44100;
            float duration = 0.4f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float envelope = Mathf.Exp(-t * 4.5f);
                float buzz = ((t * 130f) % 1f) * 2f - 1f;
                samples[i] = buzz * envelope * 0.45f;
            }

            AudioClip clip = AudioClip.Create("Procedural_TaskFail", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A 0.22-second rising chirp whose frequency term moves from 987 to 1318 Hz. It decays
        /// with exp(−9t) to about 0.14 at the end, with a peak of 0.4.
        /// </summary>
        private AudioClip SynthesizeTokenSound()
        {
            int sampleRate = 44100;
            float duration = 0.22f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float freq = Mathf.Lerp(987f, 1318f, t / duration);
                float envelope = Mathf.Exp(-t * 9f);
                samples[i] = Mathf.Sin(2.0f * Mathf.PI * freq * t) * envelope * 0.4f;
            }

            AudioClip clip = AudioClip.Create("Procedural_TokenEarned", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// Two ±0.3 square waves at 185 and 215 Hz sum to −0.6, 0 or 0.6, producing a 30 Hz
        /// beating. A linear fade brings the sound to zero at 0.38 s, and the final 0.7 scale gives
        /// a peak of 0.42.
        /// </summary>
        private AudioClip SynthesizeBuzzerSound()
        {
            int sampleRate = 44100;
            float duration = 0.38f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float tone1 = Mathf.Sin(2.0f * Mathf.PI * 185f * t) >= 0f ? 0.3f : -0.3f;
                float tone2 = Mathf.Sin(2.0f * Mathf.PI * 215f * t) >= 0f ? 0.3f : -0.3f;
                float envelope = Mathf.Clamp01(1f - t / duration);
                samples[i] = (tone1 + tone2) * envelope * 0.7f;
            }

            AudioClip clip = AudioClip.Create("Procedural_ErrorBuzzer", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A half-sine envelope over 1.1 s makes the growl start and end at zero. The 60 Hz
        /// frequency term is swung by ±35 at 8.5 Hz and multiplied by t, with unseeded noise added.
        /// </summary>
        private AudioClip SynthesizeCreatureGrowl()
        {
            int sampleRate = 44100;
            float duration = 1.1f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float envelope = Mathf.Sin((t / duration) * Mathf.PI);
                float vibrato = Mathf.Sin(2.0f * Mathf.PI * 8.5f * t) * 35f;
                float toneFm = Mathf.Sin(2.0f * Mathf.PI * (60f + vibrato) * t);
                float noise = ((UnityEngine.Random.value * 2f) - 1f) * 0.25f;
                samples[i] = (toneFm * 0.6f + noise) * envelope * 0.65f;
            }

            AudioClip clip = AudioClip.Create("Procedural_CreatureGrowl", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// Seeded with 8081 so the clip is repeatable. Crackle is the difference between a faster
        /// and a slower low-pass of the same noise, decaying with exp(−11t). Pops are limited to
        /// the first 0.35 s and shrink over that span. Sizzle holds until 0.45 s and then falls
        /// with exp(−25·(t−0.45)). A 46 Hz ghost tone begins after 0.5 s. Tanh bounds the output to
        /// ±0.8.
        /// </summary>
        private AudioClip SynthesizeCreatureDeath()
        {
            int sampleRate = 44100;
            float duration = 1.1f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            var rng = new System.Random(8081);
            float noiseLp = 0f, bodyLp = 0f, sizzleLp = 0f, ghostPhase = 0f;
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float n = (float)rng.NextDouble() * 2f - 1f;
                noiseLp += (n - noiseLp) * 0.12f;
                bodyLp += (noiseLp - bodyLp) * 0.03f;
                float crackle = (noiseLp - bodyLp) * 2.2f * Mathf.Exp(-t * 11f);
                float pop = (t < 0.35f && rng.NextDouble() < 0.012) ? n * 1.2f * (1f - t / 0.35f) : 0f;
                sizzleLp = Mathf.Lerp(sizzleLp, n, 0.02f);
                float sizzle = noiseLp * Mathf.Abs(sizzleLp) * 3f * (t < 0.45f ? 1f : Mathf.Exp(-(t - 0.45f) * 25f));
                float ghost = 0f;
                if (t > 0.5f)
                {
                    ghostPhase += 2f * Mathf.PI * 46f / sampleRate;
                    ghost = (Mathf.Sin(ghostPhase) + bodyLp * 3f) * Mathf.Exp(-(t - 0.5f) * 10f);
                }
                samples[i] = (float)System.Math.Tanh((crackle + pop + sizzle + ghost) * 1.5f) * 0.8f;
            }
            AudioClip clip = AudioClip.Create("Procedural_CreatureDeath", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        /// <summary>
        /// A three-second loop for the drone source. The 60 Hz and 120 Hz sines complete 180 and
        /// 360 whole cycles, so the loop point joins smoothly. Light unseeded noise is added, and
        /// the peak stays below 0.38.
        /// </summary>
        private AudioClip SynthesizeAmbientHum()
        {
            int sampleRate = 44100;
            float duration = 3.0f;
            int sampleCount = (int)(sampleRate * duration);
            float[] samples = new float[sampleCount];
            for (int i = 0; i < sampleCount; ++i)
            {
                float t = (float)i / sampleRate;
                float drone = Mathf.Sin(2.0f * Mathf.PI * 60.0f * t) * 0.22f;
                float harm = Mathf.Sin(2.0f * Mathf.PI * 120.0f * t) * 0.12f;
                float noise = ((UnityEngine.Random.value * 2f) - 1f) * 0.04f;
                samples[i] = drone + harm + noise;
            }

            AudioClip clip = AudioClip.Create("Procedural_AmbientHum", sampleCount, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
