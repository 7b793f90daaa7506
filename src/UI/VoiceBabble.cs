/*
 * Synthesizes short vowel-like syllable clips per speaker and plays them as text is revealed. The
 * constructor uses a seeded generator to render nine clips, each of summed harmonics shaped by two
 * formant peaks, a pitch glide, amplitude noise and an envelope. PitchFor gives a repeatable
 * fundamental from a gender string and a name. The caller feeds each revealed character to
 * OnCharacter, which counts letters and plays a random syllable every few of them, with
 * punctuation lengthening the gap.
 */
using UnityEngine;

namespace Project.UI
{
    /// <summary>
    /// Stand-in speech for NPC encounters. Each staff member voices readable text through a
    /// distinct pitched "voice" - a small inventory of short vowel-bearing syllable tones,
    /// rendered once as mono clips around a fundamental that has a stable per-character
    /// offset - so encounters have character and cadence, like the voices in an old
    /// adventure game. Pure presentation: nothing here touches game state.
    /// </summary>
    public class VoiceBabble
    {
        private const int SampleRate = 22050;
        private const int SyllableCount = 9;

        /// <summary>
        /// Each entry is a formant pair in Hz. x is the lower resonance and y the upper, as read by
        /// CreateSyllable.
        /// </summary>
        private static readonly Vector2[] Vowels =
        {
            new Vector2(700f, 1150f),
            new Vector2(460f, 820f),
            new Vector2(330f, 720f),
            new Vector2(520f, 1750f),
            new Vector2(310f, 2150f),
            new Vector2(560f, 1250f)
        };

        private readonly AudioSource source;
        private readonly AudioClip[] syllables;
        /// <summary>
        /// A countdown of letters left before the next syllable sounds.
        /// </summary>
        private int lettersUntilNext;
        /// <summary>
        /// The index of the last syllable played, used to avoid an immediate repeat. -1 means
        /// nothing has played yet.
        /// </summary>
        private int lastIndex = -1;
        public float Volume = 0.3f;

        public VoiceBabble(GameObject host, float fundamentalHz, float roughness, int seed)
        {
            source = host.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.spatialBlend = 0f;

            // A fixed seed gives the same nine clips every time, so a speaker's voice is
            // repeatable.
            System.Random random = new System.Random(seed);
            syllables = new AudioClip[SyllableCount];
            for (int i = 0; i < SyllableCount; i++)
            {
                // 55% of syllables use vowel 1, 2 or 5. The rest draw from all six.
                int vowel = random.NextDouble() < 0.55
                    ? new[] { 1, 2, 5 }[random.Next(3)]
                    : random.Next(Vowels.Length);
                // Each syllable's pitch is 0.9 to 1.1 times the fundamental, and its length is 80
                // to 150 ms.
                float pitch = fundamentalHz * (0.9f + (float)random.NextDouble() * 0.2f);
                float duration = 0.08f + (float)random.NextDouble() * 0.07f;
                syllables[i] = CreateSyllable("Babble_" + i, pitch, Vowels[vowel], duration,
                    roughness, random);
            }
            // This uses Unity's shared Random, not the seeded one, so only the clips are
            // repeatable. The first syllable comes after 1 or 2 letters, since the integer maximum
            // is exclusive.
            lettersUntilNext = Random.Range(1, 3);
        }

        /// <summary>A stable pitch for a persona: gender baseline with a per-name offset.</summary>
        public static float PitchFor(string gender, string name)
        {
            // Any gender string starting with F, ignoring case and surrounding spaces, uses the
            // higher baseline.
            bool feminine = !string.IsNullOrEmpty(gender) && gender.Trim().StartsWith("F", System.StringComparison.OrdinalIgnoreCase);
            uint hash = 2166136261;
            string safe = name ?? string.Empty;
            // This is 32-bit FNV-1a over the name's UTF-16 chars, and it relies on uint
            // multiplication wrapping. A null name hashes the same as an empty one.
            for (int i = 0; i < safe.Length; i++) hash = (hash ^ safe[i]) * 16777619;
            // hash % 1000 maps to a detune from 0.93 to about 1.07. A remainder of 500 gives
            // exactly 1.0, so the voice sits at 205 or 112 Hz.
            float detune = 0.93f + ((hash % 1000) / 1000f) * 0.14f;
            return (feminine ? 205f : 112f) * detune;
        }

