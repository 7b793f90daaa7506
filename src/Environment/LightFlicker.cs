/*
 * Makes its Light flicker in short random bursts. Awake stores the intensity and schedules a
 * burst, and Update toggles between full and dimmed intensity during a burst, then restores full.
 */
using UnityEngine;

namespace Project.Environment
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Light))]
    public class LightFlicker : MonoBehaviour
    {
        [Tooltip("İki titreme arasındaki ortalama süre (saniye).")]
        [SerializeField] private float averageInterval = 6.0f;
        [Tooltip("Bir titreme patlamasının süresi (saniye).")]
        [SerializeField] private float burstDuration = 0.35f;
        [Range(0f, 1f)]
        [SerializeField] private float minIntensityFactor = 0.05f;

        private Light targetLight;
        private float baseIntensity;
        private float nextBurstTime;
        private float burstEndTime;

        private void Awake()
        {
            targetLight = GetComponent<Light>();
            baseIntensity = targetLight.intensity;
            ScheduleNextBurst();
        }

        private void Update()
        {
            float now = Time.time;

            // A new burst starts only once the scheduled time has passed and the previous burst is
            // over.
            if (now >= nextBurstTime && now > burstEndTime)
            {
                burstEndTime = now + burstDuration;
                ScheduleNextBurst();
            }

            // During a burst each frame is a coin flip between dimmed and full, so the flicker
            // rate follows the frame rate; after a burst, full intensity is restored only within
            // 0.1 s of its end, and otherwise the intensity is left as is.
            if (now < burstEndTime)
            {
                // Patlama içinde yanıp sönme: kapalı/açık titreşim.
                targetLight.intensity = Random.value < 0.5f
                    ? baseIntensity * minIntensityFactor
                    : baseIntensity;
            }
            else if (!Mathf.Approximately(targetLight.intensity, baseIntensity) && now - burstEndTime < 0.1f)
            {
                // Patlama yeni bitti: normale dön.
                targetLight.intensity = baseIntensity;
            }
        }

        private void ScheduleNextBurst()
        {
            // Spreads intervals from 0.4 to 1.6 times the average, so 6 s gives 2.4 to 9.6 s.
            nextBurstTime = Time.time + averageInterval * Random.Range(0.4f, 1.6f);
        }
    }
}
