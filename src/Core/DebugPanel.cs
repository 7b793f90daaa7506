/*
 * A runtime debug window that opens with F3 or a gamepad chord. While open it draws, through
 * Unity's immediate-mode GUI, a tab row, a one-line status summary and one scrollable tab of
 * controls. Those controls read and write live manager singletons and static debug flags. Update
 * only flips the static IsOpen flag. OnGUI always draws the toast and the optional truth overlay,
 * then, if the panel is open, scales the GUI matrix and hands off to DrawWindow, which picks the
 * tab body by index. Every widget returns its new value each frame, so each slider or toggle line
 * assigns straight back into the value it shows. Managers are fetched and null-checked on every
 * GUI call, so a tab shows a short message or skips controls when a system is absent.
 */
using System.Collections.Generic;
using UnityEngine;
using Project.Player;
using Project.Creature;
using Project.Checkpoint;
using Project.Inventory;
using Project.Tasks;
using Project.Save;
using Project.NPC;
using Project.Data;
using Project.Campaign;
using Project.Skinwalker;

namespace Project.Core
{
    /// <summary>
    /// F3 / Back+Y runtime debug panel. One window, nine tabs, everything the playtest wants to poke:
    /// survival numbers, time flow, money, item stock, creature spawning,
    /// the booth/door state, tasks, upgrades, saving and campaign endings.
    /// </summary>
    public sealed class DebugPanel : MonoBehaviour
    {
        /// <summary>
        /// The index in this array is the tab number that the switch in DrawWindow matches, so
        /// reordering the labels means changing the switch too. With five tabs per row, the nine
        /// labels lay out as one row of five and one row of four.
        /// </summary>
        static readonly string[] Tabs =
        {
            "PLAYER", "TIME", "ECONOMY", "ITEMS", "THREATS", "CHECKPOINT", "TASKS", "UPGRADES", "CAMPAIGN"
        };

        /// <summary>
        /// Static, so other code can ask whether the panel is open without holding a reference.
        /// Only this class writes it, and it survives scene loads, which is why the reload and
        /// ending buttons clear it explicitly.
        /// </summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Index into Tabs, 0 to 8. The switch has no default, so any other value would draw no tab
        /// body.
        /// </summary>
        int tab;
        /// <summary>
        /// Scroll offset of the tab body. It is reset to zero whenever a tab is picked, so a new
        /// tab starts at its top.
        /// </summary>
        Vector2 scroll;

        /// <summary>
        /// The styles are built lazily by EnsureStyles because GUI.skin can only be read inside
        /// OnGUI. A null header stands for all four styles being unbuilt.
        /// </summary>
        GUIStyle header;
        GUIStyle label;
        GUIStyle small;
        GUIStyle button;

        /// <summary>
        /// Set from the CHECKPOINT tab. The overlay is drawn in OnGUI before the IsOpen check, so
        /// it stays visible after the panel is closed.
        /// </summary>
        bool showTruth;
        /// <summary>
        /// Position and size in 1080p design units, because the window is drawn under the scaled
        /// GUI matrix. GUILayout.Window returns the dragged rect, which is stored back here each
        /// frame.
        /// </summary>
        Rect window = new Rect(20f, 20f, 560f, 820f);
        /// <summary>
        /// Message shown by Toast. It stays on screen until Time.unscaledTime passes toastUntil.
        /// </summary>
        string toast;
        float toastUntil;

        void Update()
        {
            // GetKeyDown fires only on the frame the key goes down, so holding F3 toggles the
            // panel once. The gamepad path needs Select held at the same time as North reports a
            // press.
            if (Input.GetKeyDown(KeyCode.F3) || (GameInput.Held(GameInput.PadButton.Select) && GameInput.Pressed(GameInput.PadButton.North)))
            {
                IsOpen = !IsOpen;
            }
        }

        void OnDisable()
        {
            // Clears the static flag when the component is disabled or destroyed, so IsOpen cannot
            // stay true with no panel left to close it.
            IsOpen = false;
        }

        // ------------------------------------------------------------------ drawing

