/*
 * Plays a scripted first-night walkthrough with the player's own camera and then hands control
 * back. A static launch flag decides once per session whether TryBegin creates a host object. That
 * object's Awake builds an overlay canvas and synthesised sounds, and its Start runs Play. Play
 * captures the player camera, office door, phone and terminal, then drives the camera with Move,
 * Cut and Line steps while Say types each subtitle; Line pairs a camera drift with a line, and
 * WaitLine waits only for the line. Update suspends camera shake each frame and counts a held skip
 * input. Finish is reached by a skip or by the end of Play; it stops every running coroutine and
 * hands over to FinishSteps, which restores the scene, calls the callback once and destroys the
 * host.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Project.Core;
using Project.Interaction;
using Project.Player;
using Project.Scientist;
using Project.UI;

namespace Project.Tutorial
{
    /// <summary>
    /// An animated explanation of the night shift, played once before control returns to the
    /// player. The player is frozen, the camera glides between subjects with its own motion
    /// path, and a commentator explains each one as the camera looks at it. Holding Space
    /// abandons it.
    /// </summary>
    [DisallowMultipleComponent]
    public class TutorialSequence : MonoBehaviour
    {
        const string Speaker = "THE DIRECTOR";
        const KeyCode SkipKey = KeyCode.Space;
        /// <summary>
        /// Also reused as the shortest subtitle hold and as fixed pauses in Play and TerminalTour,
        /// so changing it alters pacing as well as the skip.
        /// </summary>
        const float SkipHoldSeconds = 1.2f;
        /// <summary>
        /// Shared by Say's typing and by EstimatedSeconds, which keeps each camera drift roughly as
        /// long as its line.
        /// </summary>
        const float CharactersPerSecond = 42f;

        /// <summary>
        /// How the current session reached this scene; TryBegin reads it and then consumes it.
        /// </summary>
        enum Launch
        {
            /// <summary>
            /// No menu choice was reported; TryBegin treats this as a first run only inside the
            /// editor.
            /// </summary>
            DirectPlay,
            NewGame,
            /// <summary>
            /// TryBegin returns false for this state.
            /// </summary>
            Handled
        }

        /// <summary>
        /// Degrees about world up through doorHinge that count as fully open.
        /// </summary>
        const float OpenDoorAngle = 95f;

        // The office door and the fallback spot for the desk phone.
        static readonly Vector3 DoorPoint = new Vector3(-1.6f, 0f, -2.84f);
        /// <summary>
        /// Used when no object named desk_phone exists; the phone is then null, so ringing is heard
        /// at this spot but nothing shakes.
        /// </summary>
        static readonly Vector3 PhoneFallback = new Vector3(-2.5f, 0.93f, 2.6f);

        // Where the camera should rest while each part is being spoken.
        static readonly Vector3 TerminalLook = new Vector3(-5.5f, 1.2f, 1.83f);
        static readonly Vector3 HatchLook = new Vector3(-6f, 1.35f, 0.8f);
        static readonly Vector3 RackLook = new Vector3(-0.5f, 1.05f, 0f);
        static readonly Vector3 SecurityDoorLook = new Vector3(-9.5f, 1.2f, 3f);
        /// <summary>
        /// Static, so the menu's choice carries into this scene; ResetStatics puts it back to
        /// DirectPlay at startup.
        /// </summary>
        static Launch launch = Launch.DirectPlay;

        /// <summary>
        /// Invoked by FinishSteps after the camera, door and hold point are restored and before the
        /// final fade.
        /// </summary>
        System.Action onFinished;
        Transform cameraTransform;
        CameraShake cameraShake;
        FirstPersonController player;
        /// <summary>
        /// Camera pose relative to its parent, captured before any movement and written back at the
        /// end.
        /// </summary>
        Vector3 savedCameraLocalPosition;
        Quaternion savedCameraLocalRotation;
        Transform holdPoint;
        bool holdPointWasActive;
        /// <summary>
        /// World height of the camera at capture; office shots are placed at this height.
        /// </summary>
        float eyeY;

        SecurityTerminal terminal;
        CRTTerminalDisplay terminalDisplay;
        Transform door;
        Vector3 doorClosedPosition;
        /// <summary>
        /// Closed pose of the door, kept so ApplyDoorAngle can rebuild any angle from it and
        /// RestoreDoor can put the door back.
        /// </summary>
        Quaternion doorClosedRotation;
        Vector3 doorHinge;
        /// <summary>
        /// The black slab from OpenDoorOntoDarkness while it exists; null otherwise.
        /// </summary>
        GameObject doorDarkness;

        Transform phone;
        /// <summary>
        /// Rest position of the phone, or the fallback; ringing jitters around it and writes it
        /// back whenever ringing stops.
        /// </summary>
        Vector3 phonePosition;
        /// <summary>
        /// The drift started by Line, the only camera routine StopCameraMove can stop; Move calls
        /// run inside Play's own coroutine.
        /// </summary>
        Coroutine cameraRoutine;
        Coroutine ringRoutine;
        /// <summary>
        /// Seconds the skip input has been held without a break, in unscaled time.
        /// </summary>
        float skipHeld;
        /// <summary>
        /// Set once wrap-up begins; blocks further skips and a second Finish.
        /// </summary>
        bool finishing;

        Canvas canvas;
        Image fade;
        Text speakerText;
        Text speechText;
        Text skipText;
        Image skipBar;
        AudioSource voiceSource;
        AudioSource phoneSource;
        AudioClip tickClip;
        VoiceBabble directorVoice;
        AudioClip ringClip;
        AudioClip clickClip;
        AudioClip doorClip;
        /// <summary>
        /// The Say started by the latest Line; WaitLine waits on this and not on the drift.
        /// </summary>
        Coroutine lineRoutine;

        /// <summary>
        /// Resets the launch state whenever the game starts, so a previous play session does
        /// not carry over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            // Runs before the first scene loads, so a direct play starts from DirectPlay.
            launch = Launch.DirectPlay;
        }

        public static void NotifyMenuChoice(bool isNewGame)
        {
            // Any choice other than a new game marks the tutorial handled, so TryBegin declines.
            launch = isNewGame ? Launch.NewGame : Launch.Handled;
        }

        /// <summary>
        /// Returns whether a tutorial was started; the end is reported through finished. The state
        /// becomes Handled before any check, so at most one call per session succeeds, even when
        /// this call fails for lack of a player.
        /// </summary>
        public static bool TryBegin(System.Action finished)
        {
            // A direct play counts only in the editor, because Application.isEditor is false in a
            // build.
            var first = launch == Launch.NewGame || (launch == Launch.DirectPlay && Application.isEditor);
            launch = Launch.Handled;
            if (!first || Object.FindAnyObjectByType<FirstPersonController>() == null)
            {
                return false;
            }

            // The component's Awake runs inside AddComponent, so the interface and audio exist
            // before onFinished is set; Start, and with it Play, follows on a later frame.
            var host = new GameObject("TutorialSequence");
            var tutorial = host.AddComponent<TutorialSequence>();
            tutorial.onFinished = finished;
            return true;
        }

        void Awake()
        {
            BuildInterface();
            SetupAudio();
        }

        void Start()
        {
            StartCoroutine(Play());
        }

        void Update()
        {
            // Set every frame, and the reference is cleared in FinishSteps, so shake stays
            // suspended for as long as the sequence owns the camera.
            if (cameraShake != null)
            {
                cameraShake.IsSuspended = true;
            }

            UpdateSkip();
        }

        void UpdateSkip()
        {
            // Once wrap-up has begun, a key still held starts nothing more.
            if (finishing)
            {
                return;
            }

            var skipPressed = Input.GetKey(SkipKey) || GameInput.Held(GameInput.PadButton.Select);
            // A frame without the input resets the count, so the hold must be unbroken; at 60 fps,
            // 1.2 s is about 72 held frames.
            skipHeld = skipPressed ? skipHeld + Time.unscaledDeltaTime : 0f;
            if (skipText != null && skipText.enabled)
            {
                // Rewritten each frame so the prompt follows a switch between keyboard and
                // gamepad.
                skipText.text = GameInput.UsingGamepad
                    ? "Hold [" + GameInput.Label(GameInput.PadButton.Select) + "] to skip"
                    : "Hold [SPACE] to skip";
            }

            if (skipBar != null)
            {
                // For example, 0.6 s held gives a fill of 0.5.
                skipBar.fillAmount = Mathf.Clamp01(skipHeld / SkipHoldSeconds);
            }

            if (skipHeld >= SkipHoldSeconds)
            {
                StartCoroutine(Finish(true));
            }
        }

        IEnumerator Play()
        {
            // The fade image is already opaque from BuildInterface, so this waited frame shows
            // only black; the scene is captured one frame after Start.
            yield return null;
            Capture();
            SetFade(1f);

            // The office door is swung open before anything is seen, with darkness set in the
            // doorway, and closed again once the camera has come through.
            OpenDoorOntoDarkness();

            // Starts just inside the doorway, looking across the office.
            SetCamera(new Vector3(DoorPoint.x, eyeY, DoorPoint.z + 0.1f), new Vector3(DoorPoint.x - 0.5f, eyeY - 0.1f, 2f));
            yield return new WaitForSeconds(0.5f);
            yield return FadeTo(0f, 0.9f);
            PlayOnce(doorClip, 0.6f);
            // Walks 1.6 m further in with a bob, turning toward the desk side.
            yield return Move(new Vector3(DoorPoint.x, eyeY, DoorPoint.z + 1.7f), new Vector3(-2.3f, eyeY - 0.1f, 2f), 2.2f, true);
            // Stays in place and turns back to face the doorway, so the door is seen closing over
            // the darkness.
            yield return Move(new Vector3(DoorPoint.x, eyeY, DoorPoint.z + 1.7f), new Vector3(DoorPoint.x, eyeY - 0.2f, DoorPoint.z), 0.9f, false);
            yield return SwingDoor(false);
            // The slab is removed only after the closed door hides it.
            HideDarkness();
            yield return new WaitForSeconds(0.4f);
            // Only this first leg moves the camera; the next two keep the same spot and turn it
            // toward the rack and then the hatch.
            yield return Move(new Vector3(-2.5f, eyeY, 0.2f), TerminalLook, 2f, true);
            yield return new WaitForSeconds(0.4f);
            yield return Move(new Vector3(-2.5f, eyeY, 0.2f), RackLook, 1.5f, false);
            yield return new WaitForSeconds(0.3f);
            yield return Move(new Vector3(-2.5f, eyeY, 0.2f), HatchLook, 1.5f, false);
            // Rings on its own coroutine alongside the camera moves until StopRinging ends it.
            ringRoutine = StartCoroutine(RingPhone());
            yield return new WaitForSeconds(SkipHoldSeconds);
            yield return Move(new Vector3(-2.5f, eyeY, 0.2f), phonePosition, 0.7f, false);
            yield return new WaitForSeconds(0.6f);
            // Steps to 0.95 m in front of the phone, slightly below eye height, still looking at
            // it.
            yield return Move(new Vector3(phonePosition.x, eyeY - 0.08f, phonePosition.z - 0.95f), phonePosition, 1.7f, true);
            yield return new WaitForSeconds(0.5f);
            StopRinging();
            // The pickup click, after which subtitles become visible.
            PlayOnce(clickClip, 0.9f);
            ShowSubtitle(true);
            yield return new WaitForSeconds(0.4f);

            // The night's work, in the order it happens.
            yield return Say("You're the new night guard. Took you long enough to answer. Listen carefully, I will only say this once.");
            // Drift blends from wherever the camera is over its first 0.9 s, so a Line may start
            // away from where the previous step ended without a jump.
            Line(new Vector3(-3.7f, eyeY, 1.5f), new Vector3(-3.3f, eyeY, 0.4f), HatchLook,
                "Staff come to that window all night and slide you an ID card. Pick it up and read it: photo, ID number, department, date.");
            yield return WaitLine();
            Line(new Vector3(-3.6f, eyeY, 1.9f), new Vector3(-4.1f, eyeY - 0.05f, 1.85f), TerminalLook,
                "Then check it against this terminal.");
            yield return WaitLine();
            // Stops the drift from the line above before the terminal takes over the view.
            yield return TerminalTour();

            Line(new Vector3(-3.4f, eyeY + 0.05f, -0.6f), new Vector3(-4f, eyeY, -0.9f), SecurityDoorLook,
                "If the card is good, hand it back with the desk button, then open the security door yourself. And close it. Leave it open while one of them waits there, and it walks right in.");
            yield return WaitLine();
            Line(new Vector3(-2.2f, eyeY, 1.2f), new Vector3(-1.7f, eyeY - 0.1f, 0.4f), RackLook,
                "Because yes, some visitors are not people. Skinwalkers. They copy a face and a card perfectly, and they can walk out wearing someone who went in. Your spare gear is on that rack.");
            yield return WaitLine();
            Line(new Vector3(-3.4f, eyeY, 0.3f), new Vector3(-4f, eyeY, 0.6f), HatchLook,
                "Use the UV detector. Hold the beam steady on them for a few seconds; a quick sweep shows nothing. Its battery is short and it breaks when it runs out, so choose who you scan.");
            yield return WaitLine();
            Line(new Vector3(-4f, eyeY, 0.6f), new Vector3(-4.4f, eyeY, 0.8f), HatchLook,
                "If you are certain, you have a shotgun. Shoot one of ours and you will answer for it. Three strikes on your record and you are finished here.");
            yield return WaitLine();
            // Each cut lands on the following Line's start point, so the drift begins where the
            // cut revealed.
            yield return Cut(new Vector3(19.7f, -2.5f, 8.2f), new Vector3(16.8f, -3.2f, 3f));
            Line(new Vector3(19.7f, -2.5f, 8.2f), new Vector3(18.6f, -2.7f, 6f), new Vector3(16.8f, -3.2f, 2.6f),
                "Downstairs. When feeding is due, take a crate from the food storage.");
            yield return WaitLine();
            yield return Cut(new Vector3(30f, -2.6f, 10.2f), new Vector3(33f, -3f, 14f));
            Line(new Vector3(30f, -2.6f, 10.2f), new Vector3(37f, -2.6f, 10.2f), new Vector3(36f, -3f, 14f),
                "Three of them are kept in these cells. Feed each one through its hatch before the deadline. A cell left hungry opens by morning, and that one is out for good.");
            yield return WaitLine();
            yield return Cut(new Vector3(14.5f, -2.5f, 11f), new Vector3(30f, -2.8f, 11f));
            Line(new Vector3(14.5f, -2.5f, 11f), new Vector3(19f, -2.5f, 11f), new Vector3(30f, -2.8f, 11f),
                "Anything you let loose walks these corridors. It will stalk the staff, and every death is on your record. It hears gunshots, and it hears you running.");
            yield return WaitLine();

            // The generator room is the lowest one; cut to it from the mezzanine before the line
            // explains what it is for.
            yield return Cut(new Vector3(23.8f, -2.2f, 14.3f), new Vector3(18.8f, -3f, 17.3f));
            Line(new Vector3(23.8f, -2.2f, 14.3f), new Vector3(22.6f, -2.4f, 15.2f), new Vector3(18.8f, -3f, 17.3f),
                "When the power fails, bring the repair kit down here and hold your hand on the generator until it runs. Lights go red until you do.");
            yield return WaitLine();
            // The last cut returns the camera to the office beside the door it came in through.
            yield return Cut(new Vector3(-1.8f, eyeY, 0.2f), new Vector3(DoorPoint.x, 1.2f, DoorPoint.z));
            Line(new Vector3(-1.8f, eyeY, 0.2f), new Vector3(-1.7f, eyeY, -0.8f), new Vector3(DoorPoint.x, 1.2f, DoorPoint.z),
                "Deliveries are left at this door. Your shift ends at nine, and this is how you leave. Not one minute sooner.");
            yield return WaitLine();

            // Said without a new drift; the previous drift may still be running, and Finish's
            // StopAllCoroutines ends it.
            yield return Say("That's everything. Try to still be here in the morning. The last one wasn't.");
            PlayOnce(clickClip, 0.8f);
            yield return new WaitForSeconds(0.3f);
            // Finish stops this coroutine too, so nothing after this call runs here.
            yield return Finish(false);
        }

        IEnumerator TerminalTour()
        {
            StopCameraMove();
            // Without both the terminal and its display the whole tour is skipped, and Play moves
            // straight on to the next line.
            if (terminal == null || terminalDisplay == null)
            {
                yield break;
            }

            terminal.OpenForCutscene();
            terminalDisplay.SwitchTab(CRTTerminalDisplay.TerminalTab.Personnel);
            // A pause on the first page before the commentary begins.
            yield return new WaitForSeconds(SkipHoldSeconds);
            yield return Page(CRTTerminalDisplay.TerminalTab.Personnel,
                "The roster shows who is cleared tonight and when they come and go. Anyone not on it, or anything on the card that doesn't match, doesn't get in.");
            yield return Page(CRTTerminalDisplay.TerminalTab.ScheduleTasks,
                "This page lists your tasks and deadlines, and who is inside. If a name is already marked inside and also standing at your window, one of them is not human.");
            yield return Page(CRTTerminalDisplay.TerminalTab.Emails,
                "Mail from the company arrives here. Read it. It is the only warning you will get.");
            yield return Page(CRTTerminalDisplay.TerminalTab.Upgrades,
                "Correct calls and finished tasks earn you tokens. Mistakes cost you. Spend them on upgrades...");
            yield return Page(CRTTerminalDisplay.TerminalTab.Orders,
                "...or on orders: shells, repair kits, new gear, servicing what wears out. You won't afford it all. Servicing early is cheaper than replacing it broken.");
            yield return Page(CRTTerminalDisplay.TerminalTab.SystemStatus,
                "And this page shows the state of the whole facility at a glance.");

            terminal.CloseTerminal();
            // Waits with no time limit; FinishSteps caps the same wait at 1.5 s.
            yield return new WaitUntil(() => !terminalDisplay.IsCameraDocked);
        }

        /// <summary>
        /// Switches the terminal to a page and explains it.
        /// </summary>
        IEnumerator Page(CRTTerminalDisplay.TerminalTab tab, string text)
        {
            terminalDisplay.SwitchTab(tab);
            // A tick marks each page change.
            PlayOnce(tickClip, 0.9f);
            yield return Say(text);
        }

        IEnumerator Finish(bool skipped)
        {
            if (finishing)
            {
                yield break;
            }

            finishing = true;

            // Everything still running is stopped, and the wrap-up runs on its own.
            var steps = FinishSteps(skipped);
            // The FinishSteps iterator is created before the stop but does not run until started,
            // and starting it after StopAllCoroutines keeps it alive; the stop also ends Play when
            // Play yields this Finish.
            StopAllCoroutines();
            StartCoroutine(steps);
        }

        IEnumerator FinishSteps(bool skipped)
        {
            StopRinging();
            ShowSubtitle(false);
            if (skipText != null)
            {
                skipText.enabled = false;
            }

            if (skipBar != null)
            {
                skipBar.enabled = false;
            }

            if (skipped)
            {
                // On a skip the screen goes black first, so the jumps that follow are hidden.
                yield return FadeTo(1f, 0.25f);
            }

            // The terminal can still be open when the skip came during TerminalTour.
            if (terminal != null && terminal.IsAccessing)
            {
                terminal.CloseTerminal();
            }

            // Let the camera finish easing back out onto the desk before control returns.
            if (terminalDisplay != null)
            {
                var waited = 0f;
                // Gives up after 1.5 s of unscaled time; restoration then goes ahead even if the
                // display still reports docked.
                while (terminalDisplay.IsCameraDocked && waited < 1.5f)
                {
                    waited += Time.unscaledDeltaTime;
                    yield return null;
                }
            }

            // Also removes the darkness slab if a skip came before the door closed.
            RestoreDoor();
            if (phone != null)
            {
                // A skip can land mid-jitter, so the phone is put back at rest.
                phone.position = phonePosition;
            }

            // A finished tutorial eases the camera back to the player's eye; a skip jumps there
            // behind the black frame.
            if (cameraTransform != null)
            {
                var cameraParent = cameraTransform.parent;
                // The saved local pose is mapped through the parent as it is now, so the target
                // follows the player even if it has moved; with no parent the local values are
                // already world values.
                var eye = cameraParent != null ? cameraParent.TransformPoint(savedCameraLocalPosition) : savedCameraLocalPosition;
                var look = cameraParent != null ? cameraParent.rotation * savedCameraLocalRotation : savedCameraLocalRotation;
                if (skipped)
                {
                    cameraTransform.SetPositionAndRotation(eye, look);
                }
                else
                {
                    // Move aims through a look point with world up, which drops any roll, so the
                    // exact saved rotation is set after the glide.
                    yield return Move(eye, eye + look * Vector3.forward, 1.6f, false);
                    cameraTransform.SetPositionAndRotation(eye, look);
                }

                // Local values are written last, so the camera sits exactly at its saved offset
                // within the parent.
                cameraTransform.localPosition = savedCameraLocalPosition;
                cameraTransform.localRotation = savedCameraLocalRotation;
            }

            if (holdPoint != null)
            {
                holdPoint.gameObject.SetActive(holdPointWasActive);
            }

            if (cameraShake != null)
            {
                cameraShake.IsSuspended = false;
            }

            // Cleared so Update stops suspending shake during the frames before this object is
            // destroyed.
            cameraShake = null;

            var finished = onFinished;
            // Cleared before invoking, so the callback runs at most once.
            onFinished = null;
            finished?.Invoke();

            // After a skip this fades in from black; after a full run alpha is already 0, but the
            // fade still takes 0.5 s. Destroying the host removes the canvas, both audio sources
            // and the phone audio child.
            yield return FadeTo(0f, 0.5f);
            Destroy(gameObject);
        }

        void Capture()
        {
            // Requires a FirstPersonController; TryBegin checked for one before creating this
            // object.
            player = Object.FindAnyObjectByType<FirstPersonController>();
            cameraTransform = player.CameraTransform;
            cameraShake = cameraTransform.GetComponent<CameraShake>();
            savedCameraLocalPosition = cameraTransform.localPosition;
            savedCameraLocalRotation = cameraTransform.localRotation;
            eyeY = cameraTransform.position.y;

            var holder = player.GetComponentInChildren<PlayerItemHolder>();
            if (holder != null && holder.HoldPoint != null)
            {
                holdPoint = holder.HoldPoint;
                holdPointWasActive = holdPoint.gameObject.activeSelf;
                // The held item's point is hidden during the tutorial, and its earlier active
                // state is kept for FinishSteps.
                holdPoint.gameObject.SetActive(false);
            }

            terminal = Object.FindAnyObjectByType<SecurityTerminal>();
            if (terminal != null)
            {
                terminalDisplay = terminal.GetComponent<CRTTerminalDisplay>();
            }

            // Found by name; if it is missing, a fixed spot on the desk is used.
            var phoneObject = GameObject.Find("desk_phone");
            phone = phoneObject != null ? phoneObject.transform : null;
            phonePosition = phone != null ? phone.position : PhoneFallback;
            // Ring sound is placed where the phone rests.
            phoneSource.transform.position = phonePosition;

            // Only the first candidate is used; with none, door stays null and every door step
            // does nothing.
            foreach (var candidate in FindDoorCandidates())
            {
                door = candidate.transform;
                break;
            }

            if (door != null)
            {
                doorClosedPosition = door.position;
                doorClosedRotation = door.rotation;

                // The door swings about the edge on its positive x side.
                var bounds = WorldBounds(door);
                // For bounds spanning x from -2.1 to -1.1, the hinge sits at x = -1.1, at mid
                // height and mid depth.
                doorHinge = new Vector3(bounds.max.x, bounds.center.y, bounds.center.z);
            }
        }

        /// <summary>
        /// The security door props placed under the level's props group.
        /// </summary>
        static IEnumerable<GameObject> FindDoorCandidates()
        {
            // Only direct children of this group are checked, by name prefix; if the group is
            // missing, nothing is yielded. The sequence is lazy, so the caller's break stops the
            // search at the first match.
            var props = GameObject.Find("Facility_Graybox/Props");
            if (props == null)
            {
                yield break;
            }

            foreach (Transform child in props.transform)
            {
                if (child.name.StartsWith("ps1style_security_door"))
                {
                    yield return child.gameObject;
                }
            }
        }

        /// <summary>
        /// Union of the world boxes of every renderer under root; with no renderers, a 1-unit box
        /// centred on root is returned.
        /// </summary>
        static Bounds WorldBounds(Transform root)
        {
            var renderers = root.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return new Bounds(root.position, Vector3.one);
            }

            // Seeded from the first renderer, because a default Bounds would also enclose the
            // world origin.
            var bounds = renderers[0].bounds;
            foreach (var renderer in renderers)
            {
                bounds.Encapsulate(renderer.bounds);
            }

            return bounds;
        }

        /// <summary>
        /// look is a world point to face, so it must differ from position.
        /// </summary>
        void SetCamera(Vector3 position, Vector3 look)
        {
            cameraTransform.SetPositionAndRotation(position, Quaternion.LookRotation(look - position));
        }

        /// <summary>
        /// Eases the camera to target in about seconds of scaled time, turning to face look as seen
        /// from target rather than from each point on the way.
        /// </summary>
        IEnumerator Move(Vector3 target, Vector3 look, float seconds, bool walking)
        {
            var startPosition = cameraTransform.position;
            var startRotation = cameraTransform.rotation;
            var toLook = look - target;
            // When look coincides with target, the camera keeps its starting rotation.
            var targetRotation = toLook.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(toLook) : startRotation;

            var t = 0f;
            while (t < 1f)
            {
                // Durations below 0.05 s are treated as 0.05 s.
                t = Mathf.Min(1f, t + Time.deltaTime / Mathf.Max(0.05f, seconds));
                // Smoothstep easing; t = 0.25 gives e = 0.15625.
                var e = t * t * (3f - 2f * t);
                var position = Vector3.Lerp(startPosition, target, e);
                if (walking)
                {
                    // Phase t*seconds*7 is about elapsed time times 7 rad, so the bob peaks about
                    // every 0.45 s whatever the duration. Its height is at most 3 cm and is scaled
                    // by sin(tπ), so it is zero at both ends.
                    position.y += Mathf.Abs(Mathf.Sin(t * seconds * 7f)) * 0.03f * Mathf.Sin(t * Mathf.PI);
                }

                cameraTransform.SetPositionAndRotation(position, Quaternion.Slerp(startRotation, targetRotation, e));
                yield return null;
            }
        }

        void StopCameraMove()
        {
            if (cameraRoutine != null)
            {
                StopCoroutine(cameraRoutine);
            }

            cameraRoutine = null;
        }

        /// <summary>
        /// A jump rather than a slide, hidden by a black frame, used to reach places away from
        /// the office.
        /// </summary>
        IEnumerator Cut(Vector3 position, Vector3 look)
        {
            StopCameraMove();
            yield return FadeTo(1f, 0.25f);
            SetCamera(position, look);
            yield return new WaitForSeconds(0.1f);
            // The fade-in is not waited for, so the next Line starts drifting while the picture
            // clears; a Finish in that time stops it, and FinishSteps runs its own fade.
            StartCoroutine(FadeTo(0f, 0.3f));
        }

        IEnumerator SwingDoor(bool open)
        {
            if (door == null)
            {
                yield break;
            }

            var from = open ? 0f : OpenDoorAngle;
            var to = open ? OpenDoorAngle : 0f;
            var t = 0f;
            while (t < 1f)
            {
                // Always one second of scaled time, eased by smoothstep.
                t = Mathf.Min(1f, t + Time.deltaTime);
                var e = t * t * (3f - 2f * t);
                ApplyDoorAngle(Mathf.Lerp(from, to, e));
                yield return null;
            }

            if (!open)
            {
                PlayOnce(doorClip, 0.5f);
            }
        }

        void ApplyDoorAngle(float angle)
        {
            // Each call rebuilds from the closed pose, so the result depends only on angle:
            // calling with 95 twice gives the same pose.
            door.SetPositionAndRotation(doorClosedPosition, doorClosedRotation);
            door.RotateAround(doorHinge, Vector3.up, angle);
        }

        void RestoreDoor()
        {
            if (door != null)
            {
                door.SetPositionAndRotation(doorClosedPosition, doorClosedRotation);
            }

            // Removes a slab left by a skip during the opening.
            HideDarkness();
        }

        /// <summary>
        /// Places a thin black slab in the doorway, where the closed door stood, and swings the
        /// door open so the doorway shows only darkness.
        /// </summary>
        void OpenDoorOntoDarkness()
        {
            if (door == null)
            {
                return;
            }

            // Bounds are taken while the door is still closed, so the slab covers the closed
            // door's area with a 2 cm depth, slightly inset in width and height.
            var bounds = WorldBounds(door);
            doorDarkness = GameObject.CreatePrimitive(PrimitiveType.Cube);
            doorDarkness.name = "Tutorial_DoorDarkness";
            // Collider removed so the slab blocks nothing.
            Destroy(doorDarkness.GetComponent<Collider>());
            doorDarkness.transform.position = bounds.center;
            doorDarkness.transform.localScale = new Vector3(bounds.size.x * 0.96f, bounds.size.y * 0.98f, 0.02f);

            // If the unlit shader is not found, the primitive's own material is tinted black
            // instead.
            var shader = Shader.Find("Universal Render Pipeline/Unlit");
            if (shader != null)
            {
                doorDarkness.GetComponent<Renderer>().material = new Material(shader);
            }

            // Renderer.material returns a per-renderer instance; HideDarkness destroys that
            // instance along with the slab.
            doorDarkness.GetComponent<Renderer>().material.color = Color.black;
            doorDarkness.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

            // Opens instantly, behind the black frame.
            ApplyDoorAngle(OpenDoorAngle);
        }

        void HideDarkness()
        {
            // Does nothing once the slab is gone, so both Play and RestoreDoor can call it.
            if (doorDarkness == null)
            {
                return;
            }

            Destroy(doorDarkness.GetComponent<Renderer>().material);
            Destroy(doorDarkness);
            doorDarkness = null;
        }

        IEnumerator RingPhone()
        {
            // Repeats until stopped: one ring, jitter for its length, reset, then a 0.9 s gap;
            // with the 1.5 s clip, a cycle lasts 2.4 s.
            while (true)
            {
                phoneSource.PlayOneShot(ringClip, 0.9f);
                var end = Time.time + ringClip.length;
                while (Time.time < end)
                {
                    if (phone != null)
                    {
                        // Moves the phone up to 3 mm from rest on each frame of the ring.
                        phone.position = phonePosition + Random.insideUnitSphere * 0.003f;
                    }

                    yield return null;
                }

                if (phone != null)
                {
                    phone.position = phonePosition;
                }

                yield return new WaitForSeconds(0.9f);
            }
        }

        void StopRinging()
        {
            if (ringRoutine != null)
            {
                StopCoroutine(ringRoutine);
            }

            ringRoutine = null;
            if (phoneSource != null)
            {
                // Stop also cuts off a ring already playing as a one-shot.
                phoneSource.Stop();
            }

            if (phone != null)
            {
                phone.position = phonePosition;
            }
        }

        /// <summary>
        /// Starts one explained line: the camera starts gliding from one point to another while
        /// looking at the subject, and the line starts playing together with it. The glide lasts
        /// as long as the line is expected to take. Wait for it with WaitLine().
        /// </summary>
        void Line(Vector3 from, Vector3 to, Vector3 look, string text)
        {
            StopCameraMove();
            // For "Then check it against this terminal." (36 characters): 36 / 42 ≈ 0.86 s of
            // typing plus a 1.2 s hold, so the drift runs for about 2.06 s.
            var seconds = EstimatedSeconds(text);
            cameraRoutine = StartCoroutine(Drift(from, to, look, seconds));
            lineRoutine = StartCoroutine(Say(text));
        }

        IEnumerator WaitLine()
        {
            // Yielding a Coroutine handle waits until that coroutine ends.
            yield return lineRoutine;
        }

        IEnumerator Drift(Vector3 from, Vector3 to, Vector3 look, float seconds)
        {
            var startPosition = cameraTransform.position;
            var startRotation = cameraTransform.rotation;
            var t = 0f;
            var elapsed = 0f;
            while (t < 1f)
            {
                elapsed += Time.deltaTime;
                // Linear progress along the path in scaled time, with durations below 0.1 s
                // treated as 0.1 s; clicks that shorten the line do not shorten the drift.
                t = Mathf.Clamp01(elapsed / Mathf.Max(0.1f, seconds));
                var position = Vector3.Lerp(from, to, t);
                // Aims from the current path point at the subject on each frame, so the view turns
                // as the camera slides.
                var targetRotation = Quaternion.LookRotation(look - position);
                // Over the first 0.9 s the camera blends from its pose when the drift began onto
                // the path; at 0.45 s the smoothstepped blend is 0.5, halfway.
                var blend = Mathf.Clamp01(elapsed / 0.9f);
                blend = blend * blend * (3f - 2f * blend);
                cameraTransform.SetPositionAndRotation(Vector3.Lerp(startPosition, position, blend), Quaternion.Slerp(startRotation, targetRotation, blend));
                yield return null;
            }
        }

        static float EstimatedSeconds(string text)
        {
            // Typing time plus the reading hold; click skips are not counted.
            return text.Length / CharactersPerSecond + HoldSeconds(text);
        }

        static float HoldSeconds(string text)
        {
            // How long a fully shown line stays up for reading, longer for longer lines.
            return Mathf.Max(SkipHoldSeconds, text.Length * 0.018f);
        }

        IEnumerator Say(string text)
        {
            ShowSubtitle(true);
            // The name is set on every line, so each line shows its speaker.
            speakerText.text = Speaker;

            var visible = 0f;
            var shown = 0;
            speechText.text = string.Empty;

            while (shown < text.Length)
            {
                if (GameInput.ClickPressed)
                {
                    // A click reveals the rest of the line on this frame.
                    visible = text.Length;
                }

                visible += CharactersPerSecond * Time.deltaTime;
                // Whole letters due so far, capped at the line's length; visible only grows, so
                // target is never below shown.
                var target = Mathf.Min(text.Length, Mathf.FloorToInt(visible));
                if (target != shown)
                {
                    // A frame that jumped past more than a few letters is a click, so it is not
                    // voiced letter by letter.
                    if (target - shown <= 3)
                    {
                        for (var i = shown; i < target; i++)
                        {
                            directorVoice?.OnCharacter(text[i]);
                        }
                    }

                    shown = target;
                    speechText.text = text.Substring(0, shown);
                    // A tick on every even letter count when the newest letter is not a space;
                    // shown is at least 1 here, so the index is valid.
                    if (shown % 2 == 0 && text[shown - 1] != ' ')
                    {
                        voiceSource.PlayOneShot(tickClip, 0.35f);
                    }
                }

                yield return null;
            }

            // One frame passes before the hold, so the click that completed the line does not
            // also end it.
            yield return null;
            var hold = HoldSeconds(text);
            // The hold ends early on a click. For an empty string the typing loop is skipped and
            // only the 1.2 s hold runs.
            while (hold > 0f && !GameInput.ClickPressed)
            {
                hold -= Time.deltaTime;
                yield return null;
            }

            // One more frame after the hold, matching the pause before it, before the caller moves
            // on.
            yield return null;
        }

        void ShowSubtitle(bool visible)
        {
            if (speakerText != null)
            {
                speakerText.enabled = visible;
            }

            if (speechText != null)
            {
                speechText.enabled = visible;
                if (!visible)
                {
                    // Cleared on hide, so an old line does not flash when subtitles are shown
                    // again.
                    speechText.text = string.Empty;
                }
            }
        }

        void SetFade(float alpha)
        {
            fade.color = new Color(0f, 0f, 0f, alpha);
        }

        IEnumerator FadeTo(float target, float seconds)
        {
            // Starts from the current alpha, so a fade that was cut short resumes without a jump.
            var start = fade.color.a;
            var t = 0f;
            while (t < 1f)
            {
                // Unscaled time, with durations below 0.02 s treated as 0.02 s.
                t = Mathf.Min(1f, t + Time.unscaledDeltaTime / Mathf.Max(0.02f, seconds));
                SetFade(Mathf.Lerp(start, target, t));
                yield return null;
            }
        }

        void BuildInterface()
        {
            canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Draws above overlay canvases with a lower sorting order.
            canvas.sortingOrder = 900;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Scales evenly between the reference width and height when the aspect ratio differs.
            scaler.matchWidthOrHeight = 0.5f;

            var font = ScientistDialogueUI.LoadDialogueFont();

            // Letterbox bars and a dialogue strip.
            var top = RetroUI.CreateImage("BarTop", transform, Color.black);
            RetroUI.Place(top.rectTransform, 0f, 0.93f, 1f, 1f);
            var bottom = RetroUI.CreateImage("BarBottom", transform, new Color(0f, 0f, 0f, 0.88f));
            RetroUI.Place(bottom.rectTransform, 0f, 0f, 1f, 0.2f);

            speakerText = RetroUI.CreateText("Speaker", transform, font, 30, new Color(0.86f, 0.75f, 0.52f), TextAnchor.LowerLeft);
            RetroUI.Place(speakerText.rectTransform, 0.06f, 0.15f, 0.7f, 0.195f);
            speechText = RetroUI.CreateText("Speech", transform, font, 34, new Color(0.95f, 0.95f, 0.93f), TextAnchor.UpperLeft);
            RetroUI.Place(speechText.rectTransform, 0.06f, 0.01f, 0.94f, 0.15f);

            // Subtitles stay hidden until the phone is picked up.
            ShowSubtitle(false);

            skipText = RetroUI.CreateText("Skip", transform, font, 22, new Color(0.8f, 0.8f, 0.78f), TextAnchor.MiddleRight);
            RetroUI.Place(skipText.rectTransform, 0.6f, 0.94f, 0.975f, 0.99f);
            skipText.text = "Hold [SPACE] to skip";

            skipBar = RetroUI.CreateImage("SkipBar", transform, new Color(0.86f, 0.75f, 0.52f));
            RetroUI.Place(skipBar.rectTransform, 0.84f, 0.935f, 0.975f, 0.94f);
            // An Image needs a sprite for the Filled type to fill.
            skipBar.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 2f, 2f), Vector2.zero);
            skipBar.type = Image.Type.Filled;
            skipBar.fillMethod = Image.FillMethod.Horizontal;
            skipBar.fillAmount = 0f;

            // Created last, so the black fade draws over every other element of this canvas,
            // letterbox and skip prompt included.
            fade = RetroUI.CreateImage("Fade", transform, Color.black);
            RetroUI.Stretch(fade.rectTransform);
        }

        void SetupAudio()
        {
            voiceSource = gameObject.AddComponent<AudioSource>();
            voiceSource.playOnAwake = false;
            // Fully 2D, so voice, ticks and clicks play at the same level wherever the camera
            // goes.
            voiceSource.spatialBlend = 0f;

            var phoneObject = new GameObject("TutorialPhoneAudio");
            phoneObject.transform.SetParent(transform, false);
            phoneSource = phoneObject.AddComponent<AudioSource>();
            phoneSource.playOnAwake = false;
            // Mostly 3D, so the ring is heard from the phone's position, which Capture sets.
            phoneSource.spatialBlend = 0.7f;
            phoneSource.minDistance = 1.5f;
            phoneSource.maxDistance = 14f;

            tickClip = CreateTick();

            // The babble voice that goes with every subtitle.
            directorVoice = new VoiceBabble(voiceSource.gameObject, 84f, 0.4f, System.Environment.TickCount) { Volume = 0.3f };
            ringClip = CreateRing();
            clickClip = CreateClick();
            doorClip = CreateDoorThud();
        }

        void PlayOnce(AudioClip clip, float volume)
        {
            // Null clips are ignored.
            if (clip != null)
            {
                voiceSource.PlayOneShot(clip, volume);
            }
        }

        static AudioClip CreateTick()
        {
            // 0.02 s at 44.1 kHz is 882 mono samples.
            var length = Mathf.FloorToInt(44100 * 0.02f);
            var data = new float[length];
            for (var i = 0; i < length; i++)
            {
                var t = i / 44100f;
                // A 1250 Hz tone plus noise, decaying by exp(-260t) to about 0.006 by the clip's
                // end; the noise comes from Random.value, so each run differs.
                data[i] = (Mathf.Sin(1250f * 2f * Mathf.PI * t) * 0.5f + (Random.value * 2f - 1f) * 0.25f) * Mathf.Exp(-t * 260f);
            }

            var clip = AudioClip.Create("TutorialTick", length, 1, 44100, false);
            clip.SetData(data, 0);
            return clip;
        }

        static AudioClip CreateRing()
        {
            // 1.5 s, which sets the ring length RingPhone waits through.
            var length = Mathf.FloorToInt(44100 * 1.5f);
            var data = new float[length];
            for (var i = 0; i < length; i++)
            {
                var t = i / 44100f;
                // Two summed tones, peaking at 2 before the 0.25 gain.
                var tone = Mathf.Sin(880f * 2f * Mathf.PI * t) + Mathf.Sin(1040f * 2f * Mathf.PI * t);
                // Gated at 20 Hz: 25 ms at full level, then 25 ms at 0.2.
                var cadence = Mathf.Sin(20f * 2f * Mathf.PI * t) > 0f ? 1f : 0.2f;
                // 25 ms linear ramps at both ends.
                var envelope = Mathf.Clamp01(t * 40f) * Mathf.Clamp01((1.5f - t) * 40f);
                data[i] = tone * 0.25f * cadence * envelope;
            }

            var clip = AudioClip.Create("TutorialPhoneRing", length, 1, 44100, false);
            clip.SetData(data, 0);
            return clip;
        }

        static AudioClip CreateClick()
        {
            // 0.12 s is 5292 samples.
            var length = Mathf.FloorToInt(44100 * 0.12f);
            var data = new float[length];
            for (var i = 0; i < length; i++)
            {
                var t = i / 44100f;
                // A 300 Hz tone plus noise, decaying by exp(-50t) to about 0.0025 by the end.
                data[i] = (Mathf.Sin(300f * 2f * Mathf.PI * t) * 0.5f + (Random.value * 2f - 1f) * 0.4f) * Mathf.Exp(-t * 50f);
            }

            var clip = AudioClip.Create("TutorialClick", length, 1, 44100, false);
            clip.SetData(data, 0);
            return clip;
        }

        static AudioClip CreateDoorThud()
        {
            // 0.4 s is 17640 samples.
            var length = Mathf.FloorToInt(44100 * 0.4f);
            var data = new float[length];
            for (var i = 0; i < length; i++)
            {
                var t = i / 44100f;
                // A 75 Hz tone plus light noise, decaying by exp(-12t) to about 0.008 by the end.
                data[i] = (Mathf.Sin(75f * 2f * Mathf.PI * t) * 0.8f + (Random.value * 2f - 1f) * 0.18f) * Mathf.Exp(-t * 12f);
            }

            var clip = AudioClip.Create("TutorialDoor", length, 1, 44100, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
