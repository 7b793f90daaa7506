/*
 * Gathers keyboard, mouse and gamepad input into a static per-frame cache and runs the game's
 * top-level state machine. A hidden, persistent Runner object calls GameInput.Refresh early in
 * every frame. Refresh reads the current gamepad, applies deadzones and curves, updates sprint,
 * crouch and menu-navigation state, tracks which device was used last and ends timed rumble. Every
 * property that reads cached values also calls Refresh, so callers see the same values for the
 * whole frame. GameManager is a single scene instance that boots TimeManager and DayManager,
 * follows their shift events and maps each GameState to a time scale and an audio pause. GameInput
 * asks GameManager.IsGameplayInputAllowed whether a B press counts as crouch.
 */
using System;
using UnityEngine;
using Project.Data;
using Project.Interaction;
using Project.Scientist;

namespace Project.Core
{
    /// <summary>Cihaz-farkındalıklı giriş. Kullanıcı son hangi aygıtı kullandıysa
    /// arayüz ve ipuçları ona göre değişir.</summary>
    public static class GameInput {
    /// <summary>
    /// Both values are in normalized stick and trigger units. A trigger counts as pressed at 0.35
    /// of its travel in both Pressed and Held.
    /// </summary>
    const float StickDeadzone = 0.15f, TriggerThreshold = 0.35f;
    /// <summary>
    /// Look speed is multiplied by the GamepadLook setting and by scaled frame time, and vertical
    /// look runs at 72% of horizontal. Cursor speed is in units per second of unscaled time.
    /// </summary>
    const float StickLookUnitsPerSecond = 95f, StickLookVerticalScale = 0.72f,
                StickCursorUnitsPerSecond = 300f;
    /// <summary>
    /// A held navigation direction fires once, fires again after 0.38 s, then fires every 0.11 s.
    /// </summary>
    const float NavRepeatDelay = 0.38f, NavRepeatInterval = 0.11f;

    /// <summary>
    /// The very early execution order makes Refresh run before ordinary scripts' Update, so
    /// edge-driven state such as the sprint toggle is settled before anyone reads it.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    sealed class Runner : MonoBehaviour {
        /// <summary>
        /// Runs automatically after the first scene loads. The object is hidden and survives scene
        /// changes, so one Runner drives Refresh for the whole session.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(
            UnityEngine.RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Create() {
            var go = new GameObject("GameInput") {
                hideFlags = HideFlags.HideAndDontSave
            };
            DontDestroyOnLoad(go);
            go.AddComponent<Runner>();
            // Unity titreşim akışını geri açar.
            UnityEngine.InputSystem.InputSystem.ResumeHaptics();
        }

        /// <summary>
        /// Refresh is needed here even when nothing reads input this frame, because it also ends
        /// expired rumble and keeps the navigation repeat state current.
        /// </summary>
        void Update() { Refresh(); }
        /// <summary>
        /// Losing focus or quitting silences the motors so the pad does not keep vibrating.
        /// </summary>
        void OnApplicationFocus(bool focus) { if (!focus) StopRumble(); }
        void OnApplicationQuit() { StopRumble(); }
    }

    public enum PadButton {
        South, East, West, North,
        LeftShoulder, RightShoulder,
        LeftTrigger, RightTrigger,
        LeftStick, RightStick,
        Start, Select,
        DpadUp, DpadDown, DpadLeft, DpadRight
    }

    // ---------------- Durum ---------------- //

    static int cachedFrame = -1;
    /// <summary>
    /// Re-read from Gamepad.current on each refresh and may be null.
    /// </summary>
    static UnityEngine.InputSystem.Gamepad pad;
    static Vector2 move, padLook, padCursor;
    static float padScroll;
    /// <summary>
    /// Flips on each L3 press and is cleared whenever the left stick is pushed forward less than
    /// 0.3.
    /// </summary>
    static bool sprintToggled;
    /// <summary>
    /// Follows the last device that showed activity. lastPadUseTime feeds the 120 s idle check in
    /// Rumble.
    /// </summary>
    static bool usingGamepad;
    static float lastPadUseTime = -999f;
    // B, oynanış sırasında basıldıysa çömelme sayılır; menü kapatma basışı sayılmaz.
    static bool crouchPressInGameplay;