        void OnGUI()
        {
            // The overlay and the toast below are drawn in raw screen pixels, before the scale
            // matrix is applied.
            if (showTruth)
            {
                DrawTruthOverlay();
            }

            // The deadline is checked against unscaled time, so changing Time.timeScale from the
            // TIME tab neither stretches nor freezes the toast. EnsureStyles is needed here
            // because the panel may never have been opened, and the header style would then still
            // be null.
            if (!string.IsNullOrEmpty(toast) && Time.unscaledTime < toastUntil)
            {
                EnsureStyles();
                // A 600-pixel label centred horizontally, 120 pixels above the bottom edge.
                GUI.Label(new Rect(Screen.width * 0.5f - 300f, Screen.height - 120f, 600f, 30f), toast, header);
            }

            if (!IsOpen)
            {
                return;
            }

            EnsureStyles();
            // A more negative GUI.depth draws on top, which keeps the window above other OnGUI
            // output.
            GUI.depth = -2000;

            // Keep the panel's ~1080p-design proportions on high-resolution screens (4K).
            float scale = Mathf.Clamp(Screen.height / 1080f, 0.75f, 2f);
            Matrix4x4 saved = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(scale, scale, 1f));
            // Limits the height to the visible area in design units. At 2160p, 2160/2 − 40 = 1040,
            // so 820 is kept. At 720p the scale is 0.75, so 720/0.75 − 40 = 920.
            window.height = Mathf.Min(window.height, Screen.height / scale - 40f);

            // The id 91731 must not clash with any other GUI window id in the scene. The returned
            // rect carries the drag movement into the next frame.
            window = GUILayout.Window(91731, window, DrawWindow, "DEBUG  [F3]");

            // Restores the matrix so any OnGUI drawing that runs after this one is not scaled.
            GUI.matrix = saved;
        }

        void EnsureStyles()
        {
            if (header != null)
            {
                return;
            }

            // The header style doubles as the toast and overlay style, so a change to it affects
            // all three.
            header = new GUIStyle(GUI.skin.label) { fontSize = 16, fontStyle = FontStyle.Bold, richText = true, alignment = TextAnchor.MiddleLeft };
            header.normal.textColor = new Color(1f, 0.75f, 0.30f);
            label = new GUIStyle(GUI.skin.label) { fontSize = 14, richText = true, wordWrap = true };
            small = new GUIStyle(GUI.skin.label) { fontSize = 12, richText = true, wordWrap = true };
            button = new GUIStyle(GUI.skin.button) { fontSize = 13 };
        }

        void DrawWindow(int id)
        {
            // Row r draws tabs r×5 up to min(9, r×5+5) − 1. Row 0 draws 0–4, row 1 draws 5–8, and
            // r = 2 stops the loop because 10 ≥ 9.
            const int tabsPerRow = 5;
            GUILayout.BeginVertical();
            for (int r = 0; r * tabsPerRow < Tabs.Length; r++)
            {
                GUILayout.BeginHorizontal();
                for (int i = r * tabsPerRow; i < Mathf.Min(Tabs.Length, r * tabsPerRow + tabsPerRow); i++)
                {
                    // The selected tab is tinted orange. GUI.color is global, which is why it is
                    // set back to white after each row.
                    GUI.color = i == tab ? new Color(1f, 0.8f, 0.4f) : Color.white;
                    if (GUILayout.Button(Tabs[i], button))
                    {
                        tab = i;
                        scroll = Vector2.zero;
                    }
                }
                GUI.color = Color.white;
                GUILayout.EndHorizontal();
            }
            GUILayout.EndVertical();

            // The summary sits above the scroll view, so it stays in place while the tab body
            // scrolls.
            DrawSummary();

            // A tab taller than the window must not push the window off screen.
            scroll = GUILayout.BeginScrollView(scroll);
            switch (tab)
            {
                case 0: PlayerTab(); break;
                case 1: TimeTab(); break;
                case 2: EconomyTab(); break;
                case 3: ItemsTab(); break;
                case 4: ThreatsTab(); break;
                case 5: CheckpointTab(); break;
                case 6: TasksTab(); break;
                case 7: UpgradesTab(); break;
                case 8: CampaignTab(); break;
            }
            GUILayout.EndScrollView();

            // Only a 22-unit strip along the top, the title bar, starts a drag. The width of 10000
            // covers any window width.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 22f));
        }

