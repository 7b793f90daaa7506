/*
 * Handles firing and reloading of the shotgun when it is the selected inventory item. Update
 * checks for open dialogs, terminals, inspections, reports, the dart game and UI under a free
 * cursor, then reads fire input before reload input each frame. A shot uses ammo and wear from
 * ItemUsageManager, then starts sound, a delayed pump, a creature noise report, rumble, shake and
 * a muzzle flash. It then merges a thin raycast with a 0.45 m sphere cast, sorts the hits by
 * distance and affects at most one NPC or creature. Awake creates the shared AudioSource, flash
 * light and ShotgunEffects that these steps use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Project.Inventory;
using Project.Creature;
using Project.NPC;
using Project.Data;
using Project.Checkpoint;
using Project.Core;
using Project.Level;
using Project.UI;

namespace Project.Player
{
    [DisallowMultipleComponent]
    public class PlayerWeaponHandler : MonoBehaviour
    {
        [Header("Shot Feel")]
        [Tooltip("Ateşte ekran sarsıntısı (0-1).")]
        [SerializeField] private float fireShakeTrauma = 0.62f;

        [Header("References")]
        [SerializeField] private Camera playerCamera;

        [Header("Weapon Settings")]
        [SerializeField] private float weaponRange = 60f; 
        /// <summary>
        /// ~0 sets every bit, so both casts test all layers unless narrowed in the inspector.
        /// </summary>
        [SerializeField] private LayerMask shootableLayer = ~0; // All layers

        [Header("Retro Muzzle Flash")]
        [SerializeField] private Color muzzleFlashColor = new Color(1.0f, 0.65f, 0.2f); // Orange/Warm
        /// <summary>
        /// The flash is set to this intensity for 0.05 s per shot; between shots the light sits at
        /// 0 and is disabled.
        /// </summary>
        [SerializeField] private float muzzleFlashIntensity = 3.2f;
        [SerializeField] private float muzzleFlashRange = 6.5f;

        private Light muzzleFlashLight;
        private ShotgunEffects effects;
        private AudioSource weaponAudioSource;
        private AudioClip shotgunFireClip;
        private AudioClip shotgunPumpClip;
        private AudioClip emptyClickClip;
        private AudioClip reloadClip;

        /// <summary>
        /// Order matters: the camera is found first because both the flash light and
        /// ShotgunEffects.Initialize need it.
        /// </summary>
        private void Awake()
        {
            if (playerCamera == null)
            {
                playerCamera = GetComponentInChildren<Camera>();
            }
            // Menzil en az 150 olur; prefab'daki daha büyük değer korunur.
            weaponRange = Mathf.Max(weaponRange, 150f);

            SetupMuzzleFlashLight();
            SetupWeaponAudio();
            effects = GetComponent<ShotgunEffects>();
            // ShotgunEffects is reused if already on the object, else added, so there is always an
            // effects component after Awake.
            if (effects == null) effects = gameObject.AddComponent<ShotgunEffects>();
            effects.Initialize(playerCamera, GetComponent<PlayerItemHolder>());
        }

        private void SetupMuzzleFlashLight()
        {
            // Without a camera no flash light is made, and FireShotgun skips the flash.
            if (playerCamera != null)
            {
                GameObject lightObj = new GameObject("Shotgun_MuzzleFlashLight");
                // Passing false keeps local coordinates, so the offset below is measured from the
                // camera.
                lightObj.transform.SetParent(playerCamera.transform, false);
                lightObj.transform.localPosition = new Vector3(0.2f, -0.15f, 0.4f);

                muzzleFlashLight = lightObj.AddComponent<Light>();
                muzzleFlashLight.type = LightType.Point;
                muzzleFlashLight.color = muzzleFlashColor;
                muzzleFlashLight.intensity = 0f;
                muzzleFlashLight.range = muzzleFlashRange;
                muzzleFlashLight.enabled = false;
            }
        }

        private void SetupWeaponAudio()
        {
            weaponAudioSource = gameObject.AddComponent<AudioSource>();
            weaponAudioSource.playOnAwake = false;
            // Fire and pump sounds are loaded from Resources; the others are procedurally synthesized
            shotgunFireClip = Resources.Load<AudioClip>("sesler/pompali/shotgun");
            shotgunPumpClip = Resources.Load<AudioClip>("sesler/pompali/shotgun_pump");
            emptyClickClip = GenerateEmptyClickClip();
            // Reload uses the loaded pump sound when present and a synthesized one otherwise; the
            // pump after a shot has no such fallback and stays silent if that asset is missing.
            reloadClip = shotgunPumpClip != null ? shotgunPumpClip : GenerateReloadClip();
        }

        private void Update()
        {
            // These checks also return on the frame their JustClosedThisFrame flag is set, so the
            // input that closes a panel does not also fire or reload.
            if (Project.Scientist.ScientistDialogueUI.IsOpen || Project.Scientist.ScientistDialogueUI.JustClosedThisFrame) return;
            if (Project.Interaction.SecurityTerminal.IsAnyAccessing || Project.Interaction.SecurityTerminal.JustClosedThisFrame) return;
            if (Project.Interaction.IDCardPhysical.IsAnyInspecting || Project.Interaction.IDCardPhysical.JustClosedThisFrame) return;
            if (!GameManager.IsGameplayInputAllowed) return;
            if (ShiftReportUI.Instance != null && ShiftReportUI.Instance.IsReportVisible) return;
            if (Project.Interaction.DartBoard.IsPlaying) return;

            // UI Etkileşimi: fare kilitli değilse ve imleç UI üzerindeyse ateşleme
            if (Cursor.lockState != CursorLockMode.Locked && EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }

            // Firing is handled before reloading, so both can happen in the same frame if both
            // inputs arrive.
            HandleShooting();
            HandleReloading();
        }

        private void HandleShooting()
        {
            if (!GameInput.FirePressed) return;

            if (InventoryManager.Instance == null) return;

            ItemDataSO selectedItem = InventoryManager.Instance.SelectedItem;
            if (selectedItem == null || selectedItem.ItemType != ItemType.Shotgun) return;

            // Check reserve stock availability
            if (ItemUsageManager.Instance != null && !ItemUsageManager.Instance.CanFireShotgun)
            {
                if (weaponAudioSource != null && emptyClickClip != null)
                {
                    weaponAudioSource.PlayOneShot(emptyClickClip, 0.75f);
                }
                Debug.LogWarning("<color=#ff4444>[SHOTGUN EMPTY]</color> Şarjör boş! Doldurmak için [R] tuşuna bas (Envanterde Ammo gereklidir).");
                return;
            }

            FireShotgun();
        }

        private void HandleReloading()
        {
            if (!GameInput.ReloadPressed) return;
            if (InventoryManager.Instance == null) return;

            ItemDataSO selectedItem = InventoryManager.Instance.SelectedItem;
            if (selectedItem == null || selectedItem.ItemType != ItemType.Shotgun) return;

            if (ItemUsageManager.Instance == null) return;

            // A full magazine ends the reload before TryReloadShotgun, so no ammo is taken and no
            // sound plays.
            if (ItemUsageManager.Instance.CurrentShotgunAmmo >= ItemUsageManager.Instance.MaxShotgunAmmo)
            {
                Debug.Log("[SHOTGUN] Şarjör zaten dolu!");
                return;
            }

            if (ItemUsageManager.Instance.TryReloadShotgun())
            {
                if (weaponAudioSource != null && reloadClip != null)
                {
                    weaponAudioSource.PlayOneShot(reloadClip, 0.85f);
                }
                // PlayPump gets false here and true after a shot, so the effects can tell a reload
                // apart from the post-shot pump.
                if (effects != null) effects.PlayPump(false);
                Debug.Log($"<color=#55ff55>[SHOTGUN RELOADED]</color> Fişekler dolduruldu: {ItemUsageManager.Instance.CurrentShotgunAmmo}/{ItemUsageManager.Instance.MaxShotgunAmmo}");
            }
            else
            {
                if (weaponAudioSource != null && emptyClickClip != null)
                {
                    weaponAudioSource.PlayOneShot(emptyClickClip, 0.8f);
                }
                Debug.LogWarning("<color=#ff4444>[RELOAD FAILED]</color> Envanterde mermi (ItemType.Ammo) bulunmuyor! Doldurulamadı.");
            }
        }

        private void FireShotgun()
        {
            if (playerCamera == null) return;

            // Ammo and wear are counted before the camera-free checks below, so every shot that
            // passes the camera check uses ammo, hit or miss.
            ItemUsageManager.Instance?.ConsumeShotgunAmmo();

            // Silahın kullanım aşınması kaydedilir
            ItemUsageManager.Instance?.RegisterShotgunWear();

            // Ateş sesi; yüklenemediyse AudioManager'ın sesi çalınır
            if (shotgunFireClip != null && weaponAudioSource != null)
            {
                weaponAudioSource.PlayOneShot(shotgunFireClip, 1.0f);
            }
            else if (AudioManager.Instance != null)
            {
                // Falls back to AudioManager only when the loaded fire clip or the AudioSource is
                // missing.
                AudioManager.Instance.PlayShotgunFire();
            }

            // Delayed pump reload sound
            StartCoroutine(PlayPumpDelayedRoutine(0.42f));

            // Emit alert noise to Creature (Skinwalker)
            CreatureController.ReportNoise(transform.position, 35f);

            // Oyuncunun "vurdum" hissi: pad titreşimi + ekran sarsıntısı
            GameInput.Rumble(0.9f, 0.65f, 0.22f);
            CameraShake.Instance?.AddTrauma(fireShakeTrauma);

            // Ateş efektleri; dönen nokta namlu ışığının konumu olur
            Vector3? muzzlePoint = effects != null ? effects.PlayFire() : (Vector3?)null;

            // Retro Flash lighting trigger
            if (muzzleFlashLight != null)
            {
                // Lambayı efekt noktasına taşı
                if (muzzlePoint.HasValue) muzzleFlashLight.transform.position = muzzlePoint.Value;
                // Each shot starts its own flash coroutine, which lights the lamp and switches it
                // off 0.05 s later.
                StartCoroutine(MuzzleFlashRoutine());
            }

            Debug.Log($"<color=#ffaa44>[SHOTGUN]</color> Ateşlendi! Kalan Mermi: {ItemUsageManager.Instance?.CurrentShotgunAmmo ?? 0}");

            // Both casts use the ray through the viewport centre, so hits follow the crosshair.
            Ray shootRay = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));

            List<RaycastHit> allHits = new List<RaycastHit>();
            RaycastHit[] rayHits = Physics.RaycastAll(shootRay, weaponRange, shootableLayer);
            if (rayHits != null && rayHits.Length > 0) allHits.AddRange(rayHits);

            // The 0.45 m sphere cast adds near misses that the thin ray would skip.
            RaycastHit[] sphereHits = Physics.SphereCastAll(shootRay.origin, 0.45f, shootRay.direction, weaponRange, shootableLayer);
            if (sphereHits != null && sphereHits.Length > 0)
            {
                foreach (RaycastHit sh in sphereHits)
                {
                    // A collider already hit by the ray keeps its ray hit, so its distance and
                    // point come from the centre line.
                    if (!allHits.Exists(h => h.collider == sh.collider)) allHits.Add(sh);
                }
            }

            // Hits are sorted nearest first, so the loop below acts on the closest valid target.
            // Sphere hits that overlap at the start report distance 0 and come first.
            allHits.Sort((a, b) => a.distance.CompareTo(b.distance));

            // NPC/Skinwalker vuruşu fiziksel duvarla engellenirse kurşun duvarda durur
            HashSet<Collider> rayColliders = new HashSet<Collider>();
            // Only colliders on the thin ray can block the shot; a wall grazed only by the sphere
            // does not.
            if (rayHits != null)
                foreach (RaycastHit rh in rayHits) rayColliders.Add(rh.collider);

            foreach (RaycastHit hit in allHits)
            {
                // Example: a blocking wall on the ray at 5 m ends the shot before an NPC at 8 m.
                // An NPC reached only by the sphere at 3 m is hit before a wall at 5 m.
                if (rayColliders.Contains(hit.collider) && OcclusionWall.Blocks(hit.collider)) return;
                NPCController npc = hit.collider.GetComponentInParent<NPCController>();
                // Neutralized NPCs are passed over, so the shot can go on to a target behind them.
                if (npc != null && npc.CurrentState != NPCState.Neutralized)
                {
                    CameraShake.Instance?.DoHitStop(0.05f, 0.05f);
                    CameraShake.Instance?.AddTrauma(0.35f);
                    Debug.Log($"<color=#ff5555>[SHOTGUN HIT]</color> Sırada/kulübedeki NPC vuruldu: {npc.CardData?.EmployeeName}");

                    // Overlapping sphere hits report a zero point, so null is passed then instead
                    // of the world origin.
                    npc.SetHitDirection(shootRay.direction, hit.point != Vector3.zero ? (Vector3?)hit.point : null);

                    if (Project.Checkpoint.CheckpointManager.Instance != null)
                    {
                        // With a CheckpointManager the shot is passed to it; without one the NPC
                        // is neutralized directly.
                        Project.Checkpoint.CheckpointManager.Instance.HandleNPCShot(npc);
                    }
                    else
                    {
                        npc.Neutralize();
                    }
                    // Each shot affects at most one target; the loop stops after the first living
                    // NPC.
                    return;
                }

                CreatureController creature = hit.collider.GetComponentInParent<CreatureController>();
                if (creature != null && !creature.IsNeutralized)
                {
                    // A successful dodge uses up the shot: the loop ends without checking hits
                    // farther along.
                    if (creature.TryDodge(shootRay.direction))
                    {
                        Debug.Log("<color=#ffaa44>[SHOTGUN]</color> Skinwalker mermiyi yana sıyrılarak atlattı!");
                        return;
                    }
                    CameraShake.Instance?.DoHitStop(0.06f, 0.05f);
                    CameraShake.Instance?.AddTrauma(0.25f);
                    // As for NPCs, a zero hit point is passed as null.
                    creature.SetHitInfo(shootRay.direction, hit.point != Vector3.zero ? (Vector3?)hit.point : null);
                    creature.Neutralize();
                    return;
                }
            }
        }

        /// <summary>
        /// Each call lights the lamp at full intensity, then switches it off after 0.05 s.
        /// </summary>
        private IEnumerator MuzzleFlashRoutine()
        {
            muzzleFlashLight.enabled = true;
            muzzleFlashLight.intensity = muzzleFlashIntensity;

            yield return new WaitForSeconds(0.05f); // Very retro short flash

            muzzleFlashLight.intensity = 0f;
            muzzleFlashLight.enabled = false;
        }

        private IEnumerator PlayPumpDelayedRoutine(float delay)
        {
            yield return new WaitForSeconds(delay);

            if (weaponAudioSource != null && shotgunPumpClip != null)
            {
                weaponAudioSource.PlayOneShot(shotgunPumpClip, 0.95f);
            }
            // The pump effect runs even when the pump clip failed to load.
            if (effects != null) effects.PlayPump(true);
        }

        private AudioClip GenerateEmptyClickClip()
        {
            int sampleRate = 44100;
            float duration = 0.12f;
            // 44100 × 0.12 gives 5292 samples.
            int count = (int)(sampleRate * duration);
            float[] samples = new float[count];

            for (int i = 0; i < count; i++)
            {
                float t = (float)i / sampleRate;
                // Sharp metallic click (high frequency decay)
                float click = Mathf.Sin(2 * Mathf.PI * 1200f * t) * Mathf.Exp(-t * 60f);
                // Noise starts at 0.4 and falls faster than the tone, so the start of the click is
                // the noisiest part.
                float noise = (UnityEngine.Random.value * 2f - 1f) * Mathf.Exp(-t * 80f) * 0.4f;
                samples[i] = click + noise;
            }

            AudioClip clip = AudioClip.Create("Shotgun_EmptyClick", count, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        private AudioClip GenerateReloadClip()
        {
            int sampleRate = 44100;
            float duration = 0.45f;
            // 44100 × 0.45 gives 19845 samples.
            int count = (int)(sampleRate * duration);
            float[] samples = new float[count];

            for (int i = 0; i < count; i++)
            {
                float t = (float)i / sampleRate;

                // Shell loading click at 0.05 sec
                float click1 = (t >= 0.05f && t < 0.12f) ? Mathf.Sin(2 * Mathf.PI * 900f * (t - 0.05f)) * Mathf.Exp(-(t - 0.05f) * 45f) : 0f;
                
                // Pump movement decay wave at 0.22 sec
                float wave = (t >= 0.22f && t < 0.35f) ? Mathf.Sin(2 * Mathf.PI * 340f * (t - 0.22f)) * Mathf.Exp(-(t - 0.22f) * 25f) : 0f;
                
                // Pump chamber lock metallic snap at 0.35 sec
                float click2 = (t >= 0.35f) ? Mathf.Sin(2 * Mathf.PI * 1400f * (t - 0.35f)) * Mathf.Exp(-(t - 0.35f) * 55f) : 0f;

                // The three parts cover separate time windows (0.05–0.12, 0.22–0.35 and 0.35 s to
                // the end), so they never add together and the peak stays at most 0.7.
                samples[i] = click1 * 0.5f + wave * 0.7f + click2 * 0.6f;
            }

            AudioClip clip = AudioClip.Create("Shotgun_Reload", count, 1, sampleRate, false);
            clip.SetData(samples, 0);
            return clip;
        }
    }
}