    public static bool UsingGamepad { get { Refresh(); return usingGamepad; } }
    public static UnityEngine.InputSystem.Gamepad Pad { get { Refresh(); return pad; } }

    /// <summary>Birleşik hareket: klavye WASD/Ok tuşları + sol çubuk. [-1,1]</summary>
    public static Vector2 Move { get { Refresh(); return move; } }

    /// <summary>Sağ çubuk bakışı (frame başına).</summary>
    public static Vector2 PadLook { get { Refresh(); return padLook; } }

    // ---------------- Eylemler ---------------- //
    // Eylemler hem klavye/fare hem gamepad'den okunur.

    public static bool JumpPressed =>
        Input.GetKeyDown(KeyCode.Space) || Pressed(PadButton.South);

    /// <summary>
    /// Gamepad crouch counts only while B is held and only if that press began in plain gameplay.
    /// Keyboard Ctrl or C always counts.
    /// </summary>
    public static bool CrouchHeld {
        get {
            Refresh();
            return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.C)
                || (crouchPressInGameplay && Held(PadButton.East));
        }
    }
    public static bool ReloadPressed =>
        Input.GetKeyDown(KeyCode.R) || Pressed(PadButton.North);
    public static bool FirePressed =>
        Input.GetMouseButtonDown(0) || Pressed(PadButton.RightTrigger);
    public static bool FireHeld =>
        Input.GetMouseButton(0) || Held(PadButton.RightTrigger);

    /// <summary>L3 ile açılır; sol çubuk ileri tutulduğu sürece açık kalır.</summary>
    public static bool PadSprint { get { Refresh(); return sprintToggled || Held(PadButton.LeftStick); } }
    /// <summary>RS basılıyken zoom.</summary>
    public static bool PadZoomHeld => Held(PadButton.RightStick);
    /// <summary>Etkileşim: X (Square).</summary>
    public static bool PadInteractPressed => Pressed(PadButton.West);
    public static bool PadInteractHeld => Held(PadButton.West);
    public static bool PadAltPressed => Pressed(PadButton.LeftTrigger);
    public static bool PadAltHeld => Held(PadButton.LeftTrigger);
    public static bool PadDropPressed => Pressed(PadButton.DpadDown);
    public static bool PadSmokePressed => Pressed(PadButton.DpadUp);
    public static bool PadPausePressed => Pressed(PadButton.Start);

    /// <summary>Cutscene atlama: Select veya South basılı tutulur.</summary>
    public static bool PadSkipHeld =>
        Held(PadButton.Select) || Held(PadButton.South);

    /// <summary>Ekipman slotu: fare tekerleği ±, LB/RB (L1/R1) önceki/sonraki,
    /// D-pad ←/→ aynı iş. +1 = ileri, -1 = geri.</summary>
    public static int SlotStep {
        get {
            // The scroll wheel wins over buttons. Wheel up yields -1 and wheel down yields +1,
            // with a 0.05 dead band.
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll > 0.05f) return -1;
            if (scroll < -0.05f) return 1;
            // The left side is checked before the right, so pressing LB and RB in the same frame
            // gives -1.
            if (Pressed(PadButton.LeftShoulder) || Pressed(PadButton.DpadLeft)) return -1;
            if (Pressed(PadButton.RightShoulder) || Pressed(PadButton.DpadRight)) return 1;
            return 0;
        }
    }

    /// <summary>Geri: Esc + B(Circle).</summary>
    public static bool BackPressed =>
        Input.GetKeyDown(KeyCode.Escape) || Pressed(PadButton.East);

    /// <summary>Kapatma: Esc + E + B(Circle) + X(Square).</summary>
    public static bool ClosePressed =>
        Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.E)
        || Pressed(PadButton.East) || Pressed(PadButton.West);

    /// <summary>Onay: Enter/Keypad Enter/Space + A(Cross).</summary>
    public static bool ConfirmPressed =>
        Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)
        || Input.GetKeyDown(KeyCode.Space) || Pressed(PadButton.South);

    /// <summary>Terminal/panel "kullan-tıkla": LMB + A + RT.</summary>
    public static bool ClickPressed =>
        Input.GetMouseButtonDown(0) || Pressed(PadButton.South) || Pressed(PadButton.RightTrigger);

    /// <summary>"Herhangi bir tuş": klavye ya da gamepad'de bu frame basılan tuş.</summary>
    public static bool AnyPressed {
        get {
            // Checks legacy keyboard and mouse keys first, then every button control on the
            // current pad for a press this frame.
            if (Input.anyKeyDown) return true;
            var pad = Pad;
            if (pad != null) {
                foreach (var control in pad.allControls)
                    if (control is UnityEngine.InputSystem.Controls.ButtonControl button
                        && button.wasPressedThisFrame)
                        return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Set by UpdateNavigation and zero on every frame where no step fires.
    /// </summary>
    public static Vector2Int PadNavigate {
        get { Refresh(); return navStep; }
    }
    /// <summary>UI imleci: iki çubuktan güçlü olanı, frame başına birim.</summary>
    public static Vector2 PadCursor { get { Refresh(); return padCursor; } }
    /// <summary>Sağ çubukla kaydırma, frame başına.</summary>
    public static float PadScroll { get { Refresh(); return padScroll; } }

    // ---------------- Buton sorgulama ---------------- //

    public static bool Pressed(PadButton button) {
        var gamepad = Pad;
        if (gamepad == null) return false;
        // Triggers are analog, so a press is the frame the value crosses 0.35 upward. For example,
        // 0.2 last frame and 0.5 now gives true, while 0.5 last frame and 0.9 now gives false.
        if (button == PadButton.LeftTrigger)
            return gamepad.leftTrigger.ReadValue() >= TriggerThreshold
                && gamepad.leftTrigger.ReadValueFromPreviousFrame() < TriggerThreshold;
        if (button == PadButton.RightTrigger)
            return gamepad.rightTrigger.ReadValue() >= TriggerThreshold
                && gamepad.rightTrigger.ReadValueFromPreviousFrame() < TriggerThreshold;
        // All other buttons use the Input System's own edge detection.
        return Control(gamepad, button).wasPressedThisFrame;
    }

    public static bool Held(PadButton button) {
        var gamepad = Pad;
        if (gamepad == null) return false;
        if (button == PadButton.LeftTrigger) return gamepad.leftTrigger.ReadValue() >= TriggerThreshold;
        if (button == PadButton.RightTrigger) return gamepad.rightTrigger.ReadValue() >= TriggerThreshold;
        return Control(gamepad, button).isPressed;
    }

    /// <summary>
    /// Callers must handle LeftTrigger and RightTrigger before calling this, because the default
    /// branch maps any unlisted value to D-pad right.
    /// </summary>
    static UnityEngine.InputSystem.Controls.ButtonControl Control(
        UnityEngine.InputSystem.Gamepad gamepad, PadButton button) {
        switch (button) {
            case PadButton.South: return gamepad.buttonSouth;
            case PadButton.East: return gamepad.buttonEast;
            case PadButton.West: return gamepad.buttonWest;
            case PadButton.North: return gamepad.buttonNorth;
            case PadButton.LeftShoulder: return gamepad.leftShoulder;
            case PadButton.RightShoulder: return gamepad.rightShoulder;
            case PadButton.LeftStick: return gamepad.leftStickButton;
            case PadButton.RightStick: return gamepad.rightStickButton;
            case PadButton.Start: return gamepad.startButton;
            case PadButton.Select: return gamepad.selectButton;
            case PadButton.DpadUp: return gamepad.dpad.up;
            case PadButton.DpadDown: return gamepad.dpad.down;
            case PadButton.DpadLeft: return gamepad.dpad.left;
            default: return gamepad.dpad.right;
        }
    }

    // ---------------- Aygıt-farkındalı ipucu / ikon ---------------- //

    public static string Label(PadButton button) {
        // PlayStation-style names are used only when the current pad is a DualShock-family device.
        // Any other pad, or no pad, gets Xbox-style names.
        bool ps = Pad is UnityEngine.InputSystem.DualShock.DualShockGamepad;
        switch (button) {
            case PadButton.South: return ps ? "CROSS" : "A";
            case PadButton.East: return ps ? "CIRCLE" : "B";
            case PadButton.West: return ps ? "SQUARE" : "X";
            case PadButton.North: return ps ? "TRIANGLE" : "Y";
            case PadButton.LeftShoulder: return ps ? "L1" : "LB";
            case PadButton.RightShoulder: return ps ? "R1" : "RB";
            case PadButton.LeftTrigger: return ps ? "L2" : "LT";
            case PadButton.RightTrigger: return ps ? "R2" : "RT";
            case PadButton.LeftStick: return ps ? "L3" : "LS";
            case PadButton.RightStick: return ps ? "R3" : "RS";
            case PadButton.Start: return ps ? "OPTIONS" : "START";
            case PadButton.Select: return ps ? "SHARE" : "VIEW";
            case PadButton.DpadUp: return "D-PAD UP";
            case PadButton.DpadDown: return "D-PAD DOWN";
            case PadButton.DpadLeft: return "D-PAD LEFT";
            default: return "D-PAD RIGHT";
        }
    }

    /// <summary>
    /// Returns the pad label while the gamepad is the last-used device, and the given keyboard text
    /// otherwise.
    /// </summary>
    public static string Hint(string keyboard, PadButton button) =>
        UsingGamepad ? Label(button) : keyboard;

    /// <summary>Etkileşim tuşunun etkin aygıta göre etiketi.</summary>
    public static string InteractKey => Hint("E", PadButton.West);

    /// <summary>
    /// Rewrites keyboard prompts only while the pad is active and returns empty or null prompts
    /// unchanged. With an Xbox-style pad, "E - Open" becomes "X - Open", "Hold E - Pull" becomes
    /// "Hold X - Pull", a later "   E - " segment is swapped the same way, and "Left Click" becomes
    /// "RT".
    /// </summary>
    public static string Prompt(string prompt) {
        if (string.IsNullOrEmpty(prompt) || !UsingGamepad) return prompt;
        string west = Label(PadButton.West);
        prompt = prompt.Replace("Hold E - ", $"Hold {west} - ");
        // Substring(1) drops only the leading E and keeps the " - " separator.
        if (prompt.StartsWith("E - ")) prompt = west + prompt.Substring(1);
        prompt = prompt.Replace("   E - ", $"   {west} - ");
        prompt = prompt.Replace("Left Click", Label(PadButton.RightTrigger));
        return prompt;
    }

    // ---------------- Titreşim ---------------- //

    static float rumbleUntil;

    /// <summary>
    /// Does nothing without a pad, with vibration off in settings, or when the pad has been idle
    /// for over 120 s of unscaled time. The new speeds replace the old ones at once. The stop time
    /// only moves later, so a short pulse during a long one does not cut the long one short.
    /// </summary>
    public static void Rumble(float low, float high, float seconds) {
        var gamepad = Pad;
        if (gamepad == null || !Project.UI.GameSettings.Vibration
            || Time.unscaledTime - lastPadUseTime > 120f) return;
        gamepad.SetMotorSpeeds(Mathf.Clamp01(low), Mathf.Clamp01(high));
        rumbleUntil = Mathf.Max(rumbleUntil, Time.unscaledTime + seconds);
    }

    /// <summary>
    /// Clears the timer and zeroes the motors on the current gamepad.
    /// </summary>
    public static void StopRumble() {
        rumbleUntil = 0f;
        UnityEngine.InputSystem.Gamepad.current?.SetMotorSpeeds(0, 0);
    }

    // ---------------- Frame toplama ---------------- //

    static void Refresh() {
        // Runs at most once per frame. Without this guard, the L3 toggle and the navigation repeat
        // would advance once for every property read.
        if (cachedFrame == Time.frameCount) return;
        cachedFrame = Time.frameCount;
        pad = UnityEngine.InputSystem.Gamepad.current;
        // Unscaled delta keeps the cursor and scrolling moving while Time.timeScale is 0.
        float dt = Time.unscaledDeltaTime;

        Vector2 keyboard = Vector2.zero;
        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) keyboard.x += 1;
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) keyboard.x -= 1;
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) keyboard.y += 1;
        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) keyboard.y -= 1;

        Vector2 left = Vector2.zero, right = Vector2.zero;
        if (pad != null) {
            left = Deadzone(pad.leftStick.ReadValue());
            right = Deadzone(pad.rightStick.ReadValue());
        }
        // Keyboard and left stick are added, then clamped to length 1. For example, diagonal WASD
        // (1,1) becomes about (0.707,0.707).
        move = Vector2.ClampMagnitude(keyboard + left, 1f);

        // Radyal eğri: merkeze yakın daha hassas kontrol. Yön korunur.
        Vector2 curvedRight = right.sqrMagnitude > 0f
            ? right.normalized * Mathf.Pow(right.magnitude, 1.7f)
            : Vector2.zero;
        // Look uses scaled Time.deltaTime, so it is zero while time is frozen. For example, a half
        // deflection after the deadzone curves to 0.5^1.7 ≈ 0.31, which is then multiplied by 95
        // and the setting.
        float lookScale = StickLookUnitsPerSecond
                          * Project.UI.GameSettings.GamepadLook * Time.deltaTime;
        padLook = new Vector2(curvedRight.x * lookScale,
                              curvedRight.y * lookScale
                              * StickLookVerticalScale);
        // The cursor follows whichever stick is deflected more, and the left stick wins a tie.
        Vector2 cursorInput = left.sqrMagnitude >= right.sqrMagnitude ? left : right;
        // At full deflection and 60 fps, this is about 300 × 0.0167 ≈ 5 units per frame.
        padCursor = cursorInput * (StickCursorUnitsPerSecond * dt);
        // Scrolls four units per second at full vertical deflection of the right stick.
        padScroll = right.y * 4f * dt;

        // The crouch flag is decided once, on the frame B goes down, and is cleared on release. A
        // B press that closes a terminal, card or dialogue this frame therefore never turns into
        // crouch while held.
        if (pad == null || !pad.buttonEast.isPressed) crouchPressInGameplay = false;
        else if (pad.buttonEast.wasPressedThisFrame) crouchPressInGameplay = IsPlainGameplay();
        // Because the toggle runs before the reset, an L3 press with the stick below 0.3 forward
        // leaves sprint off.
        if (pad != null && pad.leftStickButton.wasPressedThisFrame) sprintToggled = !sprintToggled;
        if (left.y < 0.3f) sprintToggled = false;

        // Both helpers take the deadzoned sticks computed above.
        UpdateNavigation(pad, left);
        UpdateActiveDevice(left, right);

        // Ending rumble here relies on Refresh running every frame, which the Runner ensures.
        if (rumbleUntil > 0f && Time.unscaledTime >= rumbleUntil) StopRumble();
    }

    /// <summary>
    /// True only when gameplay input is allowed and no terminal, ID card or dialogue is open or was
    /// closed this frame.
    /// </summary>
    static bool IsPlainGameplay() =>
        GameManager.IsGameplayInputAllowed
        && !SecurityTerminal.IsAnyAccessing && !SecurityTerminal.JustClosedThisFrame
        && !IDCardPhysical.IsAnyInspecting && !IDCardPhysical.JustClosedThisFrame
        && !ScientistDialogueUI.IsOpen && !ScientistDialogueUI.JustClosedThisFrame;

    /// <summary>
    /// Magnitudes under 0.15 become zero. The rest is rescaled so output starts near 0 just past
    /// the edge and reaches 1 at full tilt. For example, 0.5 gives (0.5−0.15)/0.85 ≈ 0.41 in the
    /// same direction.
    /// </summary>
    static Vector2 Deadzone(Vector2 v) {
        float mag = v.magnitude;
        if (mag < StickDeadzone) return Vector2.zero;
        float rescaled = Mathf.Clamp01((mag - StickDeadzone) / (1f - StickDeadzone));
        return v / mag * rescaled;        // yön korunur
    }

    static Vector2Int navStep, lastNavDirection;
    static float nextNavRepeat;

    /// <summary>
    /// navStep is cleared each frame and set only on frames where a step fires.
    /// </summary>
    static void UpdateNavigation(UnityEngine.InputSystem.Gamepad gamepad, Vector2 leftStick) {
        navStep = Vector2Int.zero;
        if (gamepad == null) { lastNavDirection = Vector2Int.zero; return; }
        Vector2Int dir = Vector2Int.zero;
        // A stick counts as a direction past 0.6 after the deadzone, and the D-pad counts as soon
        // as it is pressed.
        bool up = gamepad.dpad.up.isPressed || leftStick.y > 0.6f;
        bool down = gamepad.dpad.down.isPressed || leftStick.y < -0.6f;
        bool left = gamepad.dpad.left.isPressed || leftStick.x < -0.6f;
        bool right = gamepad.dpad.right.isPressed || leftStick.x > 0.6f;
        // Only one axis is reported, with priority up, down, left, right. Up maps to y = -1 and
        // down to y = +1.
        if (up) dir.y = -1; else if (down) dir.y = 1;
        else if (left) dir.x = -1; else if (right) dir.x = 1;
        if (dir == Vector2Int.zero) { lastNavDirection = Vector2Int.zero; return; }
        // A new direction steps at once and arms the 0.38 s delay. Holding the same direction
        // steps again when that delay expires, then every 0.11 s.
        if (dir != lastNavDirection) {
            navStep = dir; lastNavDirection = dir;
            nextNavRepeat = Time.unscaledTime + NavRepeatDelay;
        } else if (Time.unscaledTime >= nextNavRepeat) {
            navStep = dir;
            nextNavRepeat = Time.unscaledTime + NavRepeatInterval;
        }
    }

    // ---------------- Son giriş aygıtı takibi ---------------- //
    // Gamepad'in varlığı tek başına klavye/fare ipuçlarını bastırmaz;
    // en son kullanılan aygıt geçerlidir.

    static void UpdateActiveDevice(Vector2 leftStick, Vector2 rightStick) {
        // With no pad connected, keyboard hints are forced.
        if (pad != null) {
            // A squared magnitude of 0.09 is a 0.3 stick deflection after the deadzone. The D-pad
            // check covers any held direction.
            bool padActivity = leftStick.sqrMagnitude > 0.09f
                || rightStick.sqrMagnitude > 0.09f
                || pad.leftTrigger.ReadValue() > 0.3f || pad.rightTrigger.ReadValue() > 0.3f
                || pad.buttonSouth.isPressed || pad.buttonEast.isPressed
                || pad.buttonWest.isPressed || pad.buttonNorth.isPressed
                || pad.startButton.isPressed || pad.selectButton.isPressed
                || pad.leftShoulder.isPressed || pad.rightShoulder.isPressed
                || pad.dpad.ReadValue().sqrMagnitude > 0.1f;
            // Pad activity wins for the frame and skips the keyboard and mouse check, so holding
            // any pad input keeps pad hints showing.
            if (padActivity) { usingGamepad = true; lastPadUseTime = Time.unscaledTime; return; }
        } else { usingGamepad = false; return; }

        var kb = UnityEngine.InputSystem.Keyboard.current;
        var mouse = UnityEngine.InputSystem.Mouse.current;
        bool kbActivity = kb != null && kb.anyKey.wasPressedThisFrame;
        // The mouse counts only on a click or a movement of more than 8 units in one frame, so
        // small jitter does not switch the hints back.
        bool mouseActivity = mouse != null && (mouse.leftButton.wasPressedThisFrame
                                               || mouse.rightButton.wasPressedThisFrame
                                               || mouse.delta.ReadValue().sqrMagnitude > 8f * 8f);
        // With no activity on either side, the previous device stays active.
        if (kbActivity || mouseActivity) usingGamepad = false;
    }
}

    /// <summary>
    /// Oyunun genel akışını yönetir: durum geçişleri, vardiya başlangıcı/bitişi,
    /// duraklatma ve oyun sonu.
    /// </summary>
    [DisallowMultipleComponent]
    public class GameManager : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private ShiftConfigSO shiftConfig;

        [Header("Subsystem References")]
        [SerializeField] private DayManager dayManager;
        [SerializeField] private TimeManager timeManager;

        [Header("Runtime Options")]
        [Tooltip("Sandbox testlerinde sahne başlar başlamaz vardiyayı otomatik başlatır.")]
        [SerializeField] private bool autoStartOnPlay = true;

        /// <summary>
        /// Captured by PauseGame and restored by ResumeGame. PauseGame only runs from ShiftActive.
        /// </summary>
        private GameState currentState;
        private GameState stateBeforePause;

        /// <summary>
        /// Set by the first instance to wake and cleared in OnDestroy.
        /// </summary>
        public static GameManager Instance { get; private set; }
        /// <summary>Oyun şu an Cutscene durumunda mı?</summary>
        public static bool IsCutscene =>
            Instance != null && Instance.CurrentState == GameState.Cutscene;

        /// <summary>Oynanış girdisi yalnızca vardiya aktifken (ya da yönetici yokken)
        /// ve debug paneli kapalıyken kabul edilir.</summary>
        public static bool IsGameplayInputAllowed => (Instance == null
            || Instance.CurrentState == GameState.ShiftActive) && !DebugPanel.IsOpen;

        /// <summary>
        /// Raised with (old, new) after the time scale and audio pause are applied.
        /// </summary>
        public event Action<GameState, GameState> OnGameStateChanged;
        public GameState CurrentState => currentState;
        public DayManager DayManager => dayManager;
        public TimeManager TimeManager => timeManager;
        public ShiftConfigSO ShiftConfig => shiftConfig;

        private void Awake()
        {
            // An extra instance destroys its whole GameObject and returns before registering.
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;

            // Kayıt ve kampanya yöneticileri sahnede yoksa buraya eklenir.
            if (UnityEngine.Object.FindFirstObjectByType<Save.SaveManager>() == null)
                gameObject.AddComponent<Save.SaveManager>();
            if (UnityEngine.Object.FindFirstObjectByType<Campaign.CampaignManager>() == null)
                gameObject.AddComponent<Campaign.CampaignManager>();
        }

        private void Start()
        {
            // With autoStartOnPlay off, some other code must call Initialize to boot the game.
            if (autoStartOnPlay) Initialize();
        }

        private void OnDestroy()
        {
            // Unsubscribes so DayManager events do not call into a destroyed manager.
            UnbindEvents();

            if (Instance == this)
            {
                // Restores normal time in case destruction happens while time is frozen.
                Time.timeScale = 1f;
                Instance = null;
            }
        }

        public void Initialize()
        {
            // Entering Initializing first keeps time scale at 1 during boot.
            ChangeState(GameState.Initializing);

            if (timeManager == null) timeManager = GetComponentInChildren<TimeManager>();
            if (dayManager == null) dayManager = GetComponentInChildren<DayManager>();

            // If either reference is missing, boot stops in Initializing with no events bound.
            if (timeManager == null || dayManager == null)
            {
                Debug.LogError("[GameManager] TimeManager veya DayManager referansı eksik! Boot durduruldu.");
                return;
            }

            // TimeManager is initialized before DayManager, which receives it.
            timeManager.Initialize(shiftConfig);
            dayManager.Initialize(shiftConfig, timeManager);

            // Events are bound before StartDay and StartShift, so the ShiftStarted event can move
            // the state to ShiftActive.
            BindEvents();

            // Falls back to day 1 when there is no config.
            int startingDay = shiftConfig != null ? shiftConfig.DefaultStartingDay : 1;
            dayManager.StartDay(startingDay);
            // If the tutorial takes over, it receives the StartShift callback to run later and the
            // game waits in Cutscene, which keeps time running. Otherwise the shift starts now.
            if (Tutorial.TutorialSequence.TryBegin(() => dayManager.StartShift()))
            {
                ChangeState(GameState.Cutscene);
                return;
            }
            dayManager.StartShift();
        }

        private void BindEvents()
        {
            // Unbinding first keeps repeated Initialize calls from subscribing twice.
            UnbindEvents();
            if (dayManager != null)
            {
                dayManager.OnShiftStarted += HandleShiftStarted;
                dayManager.OnShiftEnded += HandleShiftEnded;
            }
        }

        private void UnbindEvents()
        {
            if (dayManager != null)
            {
                dayManager.OnShiftStarted -= HandleShiftStarted;
                dayManager.OnShiftEnded -= HandleShiftEnded;
            }
        }

        public void ChangeState(GameState newState)
        {
            // A same-state call does nothing, so no event fires and the time scale is untouched.
            if (currentState == newState) return;

            GameState oldState = currentState;
            currentState = newState;

            // Only ShiftActive, Initializing, MainMenu and Cutscene run at time scale 1, and every
            // other state, such as Paused, ShiftEnded or GameOver, freezes time at 0. Audio pauses
            // only in Paused.
            Time.timeScale = IsWorldRunning(newState) ? 1f : 0f;
            AudioListener.pause = newState == GameState.Paused;

            OnGameStateChanged?.Invoke(oldState, newState);
        }

        private static bool IsWorldRunning(GameState state) =>
            state == GameState.ShiftActive
            || state == GameState.Initializing
            || state == GameState.MainMenu
            || state == GameState.Cutscene;

        private void HandleShiftStarted(int day)
        {
            // After GameOver, shift events no longer change the state.
            if (currentState == GameState.GameOver) return;
            ChangeState(GameState.ShiftActive);
        }

        private void HandleShiftEnded(int day)
        {
            if (currentState == GameState.GameOver) return;
            ChangeState(GameState.ShiftEnded);
        }

        // ---------------- Pause ---------------- //

        public void TogglePause()
        {
            // Only ShiftActive and Paused react, and the toggle is ignored in any other state.
            if (currentState == GameState.Paused) ResumeGame();
            else if (currentState == GameState.ShiftActive) PauseGame();
        }

        public void PauseGame()
        {
            if (currentState != GameState.ShiftActive) return;
            stateBeforePause = currentState;
            // The TimeManager clock is paused in addition to setting Time.timeScale.
            timeManager.PauseTime();
            ChangeState(GameState.Paused);
        }

        public void ResumeGame()
        {
            if (currentState != GameState.Paused) return;
            // Restores the saved state first, then restarts the shift clock only if that state is
            // ShiftActive.
            ChangeState(stateBeforePause);
            if (currentState == GameState.ShiftActive) timeManager.ResumeTime();
        }

        // ---------------- Manuel kontrol ---------------- //

        public void EndShift()
        {
            // The shift ends through DayManager, whose OnShiftEnded event moves the state to
            // ShiftEnded.
            if (dayManager != null) dayManager.EndCurrentShift();
        }

        public void TriggerGameOver(string reason)
        {
            // Repeat calls are ignored, so only the first reason is logged.
            if (currentState == GameState.GameOver) return;
            Debug.LogWarning($"[GameManager] GAME OVER tetiklendi. Sebep: {reason}");
            // Stops the shift clock before the state change freezes time.
            if (timeManager != null) timeManager.PauseTime();
            ChangeState(GameState.GameOver);
        }
    }
}