        void DrawSummary()
        {
            // Both helpers search the scene on every call, and OnGUI can run several times a
            // frame.
            PlayerHealth health = Player();
            FirstPersonController controller = Controller();
            string clock = TimeManager.Instance != null ? TimeManager.Instance.FormattedTime : "--:--";
            // Each value falls back to a placeholder (0, "-" or "--:--") when its manager or
            // component is missing, so the summary never stops the panel from drawing.
            int day = GameManager.Instance != null && GameManager.Instance.DayManager != null ? GameManager.Instance.DayManager.CurrentDay : 0;
            int tokens = EconomyManager.Instance != null ? EconomyManager.Instance.CurrentTokens : 0;
            string errors = ErrorManager.Instance != null
                ? $"{ErrorManager.Instance.CurrentErrors}/{ErrorManager.Instance.MaxErrorCapacity}" : "-";
            int loose = CreatureEncounterManager.Instance != null ? CreatureEncounterManager.Instance.LooseSkinwalkers : 0;
            string hp = health != null ? $"{health.CurrentHealth:F0}/{health.MaxHealth:F0}" : "-";
            // The stamina value is multiplied by 100 and printed with a percent sign, so 0.42
            // reads as 42%.
            string stamina = controller != null ? $"{controller.Stamina * 100f:F0}%" : "-";

            GUILayout.Label(
                $"<b>NIGHT {day}  {clock}</b>   HP {hp}   STA {stamina}   TOKENS {tokens}   ERRORS {errors}   LOOSE SW {loose}" +
                $"   <color=#999999>{(GameManager.Instance != null ? GameManager.Instance.CurrentState.ToString() : "-")}</color>",
                small);
        }

        // -------------------------------------------------------------- widgets

        void Section(string title) => GUILayout.Label(title, header);

        /// <summary>
        /// All buttons share one style so the font size stays the same across tabs.
        /// </summary>
        bool Button(string text) => GUILayout.Button(text, button);

