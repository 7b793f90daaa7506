/*
 * Hangs a playable dart board on the wall beside one named scene object and runs short scored
 * rounds on it. After each scene load that contains a first-person controller, a static hook finds
 * the object, raycasts for the nearest wall, and adds this component there; Awake then builds the
 * board's texture, materials, trigger collider and procedural sounds. Interact starts or stops a
 * round; Update checks distance and nearby threats, then fires on input through Throw, whose
 * FlyDart coroutine lands each dart and passes the result to PointsAt and Score. The static active
 * field lets only one board run a round at a time, and the best round is stored in PlayerPrefs.
 */
using Project.Core;
using Project.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Project.Interaction
{
    /// <summary>
    /// Basit mekanik: çekmecenin üstündeki duvara kurulan dart tahtası. E ile bir el başlar,
    /// sol tık ile oklar atılır; tahtaya saplananlar skor verir. El sonunda skor + en iyi skor
    /// gösterilir. Bir yaratık kovalamaya / saldırmaya geçince ya da uzaklaşınca el kendiliğinden biter.
    /// </summary>
    [DisallowMultipleComponent]
    public class DartBoard : MonoBehaviour, IInteractable
    {
        private const string DrawerName = "lowpolly drower2";
        private const string BestKey = "Darts.BestRound";
        /// <summary>
        /// Ring radii here are fractions of scoringRadius, where 1 is the outer edge of the double
        /// ring; the face texture and PointsAt both use these same fractions, so what is painted
        /// matches what scores.
        /// </summary>
        private const float BullRadius = 0.06f;
        private const float OuterBullRadius = 0.13f;
        private const float TrebleInner = 0.55f;
        private const float TrebleOuter = 0.65f;
        private const float DoubleInner = 0.9f;
        /// <summary>
        /// The face reaches 1.25 times scoringRadius, so with the default 0.2 m the painted face is
        /// 0.25 m in radius; the band between 1 and 1.25 holds the number markers and scores
        /// nothing.
        /// </summary>
        private const float FaceRadius = 1.25f;
        /// <summary>
        /// The board whose round is running, or null; read by IsPlaying, and used to end another
        /// board's round when a new one starts.
        /// </summary>
        private static DartBoard active;

        [Header("Board")]
        [Tooltip("Çift halkanın dış yarıçapı (m).")]
        [SerializeField] private float scoringRadius = 0.2f;

        [Header("Throwing")]
        [SerializeField] private int dartsPerRound = 3;
        [Tooltip("Bu mesafeden uzaklaşınca el biter (m).")]
        [SerializeField] private float maxPlayDistance = 6f;
        [Tooltip("Okun uçuş hızı (m/sn).")]
        [SerializeField] private float dartSpeed = 11f;
        [Tooltip("Sabit nişanda sapma (m) + mesafe başına sapma (m/m).")]
        [SerializeField] private float baseSpread = 0.012f;
        [SerializeField] private float spreadPerMeter = 0.009f;
        [Tooltip("Yürürken eklenen sapma (m).")]
        [SerializeField] private float movingSpread = 0.025f;

        private bool playing;
        private int dartsLeft;
        /// <summary>
        /// Darts whose coroutines have not landed yet; CanInteract is false while this is nonzero,
        /// and Score ends the round only once it is back to zero.
        /// </summary>
        private int dartsInFlight;
        private int roundScore;
        private int bestScore;
        /// <summary>
        /// Time.time after which Update scans creatures again, which limits the scan to once every
        /// half second.
        /// </summary>
        private float nextThreatCheck;
        /// <summary>
        /// Darts that landed on the board plane and were parented to the board; they stay after a
        /// round ends and are destroyed when this board starts its next round.
        /// </summary>
        private readonly List<GameObject> stuckDarts = new List<GameObject>();

        /// <summary>
        /// Assets created at runtime by this component; OnDestroy destroys each non-null one.
        /// </summary>
        private Texture2D faceTexture;
        private Material faceMaterial;
        private Material backMaterial;
        private Material barrelMaterial;
        private Material flightMaterial;
        private Material tipMaterial;
        private AudioSource audioSource;
        private AudioClip throwClip;
        private AudioClip thunkClip;
        private AudioClip wallClip;

        public static bool IsPlaying => active != null && active.playing;
        public bool CanInteract => dartsInFlight == 0;

        #region Sahneye kurulum

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RegisterSceneHook()
        {
            // Removing the handler before adding it keeps a single subscription if this method
            // runs again.
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
        }

        private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Oyun sahnelerine özel — menü / motor arayüzü gibi sahneleri atla.
            if (UnityEngine.Object.FindAnyObjectByType<Player.FirstPersonController>() == null)
            {
                return;
            }

            // Scans active transforms and keeps only those in the newly loaded scene whose name
            // matches exactly; only the first match gets a board, because the loop returns after
            // it.
            Transform[] transforms = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None);
            for (int i = 0; i < transforms.Length; i++)
            {
                Transform candidate = transforms[i];
                if (candidate.gameObject.scene != scene || candidate.name != DrawerName)
                {
                    continue;
                }

                TryBuildAbove(candidate);
                return;
            }
        }

        // Çekmecenin üstünden dört yöne 1.6m ışın atılır; tahta en yakın duvara, yüzeyin
        // 1.6cm önüne dik olarak kuruluyor. Duvar bulunamazsa tahta kurulmuyor.
        private static void TryBuildAbove(Transform drawer)
        {
            // An object with no renderers gives no bounds to measure from, so no board is built.
            Renderer[] renderers = drawer.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return;
            }

            // Combining every renderer's bounds puts the ray origin above the tallest part of the
            // object.
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer r in renderers)
            {
                bounds.Encapsulate(r.bounds);
            }

            // The origin sits over the horizontal centre, heightAboveDrawerDefault (0.45 m) above
            // the top of the bounds.
            Vector3 origin = new Vector3(bounds.center.x, bounds.max.y + heightAboveDrawerDefault, bounds.center.z);

            Vector3[] directions = { Vector3.forward, Vector3.back, Vector3.right, Vector3.left };
            bool found = false;
            RaycastHit closest = default;
            foreach (Vector3 direction in directions)
            {
                // The ~0 mask tests every layer and triggers are skipped; RaycastAll returns hits
                // in no set order, so they are sorted nearest first.
                RaycastHit[] hits = Physics.RaycastAll(origin, direction, 1.6f, ~0, QueryTriggerInteraction.Ignore);
                Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                foreach (RaycastHit hit in hits)
                {
                    // Hits on the object's own colliders would otherwise be taken for a wall.
                    if (hit.collider.transform.IsChildOf(drawer))
                    {
                        continue;
                    }

                    // A normal with |y| above 0.3 is tilted more than about 17 degrees from
                    // horizontal, which rules out floors, ceilings and shelf tops.
                    if (Mathf.Abs(hit.normal.y) > 0.3f)
                    {
                        // Yatay yüzey (zemin gibi) — duvar değil.
                        continue;
                    }

                    // Each direction offers only its first usable hit; if that hit is not nearer
                    // than the best so far, the direction is dropped. Example: a forward wall at
                    // 0.4 m beats a right wall at 1.1 m.
                    if (found && hit.distance >= closest.distance)
                    {
                        break;
                    }

                    closest = hit;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Debug.LogWarning("[DARTS] Cekmecenin yaslandigi duvar bulunamadi; dart tahtasi kurulmadi.");
                return;
            }

            // Flattening the normal keeps the board upright even when the hit surface leans
            // slightly.
            Vector3 outward = new Vector3(closest.normal.x, 0f, closest.normal.z).normalized;
            GameObject boardObject = new GameObject("DartBoard");
            // The board stands 0.016 m off the wall with its local +z pointing into the wall, so
            // its local -z side, where the face quad sits, faces the room.
            boardObject.transform.SetPositionAndRotation(
                closest.point + outward * 0.016f,
                Quaternion.LookRotation(-outward, Vector3.up));
            // Adding the component runs Awake straight away, which builds the visuals and audio.
            boardObject.AddComponent<DartBoard>();
        }

        #endregion

        #region Yaşam Döngüsü

        private void Awake()
        {
            // Without a saved value the best score starts at 0, which GetInteractionPrompt shows
            // as no best yet.
            bestScore = PlayerPrefs.GetInt(BestKey, 0);
            BuildBoard();
            BuildAudio();
        }

        private void OnDestroy()
        {
            // Clearing the static reference keeps IsPlaying from pointing at a destroyed board.
            if (active == this)
            {
                active = null;
            }

            foreach (UnityEngine.Object owned in new UnityEngine.Object[] { faceTexture, faceMaterial, backMaterial, barrelMaterial, flightMaterial, tipMaterial })
            {
                if (owned != null)
                {
                    Destroy(owned);
                }
            }
        }

        /// <summary>Tahta görüntüsü dokuya çiziliyor; skor hesabı aşağıda aynı oranlardan geliyor.</summary>
        private void BuildBoard()
        {
            // With the default 0.2 m scoring radius this is 0.25 m, so the face quad is 0.5 m wide
            // and the backboard 0.58 m.
            float outerRadius = scoringRadius * FaceRadius;

            backMaterial = RuntimeMaterials.Lit(new Color(0.32f, 0.22f, 0.13f));
            GameObject backboard = GameObject.CreatePrimitive(PrimitiveType.Cube);
            backboard.name = "Dart_Backboard";
            // Primitive colliders are removed; the board's only collider is the trigger box added
            // below.
            Destroy(backboard.GetComponent<Collider>());
            backboard.transform.SetParent(transform, false);
            // The 0.028 m thick backboard centred at z 0.002 spans z -0.012 to 0.016, so its back
            // touches the wall 0.016 m behind and its front sits just behind the face quad at
            // -0.0135.
            backboard.transform.localPosition = new Vector3(0f, 0f, 0.002f);
            backboard.transform.localScale = new Vector3(outerRadius * 2f + 0.08f, outerRadius * 2f + 0.08f, 0.028f);
            backboard.GetComponent<Renderer>().sharedMaterial = backMaterial;

            faceTexture = CreateFaceTexture(256);
            faceMaterial = RuntimeMaterials.Lit(Color.white);
            // The texture goes to _BaseMap when the shader has it and also to mainTexture, so
            // whichever property the shader samples gets the face.
            if (faceMaterial.HasProperty("_BaseMap"))
            {
                faceMaterial.SetTexture("_BaseMap", faceTexture);
            }

            faceMaterial.mainTexture = faceTexture;
            if (faceMaterial.HasProperty("_Smoothness"))
            {
                faceMaterial.SetFloat("_Smoothness", 0.05f);
            }

            // A Unity quad shows its front toward local -z, which here faces the room.
            GameObject face = GameObject.CreatePrimitive(PrimitiveType.Quad);
            face.name = "Dart_Face";
            Destroy(face.GetComponent<Collider>());
            face.transform.SetParent(transform, false);
            face.transform.localPosition = new Vector3(0f, 0f, -0.0135f);
            face.transform.localScale = new Vector3(outerRadius * 2f, outerRadius * 2f, 1f);
            face.GetComponent<Renderer>().sharedMaterial = faceMaterial;
            face.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // A trigger gives the board a collider volume without physically blocking anything.
            BoxCollider collider = gameObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            collider.center = new Vector3(0f, 0f, -0.01f);
            collider.size = new Vector3(outerRadius * 2f + 0.08f, outerRadius * 2f + 0.08f, 0.06f);

            barrelMaterial = RuntimeMaterials.Lit(new Color(0.75f, 0.62f, 0.3f));
            flightMaterial = RuntimeMaterials.Lit(new Color(0.75f, 0.08f, 0.06f));
            tipMaterial = RuntimeMaterials.Lit(new Color(0.7f, 0.7f, 0.72f));
        }

        /// <summary>Tahta yüzü: sektörler, halkalar, tel çizgileri ve numara işaretleri.</summary>
        private static Texture2D CreateFaceTexture(int size)
        {
            // Point filtering keeps the hard edges between sectors and wires; clamping stops edge
            // pixels wrapping around.
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Point
            };

            Color dark = new Color(0.08f, 0.07f, 0.06f);
            Color cream = new Color(0.86f, 0.8f, 0.62f);
            Color red = new Color(0.72f, 0.1f, 0.08f);
            Color green = new Color(0.1f, 0.45f, 0.18f);
            Color wireColor = new Color(0.72f, 0.72f, 0.7f);
            Color wood = new Color(0.32f, 0.22f, 0.13f);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Each pixel centre maps into -1.25..1.25 face units; for size 256, x = 0
                    // gives about -1.245.
                    float px = ((x + 0.5f) / size * 2f - 1f) * FaceRadius;
                    float py = ((y + 0.5f) / size * 2f - 1f) * FaceRadius;
                    float radius = Mathf.Sqrt(px * px + py * py);
                    // Atan2(px, py) measures clockwise from straight up, and adding 9 degrees
                    // centres sector 0 on the top. Example: a pixel directly above the centre
                    // gives angle 9, so sector 0; one 10 degrees clockwise gives 19, so sector 1.
                    float angle = (Mathf.Atan2(px, py) * Mathf.Rad2Deg + 360f + 9f) % 360f;
                    int sector = Mathf.FloorToInt(angle / 18f) % 20;
                    float withinSector = angle % 18f;
                    // Wire width is in face units; for size 256 it is about 0.0098, and pixels
                    // closer than 0.6 of that to a ring or spoke are painted as wire.
                    float wire = 2.5f / size;

                    Color color;
                    if (radius > FaceRadius)
                    {
                        color = wood;
                    }
                    else if (radius > 1f)
                    {
                        // Between radius 1 and 1.25 the face is dark except for a cream mark in
                        // 1.08-1.17 within 2.2 degrees of each sector's centre line.
                        color = radius > 1.08f && radius < 1.17f && Mathf.Abs(withinSector - 9f) < 2.2f ? cream : dark;
                    }
                    else if (radius <= BullRadius)
                    {
                        color = red;
                    }
                    else if (radius <= OuterBullRadius)
                    {
                        color = green;
                    }
                    else
                    {
                        // Treble and double bands alternate red and green by sector parity; single
                        // areas alternate dark and cream the same way.
                        bool scoringRing = (radius >= TrebleInner && radius <= TrebleOuter) || radius >= DoubleInner;
                        bool even = sector % 2 == 0;
                        color = scoringRing ? (even ? red : green) : (even ? dark : cream);

                        // The angle to the nearest sector edge is turned into arc length at this
                        // radius, so spoke wires keep the same width from the bull outward.
                        float arcDistance = Mathf.Min(withinSector, 18f - withinSector) * Mathf.Deg2Rad * radius;
                        bool onWire = radius > OuterBullRadius && arcDistance < wire * 0.6f;
                        // Ring wires are drawn at each scoring boundary and at the outer edge of
                        // the double ring.
                        foreach (float ring in new float[] { OuterBullRadius, TrebleInner, TrebleOuter, DoubleInner, 1f })
                        {
                            if (Mathf.Abs(radius - ring) < wire * 0.6f)
                            {
                                onWire = true;
                            }
                        }

                        if (onWire)
                        {
                            color = wireColor;
                        }
                    }

                    texture.SetPixel(x, y, color);
                }
            }

            // Apply uploads the SetPixel changes to the GPU; without it the texture would render
            // blank.
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// Indexed by sector number: index 0 is the top sector and indices run clockwise, matching
        /// the sector math in both the texture and PointsAt.
        /// </summary>
        private static readonly int[] Numbers = { 20, 1, 18, 4, 13, 6, 10, 15, 2, 17, 3, 19, 7, 16, 8, 11, 14, 9, 12, 5 };

        #endregion

        #region Ses + Etkileşim

        private void BuildAudio()
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            // A blend of 0.8 makes landing sounds mostly positional, fading between 1 m and 12 m.
            audioSource.spatialBlend = 0.8f;
            audioSource.minDistance = 1f;
            audioSource.maxDistance = 12f;

            // Fixed seeds make each generated clip sound the same on every run.
            throwClip = CreateNoiseClip("DartThrow", 0.18f, 0.25f, 0.5f, 40f, 515);
            thunkClip = CreateThunkClip("DartThunk", 70f, 0.55f, 121);
            wallClip = CreateThunkClip("DartWall", 180f, 0.25f, 404);
        }

        public string GetInteractionPrompt()
        {
            if (playing)
            {
                // Shows darts not yet thrown, which drops at the moment of each throw rather than
                // on landing.
                return $"Left Click - Throw ({dartsLeft} left)   E - Stop";
            }

            return bestScore > 0
                ? $"E - Play darts (best {bestScore})"
                : "E - Play darts";
        }

        /// <summary>
        /// Pressing E during a round cancels it quietly; otherwise it starts a fresh round.
        /// </summary>
        public void Interact(GameObject interactor)
        {
            if (playing)
            {
                EndRound(false);
                return;
            }

            // Dağınık darttan farm yapılmasın diye, başlarken tahtadaki tüm okları siliyoruz.
            if (active != null && active != this)
            {
                // Only one board plays at a time; the board that was playing is cancelled without
                // a summary.
                active.EndRound(false);
            }

            active = this;
            playing = true;
            dartsLeft = dartsPerRound;
            roundScore = 0;

            // Only this board's darts are cleared, so the previous round's darts stay visible
            // until the next round begins.
            foreach (GameObject stuck in stuckDarts)
            {
                if (stuck != null)
                {
                    Destroy(stuck);
                }
            }

            stuckDarts.Clear();
            PlayerHUD.Instance?.ShowNotice($"DARTS - LEFT CLICK TO THROW ({dartsPerRound})");
        }

        #endregion

        #region Ana Döngü (oyun sırasında)

        private void Update()
        {
            if (!playing)
            {
                return;
            }

            // The round is cancelled if no camera is returned or the player moves more than
            // maxPlayDistance (6 m by default) away.
            Camera view = Creature.PlayerSight.PlayerCamera();
            if (view == null || Vector3.Distance(view.transform.position, transform.position) > maxPlayDistance)
            {
                EndRound(false);
                return;
            }

            if (Time.time >= nextThreatCheck)
            {
                nextThreatCheck = Time.time + 0.5f;

                Creature.CreatureController[] creatures = UnityEngine.Object.FindObjectsByType<Creature.CreatureController>(FindObjectsSortMode.None);
                foreach (Creature.CreatureController creature in creatures)
                {
                    Creature.CreatureState state = creature.CurrentState;
                    // Neutralized creatures are ignored whatever state they report.
                    if (creature.IsNeutralized)
                    {
                        continue;
                    }

                    // Any other creature chasing or attacking cancels the round at once.
                    if (state == Creature.CreatureState.Chasing || state == Creature.CreatureState.Attacking)
                    {
                        EndRound(false);
                        return;
                    }
                }
            }

            // Once the last dart is thrown, Update only keeps checking distance and threats while
            // the darts still in flight land and score.
            if (dartsLeft <= 0 || !GameManager.IsGameplayInputAllowed || Cursor.lockState != CursorLockMode.Locked)
            {
                return;
            }

            if (SecurityTerminal.IsAnyAccessing || IDCardPhysical.IsAnyInspecting || Scientist.ScientistDialogueUI.IsOpen)
            {
                return;
            }

            // view is non-null here because the null case already returned above.
            if (GameInput.FirePressed)
            {
                Throw(view.transform);
            }
        }

        private void Throw(Transform view)
        {
            // Counters change before the dart flies, so Score can tell when the last dart has
            // landed.
            dartsLeft--;
            dartsInFlight++;

            // The dart starts 0.25 m ahead of the camera, a little to the right and below, so it
            // appears to leave from in front of the player.
            Vector3 start = view.position + view.forward * 0.25f + view.right * 0.09f - view.up * 0.06f;

            // Nişan noktası: nişan ışınının tahta düzlemiyle kesiştiği yer; sapma bu noktaya ekleniyor.
            Plane plane = new Plane(-transform.forward, transform.position);
            Ray aim = new Ray(view.position, view.forward);
            // Plane.Raycast is false when the aim points away from or along the board plane; hits
            // farther than maxPlayDistance also count as not reaching the board.
            bool hitsPlane = plane.Raycast(aim, out float aimDistance) && aimDistance < maxPlayDistance;

            Vector3 target;
            if (hitsPlane)
            {
                Player.FirstPersonController fps = view.GetComponentInParent<Player.FirstPersonController>();
                bool moving = fps != null && fps.HorizontalSpeed > 0.4f;
                // Spread is the standard deviation in metres per axis. Example: at 3 m standing
                // still it is 0.012 + 0.009 × 3 = 0.039; while moving it becomes 0.064, against a
                // treble band 0.11-0.13 m from centre.
                float spread = baseSpread + spreadPerMeter * aimDistance + (moving ? movingSpread : 0f);
                Vector2 offset = Gaussian2() * spread;
                // The offset uses the board's right and up axes, so the scatter stays in the board
                // plane.
                target = aim.GetPoint(aimDistance) + transform.right * offset.x + transform.up * offset.y;
            }
            else
            {
                // With no usable board hit, the dart simply flies 4 m straight ahead and is scored
                // as a miss.
                target = view.position + view.forward * 4f;
            }

            if (throwClip != null)
            {
                AudioSource.PlayClipAtPoint(throwClip, start, 0.5f);
            }

            StartCoroutine(FlyDart(start, target, hitsPlane));
        }

        private IEnumerator FlyDart(Vector3 start, Vector3 target, bool hitsPlane)
        {
            GameObject dart = CreateDart();
            float distance = Vector3.Distance(start, target);
            // Flight time is distance over speed, with speed at least 1 m/s and time at least 0.08
            // s; 3 m at 11 m/s takes about 0.27 s.
            float duration = Mathf.Max(0.08f, distance / Mathf.Max(1f, dartSpeed));
            // 4t(1-t) peaks at 1 when t is 0.5, so the arc rises by 5% of the distance at
            // mid-flight: 0.15 m for a 3 m throw.
            float arc = distance * 0.05f;

            // Ok hafif bir yayla hedefe uçuyor; ucu uçuş yönüne bakıyor.
            Vector3 previous = start;
            // t advances by each frame's share of the duration, so the loop ends slightly before
            // the target; the landing code below places the dart exactly.
            for (float t = 0f; t < 1f; t += Time.deltaTime / duration)
            {
                Vector3 position = Vector3.Lerp(start, target, t) + Vector3.up * arc * 4f * t * (1f - t);
                Vector3 delta = position - previous;
                // Very small steps are skipped for rotation because LookRotation needs a non-zero
                // direction.
                if (delta.sqrMagnitude > 1e-6f)
                {
                    dart.transform.rotation = Quaternion.LookRotation(delta.normalized);
                }

                dart.transform.position = position;
                previous = position;
                yield return null;
            }

            // The counter is clamped so it never goes negative.
            dartsInFlight = Mathf.Max(0, dartsInFlight - 1);

            // A dart that never reached the board plane gets physics, is removed after 3 s, and
            // scores a miss.
            if (!hitsPlane)
            {
                Rigidbody rb = dart.AddComponent<Rigidbody>();
                rb.mass = 0.02f;
                rb.linearVelocity = (target - start).normalized * 4f;
                Destroy(dart, 3f);
                Score(0, "MISS");
                yield break;
            }

            // Backing off 0.055 m along the flight direction puts the tip spike's centre, at local
            // z 0.055, on the hit point.
            dart.transform.position = target - dart.transform.forward * 0.055f;
            // Keeping the world position while parenting leaves the dart stuck exactly where it
            // landed.
            dart.transform.SetParent(transform, true);
            stuckDarts.Add(dart);

            Vector3 hitLocal = transform.InverseTransformPoint(target);
            // Anything inside the painted face counts as on the board. Example: local (0.2, 0.15)
            // is 0.25 m out, ratio 1.25, so it is on the board, yet PointsAt still scores it 0 as
            // OUTSIDE.
            bool onBoard = new Vector2(hitLocal.x, hitLocal.y).magnitude / Mathf.Max(0.01f, scoringRadius) <= FaceRadius;

            if (!onBoard)
            {
                if (wallClip != null)
                {
                    audioSource.PlayOneShot(wallClip, 0.7f);
                }

                Score(0, "MISS - WALL");
                yield break;
            }

            if (thunkClip != null)
            {
                audioSource.PlayOneShot(thunkClip, 0.8f);
            }

            // Dividing by scoringRadius turns metres into the same ring fractions used for
            // painting.
            int points = PointsAt(hitLocal.x / scoringRadius, hitLocal.y / scoringRadius, out string label);
            Score(points, label);
        }

        /// <summary>Tahta koordinatından puan. (0,0) merkez; +x sağ, +y yukarı.</summary>
        private static int PointsAt(float x, float y, out string label)
        {
            // Bull checks run first, and the angle is computed only inside the double ring, so the
            // centre never looks up a sector.
            float normalized = Mathf.Sqrt(x * x + y * y);
            if (normalized <= BullRadius)
            {
                label = "BULLSEYE";
                return 50;
            }

            if (normalized <= OuterBullRadius)
            {
                label = "BULL";
                return 25;
            }

            if (normalized > 1f)
            {
                label = "OUTSIDE";
                return 0;
            }

            // 20 numarası üstte; her dilim 18 derece.
            float angle = (Mathf.Atan2(x, y) * Mathf.Rad2Deg + 360f + 18f * 0.5f) % 360f;
            int number = Numbers[Mathf.FloorToInt(angle / 18f) % 20];

            // Both treble bounds are inclusive; doubles run from 0.9 up to and including 1,
            // because values above 1 already returned.
            if (normalized >= TrebleInner && normalized <= TrebleOuter)
            {
                label = $"TRIPLE {number}";
                return number * 3;
            }

            if (normalized >= DoubleInner)
            {
                label = $"DOUBLE {number}";
                return number * 2;
            }

            label = number.ToString();
            return number;
        }

        private void Score(int points, string label)
        {
            roundScore += points;

            string message = points > 0
                ? $"{label}  +{points}   (TOTAL {roundScore})"
                : $"{label}   (TOTAL {roundScore})";

            // The round ends only when every dart is thrown and none is still flying. Example:
            // three quick throws leave dartsLeft 0 and three in flight; the first two landings
            // show notices and the third ends the round.
            if (dartsLeft <= 0 && dartsInFlight == 0)
            {
                EndRound(true, message);
            }
            else
            {
                PlayerHUD.Instance?.ShowNotice(message);
            }
        }

        private void EndRound(bool finished, string lastThrow = null)
        {
            // Cancelling while not playing does nothing; a finished call goes on to the summary.
            if (!playing && !finished)
            {
                return;
            }

            playing = false;
            if (active == this)
            {
                active = null;
            }

            // A cancelled round keeps its score out of the best score and shows no summary.
            if (!finished)
            {
                return;
            }

            bool newBest = roundScore > bestScore;
            if (newBest)
            {
                bestScore = roundScore;
                // Save writes the new best at once rather than waiting for the application to
                // quit.
                PlayerPrefs.SetInt(BestKey, bestScore);
                PlayerPrefs.Save();
            }

            string summary = newBest
                ? $"ROUND {roundScore} - NEW BEST!"
                : $"ROUND {roundScore} - BEST {bestScore}";

            // The last throw's result and the round summary are shown together in one notice.
            PlayerHUD.Instance?.ShowNotice(lastThrow != null ? $"{lastThrow}   //   {summary}" : summary);
        }

        #endregion

        #region Dart (ok)

        private GameObject CreateDart()
        {
            // The dart is built along local +z with the tip spike at the front, so LookRotation
            // during flight points the tip where it is going.
            GameObject root = new GameObject("Dart");
            // Capsules lie along local y, so a 90-degree turn on x lays them along z; height scale
            // 0.035 on a 2-unit capsule gives a 0.07 m barrel.
            Part(root.transform, PrimitiveType.Capsule, new Vector3(0f, 0f, 0.005f), Quaternion.Euler(90f, 0f, 0f),
                new Vector3(0.009f, 0.035f, 0.009f), barrelMaterial);
            Part(root.transform, PrimitiveType.Capsule, new Vector3(0f, 0f, -0.045f), Quaternion.Euler(90f, 0f, 0f),
                new Vector3(0.004f, 0.02f, 0.004f), tipMaterial);

            // Two crossed thin cubes at the rear form the flights, and this forward cube is the
            // tip spike.
            Part(root.transform, PrimitiveType.Cube, new Vector3(0f, 0f, 0.055f), Quaternion.identity,
                new Vector3(0.0025f, 0.0025f, 0.03f), tipMaterial);
            Part(root.transform, PrimitiveType.Cube, new Vector3(0f, 0f, -0.075f), Quaternion.identity,
                new Vector3(0.002f, 0.028f, 0.032f), flightMaterial);
            Part(root.transform, PrimitiveType.Cube, new Vector3(0f, 0f, -0.075f), Quaternion.identity,
                new Vector3(0.028f, 0.002f, 0.032f), flightMaterial);
            return root;
        }

        private static void Part(Transform parent, PrimitiveType type, Vector3 position, Quaternion rotation, Vector3 scale, Material material)
        {
            GameObject part = GameObject.CreatePrimitive(type);
            // Each part loses its collider, so darts do not collide with the player, the board or
            // anything else.
            Destroy(part.GetComponent<Collider>());
            part.transform.SetParent(parent, false);
            part.transform.SetLocalPositionAndRotation(position, rotation);
            part.transform.localScale = scale;
            Renderer renderer = part.GetComponent<Renderer>();
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        #endregion

        #region Sapma

        private static Vector2 Gaussian2()
        {
            // This is the Box-Muller transform: u1 is kept above zero so Log never sees 0, and the
            // two components are independent standard normal values.
            float u1 = Mathf.Max(0.00001f, UnityEngine.Random.value);
            float u2 = UnityEngine.Random.value;
            float r = Mathf.Sqrt(-2f * Mathf.Log(u1));
            return new Vector2(Mathf.Cos(2f * Mathf.PI * u2), Mathf.Sin(2f * Mathf.PI * u2)) * r;
        }

        #endregion

        #region Ses

        /// <summary>
        /// Used by TryBuildAbove to set how far above the object's top the wall search rays start.
        /// </summary>
        private const float heightAboveDrawerDefault = 0.45f;

        private static AudioClip CreateNoiseClip(string name, float duration, float attack, float cutoff, float decay, int seed)
        {
            // Mono clip at 22050 Hz; the 0.18 s throw clip has 3969 samples.
            int count = Mathf.FloorToInt(22050f * duration);
            float[] data = new float[count];
            System.Random random = new System.Random(seed);
            float smoothed = 0f;
            for (int i = 0; i < count; i++)
            {
                // t runs from 0 to 1 across the clip, so attack is a fraction of the length: 0.25
                // gives a 0.045 s rise for the throw clip.
                float t = i / 22050f / duration;
                // A one-pole low-pass; cutoff 0.5 moves the smoothed value halfway toward each new
                // random sample, dulling the hiss.
                smoothed += ((float)random.NextDouble() * 2f - 1f - smoothed) * cutoff;
                // After the attack the envelope decays as exp(-(t - attack) × duration × decay);
                // for the throw clip that reaches about exp(-5.4) at the end.
                float envelope = t < attack ? t / attack : Mathf.Exp(-(t - attack) * duration * decay);
                data[i] = smoothed * envelope * 0.6f;
            }

            AudioClip clip = AudioClip.Create(name, count, 1, 22050, false);
            clip.SetData(data, 0);
            return clip;
        }

        private static AudioClip CreateThunkClip(string name, float body, float noiseAmount, int seed)
        {
            const int sampleRate = 44100;
            // Every thunk lasts 0.18 s, which is 7938 samples at 44100 Hz.
            int count = Mathf.FloorToInt(sampleRate * 0.18f);
            float[] data = new float[count];
            System.Random random = new System.Random(seed);
            float phase = 0f;
            for (int i = 0; i < count; i++)
            {
                float t = i / (float)sampleRate;
                // Pitch slides from 1.6 times body down to body over the first 30 ms; the 70 Hz
                // board thunk starts at 112 Hz.
                float drop = Mathf.Lerp(body * 1.6f, body, Mathf.Clamp01(t / 0.03f));
                // The phase is summed sample by sample so the pitch glide stays continuous, with
                // no jumps in the waveform.
                phase += 2f * Mathf.PI * drop / sampleRate;
                float tone = Mathf.Sin(phase) * Mathf.Exp(-t * 45f);
                // The noise burst fades much faster than the tone, exp(-160t) against exp(-45t),
                // giving a sharp click at the start of a dull body.
                float noise = ((float)random.NextDouble() * 2f - 1f) * Mathf.Exp(-t * 160f) * noiseAmount;
                data[i] = (tone * 0.8f + noise) * 0.8f;
            }

            AudioClip clip = AudioClip.Create(name, count, 1, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }

        #endregion
    }
}