        /// <summary>Feed one revealed character; voiced characters occasionally sound.</summary>
        public void OnCharacter(char c)
        {
            // Spaces and symbols never count toward the letter countdown.
            if (!char.IsLetterOrDigit(c))
            {
                if (c == '.' || c == '!' || c == '?' || c == ',' || c == ';')
                {
                    // Sentence and clause punctuation resets the countdown to 2 or 3 letters,
                    // which makes a short pause after it.
                    lettersUntilNext = Random.Range(2, 4);
                }
                return;
            }
            if (--lettersUntilNext > 0)
            {
                return;
            }
            // After a syllable plays, the next one needs 2 to 4 more letters.
            lettersUntilNext = Random.Range(2, 5);

            int pick;
            do
            {
                pick = Random.Range(0, syllables.Length);
            }
            while (pick == lastIndex && syllables.Length > 1);
            lastIndex = pick;
            // The playback pitch and volume are randomized on each play, so repeated clips vary.
            source.pitch = Random.Range(0.92f, 1.1f);
            source.PlayOneShot(syllables[pick], Volume * Random.Range(0.75f, 1f));
        }

        private static AudioClip CreateSyllable(
            string name, float f0, Vector2 formants, float duration, float roughness, System.Random random)
        {
            // For example, a 0.1 s syllable gives 2205 samples. The minimum of one sample keeps
            // the clip valid.
            int samples = Mathf.Max(1, Mathf.FloorToInt(SampleRate * duration));
            float[] data = new float[samples];

            // Index 0 is unused, so harmonics 1 to 16 can be indexed directly.
            float[] harmonicAmplitude = new float[17];
            for (int harmonic = 1; harmonic <= 16; harmonic++)
            {
                float frequency = harmonic * f0;
                // Each harmonic's weight comes from two resonance bumps centred on the formants,
                // 110 Hz and 160 Hz wide. The upper bump is weighted 0.55, and a 0.04 floor is
                // added before a 1/sqrt(harmonic) rolloff. With f0 of 120 Hz and a formant at 700
                // Hz, harmonic 6 at 720 Hz gets a low weight of about 0.97.
                float low = 1f / (1f + Mathf.Pow((frequency - formants.x) / 110f, 2f));
                float high = 1f / (1f + Mathf.Pow((frequency - formants.y) / 160f, 2f));
                harmonicAmplitude[harmonic] =
                    (low + high * 0.55f + 0.04f) / Mathf.Sqrt(harmonic);
            }

            // The pitch glides down by 4 to 12% across the clip, from f0·(1+slide/2) to
            // f0·(1−slide/2).
            float slide = 0.04f + (float)random.NextDouble() * 0.08f;
            float phase = 0f;
            float noise = 0f;
            float peak = 0.0001f;
            for (int i = 0; i < samples; i++)
            {
                float p = i / (float)samples;
                float pitch = f0 * (1f + slide * (0.5f - p));
                // Phase is accumulated per sample rather than computed from time, so the changing
                // pitch has no jumps.
                phase += Mathf.PI * 2f * pitch / SampleRate;

                float voiced = 0f;
                for (int harmonic = 1; harmonic <= 16; harmonic++)
                {
                    voiced += harmonicAmplitude[harmonic] * Mathf.Sin(harmonic * phase);
                }

                // Smoothed random noise wobbles the amplitude. Higher roughness gives a rougher
                // voice.
                noise = Mathf.Lerp(noise, (float)random.NextDouble() * 2f - 1f, 0.08f);
                voiced *= 1f + roughness * noise * 1.6f;

                // A raised sine that is zero at both ends, times a 12 ms linear attack of about
                // 265 samples, avoids clicks.
                float envelope = Mathf.Pow(Mathf.Sin(Mathf.PI * p), 0.6f)
                    * Mathf.Min(1f, i / (SampleRate * 0.012f));
                data[i] = voiced * envelope;
                // The peak starts just above zero, so the normalisation below never divides by
                // zero on a silent clip.
                peak = Mathf.Max(peak, Mathf.Abs(data[i]));
            }

            for (int i = 0; i < samples; i++)
            {
                // The clip is scaled so its loudest sample is at 0.8, giving every syllable the
                // same peak level whatever its formant weights.
                data[i] = data[i] / peak * 0.8f;
            }

            AudioClip clip = AudioClip.Create(name, samples, 1, SampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