        /// <summary>
        /// Returns the slider's new value rather than writing anything, so callers assign it back
        /// to the value they passed in. The format string only affects the printed number, not the
        /// slider's step.
        /// </summary>
        float Slider(string name, float value, float min, float max, string format = "F1")
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label($"{name}: <b>{value.ToString(format)}</b>", label, GUILayout.Width(230f));
            float next = GUILayout.HorizontalSlider(value, min, max, GUILayout.ExpandWidth(true));
            GUILayout.EndHorizontal();
            return next;
        }

        /// <summary>
        /// The leading space separates the label from the checkbox.
        /// </summary>
        bool Toggle(string name, bool value) => GUILayout.Toggle(value, " " + name, GUILayout.Height(22f));

        void Toast(string message)
        {
            toast = message;
            toastUntil = Time.unscaledTime + 2.5f;
            // Each toast is also written to the console with a coloured tag, so actions stay
            // visible after the toast expires.
            Debug.Log($"<color=#ffaa33>[DEBUG]</color> {message}");
        }

        // ------------------------------------------------------------- tabs --

        void PlayerTab()
        {
            PlayerHealth health = Player();
            FirstPersonController controller = Controller();

            Section("Gamepad");
            // Reads the device directly from the Input System, independent of GameInput's own
            // notion of the active device.
            UnityEngine.InputSystem.Gamepad pad = UnityEngine.InputSystem.Gamepad.current;
            GUILayout.Label(
                pad != null
                    ? $"Connected: <b>{pad.displayName}</b> ({pad.layout})   active device: " +
                      $"{(GameInput.UsingGamepad ? "gamepad" : "keyboard/mouse")}"
                    : "<color=#ff6666>No gamepad detected by the Input System</color>",
                small);
            // The button is evaluated before the null check, so it is always drawn and
            // immediate-mode layout stays consistent. Invoke counts scaled time, so a lowered
            // world speed lengthens the rumble.
            if (Button("Test vibration (full, 1 s)") && pad != null)
            {
                pad.SetMotorSpeeds(1f, 1f);
                Invoke(nameof(StopTestRumble), 1f);
            }

            Section("Survival");
            // The flags are static on their classes, so they apply to every instance and persist
            // until they are toggled back.
            PlayerHealth.DebugInvulnerable = Toggle("God mode (no damage)", PlayerHealth.DebugInvulnerable);
            FirstPersonController.DebugInfiniteStamina = Toggle("Infinite stamina", FirstPersonController.DebugInfiniteStamina);
            GUILayout.BeginHorizontal();
            // Buttons are drawn even when there is no health component. Only the action is
            // skipped, which keeps the control count the same between the Layout and Repaint
            // passes.
            if (Button("Full heal") && health != null) health.DebugHeal();
            if (Button("Take 40 damage") && health != null) health.TakeDamage(40f);
            GUILayout.EndHorizontal();
            if (health != null)
            {
                // 0 cancels damage and 2 doubles it. The value is rounded to two decimals only in
                // the printed label.
                health.DamageMultiplier = Slider("Damage taken x", health.DamageMultiplier, 0f, 2f, "F2");
            }

            if (controller != null)
            {
                Section("Movement");
                controller.WalkSpeed = Slider("Walk speed", controller.WalkSpeed, 1f, 12f);
                controller.SprintSeconds = Slider("Sprint seconds", controller.SprintSeconds, 1f, 20f);
                controller.MouseSensitivity = Slider("Mouse sensitivity", controller.MouseSensitivity, 0.3f, 6f, "F2");
            }

            Section("Teleport");
            if (controller == null)
            {
                GUILayout.Label("No player in scene.", label);
                // Returns before the teleport list, so with no controller the rest of the tab is
                // empty.
                return;
            }
            // TeleportPoints rebuilds its list with scene searches on every GUI call while this
            // tab is open.
            foreach ((string name, Transform anchor) in TeleportPoints())
            {
                if (Button(name))
                {
                    // Only the anchor's position and yaw are used, so pitch and roll are ignored.
                    controller.DebugTeleport(anchor.position, anchor.eulerAngles.y);
                    Toast($"Teleported: {name}");
                }
            }
        }

        void TimeTab()
        {
            TimeManager tm = TimeManager.Instance;
            if (tm == null)
            {
                GUILayout.Label("No TimeManager.", label);
                return;
            }

            Section("Clock");
            GUILayout.Label($"Shift minute {tm.ElapsedMinutes} / {tm.TotalShiftMinutes}   running: {tm.IsRunning}", label);
            // Rounding snaps the multiplier to whole values from 1 to 60.
            tm.DebugTimeMultiplier = Mathf.Round(Slider("Clock speed x", tm.DebugTimeMultiplier, 1f, 60f, "F0"));

            GUILayout.BeginHorizontal();
            if (Button("+15 min")) AdvanceMinutes(tm, 15);
            if (Button("+60 min")) AdvanceMinutes(tm, 60);
            if (Button("Clock 1x")) tm.DebugTimeMultiplier = 1f;
            GUILayout.EndHorizontal();
            if (Button("Jump to 5 min before shift end"))
            {
                // Example: with 480 total minutes and 100 elapsed, the jump is 480 − 5 − 100 =
                // 375, which lands on minute 475. If fewer than 5 minutes are left, Max gives 0
                // and the clock stays put.
                AdvanceMinutes(tm, Mathf.Max(0, tm.TotalShiftMinutes - 5 - tm.ElapsedMinutes));
            }

            Section("Shift");
            if (Button("End shift now (shift report)") && GameManager.Instance != null)
            {
                GameManager.Instance.EndShift();
            }
            if (GameManager.IsGameplayInputAllowed || IsOpen)
            {
                // The slider range is 0.1 to 3, so the world cannot be paused from here. The
                // Time.timeScale value persists across scene loads.
                Time.timeScale = Slider("World speed (timeScale)", Time.timeScale, 0.1f, 3f, "F2");
            }
            if (Button("World speed 1x")) Time.timeScale = 1f;
        }

        void EconomyTab()
        {
            Section("Tokens");
            EconomyManager eco = EconomyManager.Instance;
            if (eco != null)
            {
                GUILayout.BeginHorizontal();
                // Additions go through AddTokens and the deduction through ApplyFine, both tagged
                // "Debug".
                if (Button("+10")) eco.AddTokens(10, "Debug");
                if (Button("+100")) eco.AddTokens(100, "Debug");
                if (Button("+1000")) eco.AddTokens(1000, "Debug");
                if (Button("-50")) eco.ApplyFine(50, "Debug");
                if (Button("Zero")) eco.ResetTokens();
                GUILayout.EndHorizontal();
            }

            Section("Error lights");
            ErrorManager err = ErrorManager.Instance;
            if (err != null)
            {
                GUILayout.BeginHorizontal();
                if (Button("+1 error")) err.AddError(1, "Debug");
                if (Button("Clear errors")) err.ResetErrors();
                GUILayout.EndHorizontal();
                // The slider is rounded to an integer cap from 1 to 6 and written back every frame
                // the tab is shown.
                err.MaxErrorCapacity = Mathf.RoundToInt(Slider("Max error lights", err.MaxErrorCapacity, 1f, 6f, "F0"));
            }
        }

        void ItemsTab()
        {
            Section("Give item");
            InventoryManager inventory = InventoryManager.Instance;
            if (inventory == null)
            {
                GUILayout.Label("No inventory.", label);
                return;
            }

            // Keyed by ItemType, so when several loaded assets share a type, only the first one
            // found gets a button. FindObjectsOfTypeAll includes assets that are loaded but not
            // placed in the scene, and its order is not fixed.
            HashSet<ItemType> seen = new HashSet<ItemType>();
            GUILayout.BeginHorizontal();
            int placed = 0;
            foreach (ItemDataSO item in Resources.FindObjectsOfTypeAll<ItemDataSO>())
            {
                if (item == null || !seen.Add(item.ItemType))
                {
                    continue;
                }
                // Any false return from TryAddItem shows "Inventory full", whatever the cause.
                if (Button(item.ItemName) && !inventory.TryAddItem(item, -1))
                {
                    Toast("Inventory full");
                }
                // After every third button the row is closed and a new one opened. The
                // EndHorizontal after the loop closes the last row, even if it is empty.
                if (++placed % 3 == 0)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
            }
            GUILayout.EndHorizontal();

            ItemUsageManager usage = ItemUsageManager.Instance;
            if (usage == null)
            {
                return;
            }
            Section("Refill / repair");
            GUILayout.BeginHorizontal();
            // The ammo, tool and food buttons refill to the current maximums that ItemUsageManager
            // reports. The shotgun and UV buttons go through ServiceItem instead.
            if (Button("Fill shotgun")) usage.SetShotgunAmmo(usage.MaxShotgunAmmo);
            if (Button("Repair shotgun")) usage.ServiceItem(ItemType.Shotgun);
            if (Button("Recharge UV")) usage.ServiceItem(ItemType.UVDetector);
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            if (Button("Tool full uses")) usage.SetToolUses(usage.MaxToolUses);
            if (Button("Food crate full")) usage.SetFoodRations(usage.MaxFoodRations);
            if (Button("New cigarette pack")) usage.OpenNewCigarettePack();
            GUILayout.EndHorizontal();
            // Shotgun wear and UV condition are multiplied by 100 and shown as percentages.
            GUILayout.Label($"Shotgun {usage.CurrentShotgunAmmo}/{usage.MaxShotgunAmmo}  wear {usage.ShotgunCondition * 100f:F0}%   UV {usage.UVCondition * 100f:F0}%   tool {usage.ToolUsesRemaining}/{usage.MaxToolUses}   food {usage.FoodRationsInCrate}   cigs {usage.CigarettesLeft}", small);
        }

        void ThreatsTab()
        {
            CreatureEncounterManager encounters = CreatureEncounterManager.Instance;
            FirstPersonController player = Controller();

            Section("Creatures");
            CreatureController.DebugFrozen = Toggle("Freeze all creatures", CreatureController.DebugFrozen);
            if (encounters != null && player != null)
            {
                // The spawn point is 6 m along the full forward vector, so looking up or down
                // raises or lowers the point too.
                Vector3 ahead = player.transform.position + player.transform.forward * 6f;
                GUILayout.BeginHorizontal();
                if (Button("Spawn roamer 6 m ahead")) Spawn(encounters, ahead, CreatureEncounterManager.DebugSpawnKind.Roamer);
                if (Button("Spawn ambusher")) Spawn(encounters, ahead, CreatureEncounterManager.DebugSpawnKind.Ambusher);
                if (Button("Spawn escapee")) Spawn(encounters, ahead, CreatureEncounterManager.DebugSpawnKind.Escapee);
                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
                // DebugReleaseCell's boolean picks the toast text.
                if (Button("Release a cell")) Toast(encounters.DebugReleaseCell() ? "Cell opened" : "No occupied cell");
                if (Button("Arm ambush event")) { encounters.ArmRandomAmbush(); Toast("Ambush armed (needs a live creature)"); }
                GUILayout.EndHorizontal();
            }
            if (Button("Kill all creatures"))
            {
                // Searches the scene once per click and neutralizes every creature that is not
                // already neutralized.
                foreach (CreatureController creature in Object.FindObjectsByType<CreatureController>(FindObjectsSortMode.None))
                {
                    if (!creature.IsNeutralized) creature.Neutralize();
                }
            }

            Section("Live creatures");
            foreach (CreatureController creature in Object.FindObjectsByType<CreatureController>(FindObjectsSortMode.None))
            {
                if (creature.IsNeutralized) continue;
                // Without a player the distance shows as 0.
                float distance = player != null ? Vector3.Distance(creature.transform.position, player.transform.position) : 0f;
                // Escapee takes priority over ambusher, and anything that is neither is listed as
                // a roamer.
                string type = creature.IsEscapee ? "escapee" : creature.IsAmbusher ? "ambusher" : "roamer";
                GUILayout.BeginHorizontal();
                GUILayout.Label($"{creature.name}  <b>{creature.CurrentState}</b>  {type}  {distance:F1} m", small);
                if (player != null && GUILayout.Button("Go", button, GUILayout.Width(44f)))
                {
                    // Places the player 3 m behind the creature, facing the same yaw as the
                    // creature.
                    player.DebugTeleport(creature.transform.position - creature.transform.forward * 3f,
                                         creature.transform.eulerAngles.y);
                }
                GUILayout.EndHorizontal();
            }
        }

        void CheckpointTab()
        {
            CheckpointManager cp = CheckpointManager.Instance;
            if (cp == null)
            {
                GUILayout.Label("No checkpoint.", label);
                return;
            }

            Section("Flow");
            // Only this toggle controls the overlay, but it stays on after the panel closes
            // because DrawTruthOverlay is called ahead of the IsOpen check.
            showTruth = Toggle("Show truth overlay (who is a Skinwalker / bad card)", showTruth);
            // Found by scene search each GUI call rather than through a singleton.
            ScheduleManager schedule = FindAnyObjectByType<ScheduleManager>();
            GUILayout.BeginHorizontal();
            if (Button("Summon next arrival") && schedule != null)
            {
                Toast(schedule.DebugSummonNextArrival() ? "Next arrival queued" : "No arrivals left");
            }
            if (Button("Force inside staff to exit"))
            {
                cp.DebugForceExitsNow();
                Toast("Exits pulled forward");
            }
            GUILayout.EndHorizontal();

            if (cp.SecurityDoor != null)
            {
                GUILayout.BeginHorizontal();
                // Both door buttons call SetDoorState directly, without checking the door's
                // current state.
                if (Button("Open security door")) cp.SecurityDoor.SetDoorState(true);
                if (Button("Close security door")) cp.SecurityDoor.SetDoorState(false);
                GUILayout.EndHorizontal();
            }

            Section("People");
            Describe("Booth", cp.CurrentNPC, cp);
            Describe("Behind door (exit)", cp.ExitWaiter, cp);
            // One row per queued NPC, numbered from 1 in line order.
            for (int i = 0; i < cp.WaitingLine.Count; i++)
            {
                Describe($"Line {i + 1}", cp.WaitingLine[i], cp);
            }
            // Pending arrivals fall back to 0 when there is no ScheduleManager.
            GUILayout.Label($"Inside facility: {cp.InsideFacilityNPCs.Count}   pending arrivals: {(schedule != null ? schedule.QueuedNPCCount : 0)}", small);
        }

        void TasksTab()
        {
            TaskManager tasks = FindAnyObjectByType<TaskManager>();
            if (tasks == null)
            {
                GUILayout.Label("No TaskManager.", label);
                return;
            }

            Section("Start");
            GUILayout.BeginHorizontal();
            if (Button("Generator failure")) tasks.TriggerGeneratorTask();
            if (Button("Feeding task")) tasks.TriggerFeedingTask();
            GUILayout.EndHorizontal();

            Section("Active");
            // Both task references are read every frame, and a null entry is skipped.
            TaskBase[] all = { tasks.GeneratorTask, tasks.FeedingTask };
            foreach (TaskBase task in all)
            {
                if (task == null) continue;
                GUILayout.BeginHorizontal();
                GUILayout.Label($"{task.TaskName}: <b>{task.CurrentState}</b>  due {task.FormattedDeadline}", label, GUILayout.Width(300f));
                // Complete and Fail are greyed out while the task is inactive. GUI.enabled is
                // global, so it is set back to true before the next row.
                GUI.enabled = task.IsActive;
                if (Button("Complete")) task.CompleteTask();
                if (Button("Fail")) task.FailTask("Debug");
                GUI.enabled = true;
                GUILayout.EndHorizontal();
            }
        }

        void UpgradesTab()
        {
            UpgradeManager upgrades = UpgradeManager.Instance;
            if (upgrades == null)
            {
                GUILayout.Label("No UpgradeManager.", label);
                return;
            }

            GUILayout.BeginHorizontal();
            if (Button("Max all"))
            {
                foreach (UpgradeManager.UpgradeData data in upgrades.AllUpgrades)
                {
                    // Sets each upgrade straight to its own maxTier.
                    upgrades.DebugSetTier(data.key, data.maxTier);
                }
            }
            if (Button("Reset all"))
            {
                foreach (UpgradeManager.UpgradeData data in upgrades.AllUpgrades)
                {
                    upgrades.DebugSetTier(data.key, 0);
                }
            }
            GUILayout.EndHorizontal();

            foreach (UpgradeManager.UpgradeData data in upgrades.AllUpgrades)
            {
                GUILayout.BeginHorizontal();
                GUILayout.Label($"{data.displayName}  <b>{data.currentTier}/{data.maxTier}</b>", label, GUILayout.Width(300f));
                // The panel passes currentTier ± 1 as is, with no clamping to 0..maxTier here.
                if (GUILayout.Button("-", button, GUILayout.Width(36f))) upgrades.DebugSetTier(data.key, data.currentTier - 1);
                if (GUILayout.Button("+", button, GUILayout.Width(36f))) upgrades.DebugSetTier(data.key, data.currentTier + 1);
                GUILayout.EndHorizontal();
            }
        }

        void CampaignTab()
        {
            Section("Save");
            SaveManager save = SaveManager.Instance;
            GUILayout.BeginHorizontal();
            if (Button("Save now") && save != null) { save.SaveGame(); Toast("Saved"); }
            if (Button("Reload last save") && save != null)
            {
                // The static flag is set before the reload so the next scene can see it. The scene
                // is reloaded by build index. timeScale and IsOpen are both reset first because
                // both outlive the scene load.
                SaveManager.LoadSaveOnSceneStart = true;
                Time.timeScale = 1f;
                IsOpen = false;
                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            }
            GUILayout.EndHorizontal();
            if (Button("Reshuffle tonight on next load (new attempt)"))
            {
                // The text only announces that the next load uses a new plan, so the current scene
                // is left as it is.
                ShiftPlanGenerator.NewAttempt();
                Toast("Next load uses a new plan");
            }

            Section("Trigger ending");
            // One button per value of the ending enum, in enum order.
            foreach (CampaignEndingType ending in System.Enum.GetValues(typeof(CampaignEndingType)))
            {
                if (Button(ending.ToString()) && CampaignManager.Instance != null)
                {
                    // The panel is closed before the ending is triggered, so it does not stay
                    // drawn over whatever the ending shows.
                    IsOpen = false;
                    CampaignManager.Instance.TriggerEnding(ending, "Debug");
                }
            }
        }

        /// <summary>
        /// Called by name through Invoke in PlayerTab, so renaming it must keep nameof in step.
        /// </summary>
        void StopTestRumble() => GameInput.StopRumble();

        // -------------------------------------------------------------- helpers --

        static PlayerHealth Player() => FindAnyObjectByType<PlayerHealth>();

        static FirstPersonController Controller() => FindAnyObjectByType<FirstPersonController>();

        void Spawn(CreatureEncounterManager encounters, Vector3 position, CreatureEncounterManager.DebugSpawnKind kind)
        {
            CreatureController creature = encounters.DebugSpawn(position, kind);
            // A null return from DebugSpawn is reported with the missing-prefab message.
            Toast(creature != null ? $"Spawned {kind}" : "Spawn failed (creature prefab missing)");
        }

        static void AdvanceMinutes(TimeManager tm, int minutes)
        {
            // The target is clamped to 0..TotalShiftMinutes, so large jumps stop at shift end.
            int target = Mathf.Clamp(tm.ElapsedMinutes + minutes, 0, Mathf.Max(0, tm.TotalShiftMinutes));
            string formatted = tm.FormatShiftMinutes(target);
            // The clock string is split at fixed positions: characters 0–1 are the hour and 3–4
            // the minute, so "02:30" sets 2 and 30. A shorter string, or one that does not parse,
            // leaves the time unchanged without any message.
            if (formatted.Length >= 5
                && int.TryParse(formatted.Substring(0, 2), out int h)
                && int.TryParse(formatted.Substring(3, 2), out int m))
            {
                tm.DebugSetTime(h, m);
            }
        }

        /// <summary>
        /// Lists the direct children of the anchors object in hierarchy order, then the ambush
        /// point of each door trigger that has one. The list is empty when neither exists.
        /// </summary>
        static List<(string, Transform)> TeleportPoints()
        {
            List<(string, Transform)> points = new List<(string, Transform)>();
            // GameObject.Find with a path only finds active objects, so an inactive anchor root
            // yields no named anchors.
            GameObject anchors = GameObject.Find("Facility_Graybox/Anchors");
            if (anchors != null)
            {
                foreach (Transform anchor in anchors.transform)
                {
                    points.Add((anchor.name, anchor));
                }
            }
            foreach (DoorAmbushTrigger trigger in Object.FindObjectsByType<DoorAmbushTrigger>(FindObjectsSortMode.None))
            {
                if (trigger.AmbushPoint != null)
                {
                    points.Add(($"Inside door: {trigger.name}", trigger.AmbushPoint));
                }
            }
            return points;
        }

        void Describe(string slot, NPCController npc, CheckpointManager cp)
        {
            if (npc == null)
            {
                GUILayout.Label($"{slot}: -", small);
                return;
            }
            // A missing card prints an empty name rather than failing, and "(exiting)" appears
            // only for NPCs leaving the facility.
            GUILayout.Label($"{slot}: <b>{npc.CardData?.EmployeeName}</b>  {Truth(npc, cp)}  {(npc.IsExitingFacility ? "(exiting)" : "")}  {npc.CurrentState}", small);
        }

        static string Truth(NPCController npc, CheckpointManager cp)
        {
            // Both checks are computed first, then ranked: skinwalker, then swapping at exit, then
            // bad card, otherwise legit.
            bool skin = SkinwalkerManager.Instance != null && SkinwalkerManager.Instance.IsSkinwalker(npc);
            bool matches = false;
            if (npc.CardData != null && cp.Database != null)
            {
                // matches stays false when the card or the database is missing, so such an NPC is
                // reported as BAD CARD unless a higher-ranked case applies.
                matches = cp.Database.VerifyCard(npc.CardData, out _);
            }
            if (skin) return "<color=#ff4444>SKINWALKER</color>";
            if (npc.BecomesSkinwalkerOnExit) return "<color=#ff8844>SWAPS AT EXIT</color>";
            if (!matches) return "<color=#ffcc44>BAD CARD</color>";
            return "<color=#66ff66>legit</color>";
        }

        void DrawTruthOverlay()
        {
            CheckpointManager cp = CheckpointManager.Instance;
            Camera camera = PlayerSight.PlayerCamera();
            if (cp == null || camera == null)
            {
                return;
            }
            EnsureStyles();

            // The booth and exit slots may be null. Nulls and inactive objects are skipped in the
            // loop.
            List<NPCController> people = new List<NPCController> { cp.CurrentNPC, cp.ExitWaiter };
            people.AddRange(cp.WaitingLine);
            foreach (NPCController npc in people)
            {
                if (npc == null || !npc.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // The label is anchored 2.1 m above the NPC's pivot.
                Vector3 screen = camera.WorldToScreenPoint(npc.transform.position + Vector3.up * 2.1f);
                // A non-positive z means the point is behind the camera, where the projected x and
                // y would be meaningless.
                if (screen.z <= 0f)
                {
                    continue;
                }
                // WorldToScreenPoint measures y from the bottom and GUI from the top, hence
                // Screen.height − y. The 180-wide label is centred on the projected point.
                GUI.Label(new Rect(screen.x - 90f, Screen.height - screen.y - 12f, 180f, 24f), Truth(npc, cp), header);
            }
        }
    }
}
