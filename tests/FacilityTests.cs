/*
 * Plays TestScene as a player would, with keys, mouse, gamepad sticks and the goto helper. It
 * checks movement, tasks, inventory, combat and desk props through component state and the
 * described screen. Tasks and items that would take long to appear are produced from the F3 debug
 * panel. Timed actions hold a key for a number of seconds, then step two frames so the release is
 * processed before anything is asserted.
 */
using Project.Core;
using Project.Data;
using Project.Interaction;
using Project.Inventory;
using Project.Player;
using Project.Tasks;
using UnityEngine;
using Xunit;

namespace Project.Tests
{
    public class FacilityTests : GameTest
    {
        /// <summary>
        /// Looked up by tag on each access, so it finds the player of whichever scene the current
        /// test has booted.
        /// </summary>
        private static GameObject Player => GameObject.FindGameObjectWithTag("Player");

        /// <summary>
        /// A second of frames after boot lets the scene settle before a test reads positions or
        /// state.
        /// </summary>
        private void BootGame()
        {
            Boot("TestScene");
            Seconds(1f);
        }

        // Starts a task from the F3 debug panel's TASKS tab.
        private static void StartTask(string button)
        {
            // Two frames after each click let the tab switch and the button's action be processed
            // before the next step. The final F3 tap closes the panel again, since F3 toggles it.
            Tap(KeyCode.F3);
            HostInput.Click("TASKS");
            Host.Step(2);
            HostInput.Click(button);
            Host.Step(2);
            Tap(KeyCode.F3);
        }

        /// <summary>
        /// Steps two frames after the release so the game sees the key go up before the caller
        /// asserts.
        /// </summary>
        private static void HoldE(float seconds)
        {
            HostInput.Hold(KeyCode.E);
            Seconds(seconds);
            HostInput.Release(KeyCode.E);
            Host.Step(2);
        }

        [Fact]
        public void WalkingTurningAndJumpingMoveThePlayer()
        {
            BootGame();
            var fpc = Player.GetComponent<FirstPersonController>();
            Vector3 start = Player.transform.position;
            float yaw = Player.transform.eulerAngles.y;

            // A 450-unit horizontal mouse move must turn the player about 90 degrees; DeltaAngle
            // keeps the check correct across the 0/360 wrap.
            HostInput.MouseMove(450f, 0f);
            Host.Step(2);
            Assert.InRange(Mathf.DeltaAngle(yaw, Player.transform.eulerAngles.y), 85f, 95f);

            HostInput.Hold(KeyCode.W);
            Seconds(1f);
            HostInput.Release(KeyCode.W);
            Host.Step(2);
            // Facing +x after the turn, one second of W covers about 3.4 m that way.
            Assert.InRange(Player.transform.position.x - start.x, 2.5f, 4f);

            // The jump is checked in three phases: grounded before, more than 0.3 m up 0.2 s after
            // Space, and grounded again within 5 cm of the start height after another 1.5 s.
            float ground = Player.transform.position.y;
            Assert.True(fpc.IsGrounded);
            Tap(KeyCode.Space);
            Seconds(0.2f);
            Assert.True(Player.transform.position.y > ground + 0.3f);
            Seconds(1.5f);
            Assert.True(fpc.IsGrounded);
            Assert.InRange(Player.transform.position.y, ground - 0.05f, ground + 0.05f);
        }

        [Fact]
        public void TheAirlockDoorwayLetsThePlayerWalkThrough()
        {
            BootGame();
            // The CharacterController is disabled around the teleport so the new transform
            // position takes effect instead of being overridden by the controller.
            Player.GetComponent<CharacterController>().enabled = false;
            // Placed 3 m west of the door at x = -2 and turned to face +x, so two seconds of
            // walking must carry the player more than a metre past the door.
            Player.transform.SetPositionAndRotation(new Vector3(-5f, 0.1f, 0f), Quaternion.Euler(0f, 90f, 0f));
            Player.GetComponent<CharacterController>().enabled = true;

            HostInput.Hold(KeyCode.W);
            Seconds(2f);
            HostInput.Release(KeyCode.W);
            Host.Step(2);
            // The door stands in the wall at x = -2; its frame must not block the opening.
            Assert.True(Player.transform.position.x > -1f);
        }

        [Fact]
        public void WalkingBobsTheCameraAndStandingStillSettlesIt()
        {
            BootGame();
            Transform camera = Player.GetComponent<FirstPersonController>().CameraTransform;
            Vector3 rest = camera.localPosition;

            HostInput.Hold(KeyCode.W);
            // Twenty frames of walking come first so the bob is under way; the next 40 frames
            // record the lowest and highest camera height, which must differ by more than 3 cm.
            Host.Step(20);
            float low = camera.localPosition.y, high = low;
            for (int i = 0; i < 40; i++)
            {
                Host.Step(1);
                low = Mathf.Min(low, camera.localPosition.y);
                high = Mathf.Max(high, camera.localPosition.y);
            }
            HostInput.Release(KeyCode.W);
            Assert.True(high - low > 0.03f);

            // After a second of standing still, the camera must be back within a millimetre of its
            // resting local position.
            Seconds(1f);
            Assert.True(Vector3.Distance(rest, camera.localPosition) < 0.001f);
        }

        [Fact]
        public void TheGamepadSticksWalkAndTurnThePlayer()
        {
            BootGame();
            Vector3 start = Player.transform.position;
            float yaw = Player.transform.eulerAngles.y;

            // With false as the first argument, the stick turns the player: half a second of full
            // deflection must turn about 90 degrees. With true it walks.
            HostInput.Stick(false, 1f, 0f);
            Seconds(0.5f);
            HostInput.Stick(false, 0f, 0f);
            Host.Step(2);
            Assert.InRange(Mathf.DeltaAngle(yaw, Player.transform.eulerAngles.y), 80f, 100f);

            // Facing +x after the turn, as in the walk with W.
            HostInput.Stick(true, 0f, 1f);
            Seconds(1f);
            HostInput.Stick(true, 0f, 0f);
            Host.Step(2);
            Assert.InRange(Player.transform.position.x - start.x, 2.5f, 4f);
        }

        [Fact]
        public void GeneratorRepairNeedsTheFullHoldOfE()
        {
            BootGame();
            // The kit is taken before the task starts, so the control panel's prompt must already
            // show the tool line when the player arrives.
            GoTo("Dropped_Repair Kit");
            Tap(KeyCode.E);
            Assert.True(InventoryManager.Instance.HasItem(ItemType.GeneratorTool));
            StartTask("Generator failure");
            GeneratorTask task = TaskManager.Instance.GeneratorTask;
            Assert.True(task.IsActive);
            int tokens = EconomyManager.Instance.CurrentTokens;

            GoTo("Generator_Control_Panel");
            Host.Step(2);
            Assert.Contains("Repair Generator [Tool: 3/3", HostInput.DescribeScreen());
            // A 2-second hold must leave the task active. The following 4.5-second hold must
            // complete it and add exactly 6 tokens to the count read before the repair.
            HoldE(2f);
            Assert.True(task.IsActive);
            HoldE(4.5f);
            Assert.Equal(TaskState.Completed, task.CurrentState);
            Assert.Equal(tokens + 6, EconomyManager.Instance.CurrentTokens);
        }

        [Fact]
        public void FeedingEveryHatchFromTheCrateCompletesTheTask()
        {
            BootGame();
            StartTask("Feeding task");
            FeedingTask task = TaskManager.Instance.FeedingTask;
            Assert.True(task.IsActive);
            GoTo("Food_Ration_Crate");
            Tap(KeyCode.E);
            // One pickup at the crate feeds every hatch in turn, and FedCount must equal the hatch
            // number after each, reaching 3 before the task reads Completed.
            for (int i = 1; i <= 3; i++)
            {
                GoTo("Cell_Feeding_Hatch_" + i);
                Tap(KeyCode.E);
                Assert.Equal(i, task.FedCount);
            }
            Assert.Equal(TaskState.Completed, task.CurrentState);
        }

        [Fact]
        public void ItemsAreTakenDroppedWithGAndStoredOnTheRack()
        {
            BootGame();
            InventoryManager inventory = InventoryManager.Instance;
            GoTo("Dropped_Repair Kit");
            Tap(KeyCode.E);
            Assert.True(inventory.HasItem(ItemType.GeneratorTool));
            // Taking the kit removes its dropped object. Dropping with G recreates an object under
            // the same name, which the later GoTo relies on.
            Assert.Null(GameObject.Find("Dropped_Repair Kit"));

            // Alpha3 must select the kit, as the drop hint on screen confirms, before G can drop
            // it.
            Tap(KeyCode.Alpha3);
            Assert.Contains("REPAIR KIT [G] Drop", HostInput.DescribeScreen());
            Tap(KeyCode.G);
            Assert.False(inventory.HasItem(ItemType.GeneratorTool));
            Assert.NotNull(GameObject.Find("Dropped_Repair Kit"));

            GoTo("Dropped_Repair Kit");
            Tap(KeyCode.E);
            Tap(KeyCode.Alpha3);
            // Storing is checked as a change in the rack's content count, so items already on the
            // rack do not matter.
            int stored = StorageRack.GetContents().Count;
            GoTo("Slot_2_2");
            Tap(KeyCode.E);
            Assert.False(inventory.HasItem(ItemType.GeneratorTool));
            Assert.Equal(stored + 1, StorageRack.GetContents().Count);
        }

        [Fact]
        public void TakingAnItemWithEveryPocketFullWarnsForTwoSeconds()
        {
            BootGame();
            GoTo("Dropped_Repair Kit");
            Tap(KeyCode.E);
            // The Shell Box from the ITEMS tab must fill the remaining pockets, so the food at the
            // crate cannot be taken.
            Tap(KeyCode.F3);
            HostInput.Click("ITEMS");
            Host.Step(2);
            HostInput.Click("Shell Box");
            Host.Step(2);
            Tap(KeyCode.F3);
            Assert.DoesNotContain("INVENTORY FULL", HostInput.DescribeScreen());

            GoTo("Food_Ration_Crate");
            Tap(KeyCode.E);
            Assert.False(InventoryManager.Instance.HasItem(ItemType.Food));
            Assert.Contains("INVENTORY FULL", HostInput.DescribeScreen());
            // The warning must still show 1.5 s after it appears and be gone after 2.5 s, which
            // bounds its duration around two seconds.
            Seconds(1.5f);
            Assert.Contains("INVENTORY FULL", HostInput.DescribeScreen());
            Seconds(1f);
            Assert.DoesNotContain("INVENTORY FULL", HostInput.DescribeScreen());
        }

        [Fact]
        public void DirectEncounterCreatureWoundsThenKillsThePlayer()
        {
            BootGame();
            var health = Player.GetComponent<PlayerHealth>();
            Tap(KeyCode.F1);
            HostInput.Click("Spawn Direct Encounter");
            Host.Step(2);
            Tap(KeyCode.F1);

            // Each loop steps one frame at a time, for at most 3600 frames (a minute at the 60 per
            // second that Seconds uses). The first stops at the first hit, which must leave the
            // player wounded but alive; the second stops at death.
            for (int i = 0; i < 60 * 60 && health.CurrentHealth == health.MaxHealth; i++) Host.Step(1);
            Assert.InRange(health.CurrentHealth, 1f, health.MaxHealth - 1f);
            for (int i = 0; i < 60 * 60 && !health.IsDead; i++) Host.Step(1);
            Assert.True(health.IsDead);
            // Five more seconds give the death screen time to appear before its text is read.
            Seconds(5f);
            Assert.Contains("KILLED IN ACTION", HostInput.DescribeScreen());
        }

        [Fact]
        public void FLightsACigaretteFromThePackAndFPutsItOut()
        {
            BootGame();
            var smoking = Player.GetComponentInChildren<PlayerSmoking>();
            Tap(KeyCode.F);
            Assert.True(smoking.IsSmoking);
            // Lighting one cigarette leaves 19 in the pack, and the count is still 19 after
            // putting it out, so putting it out uses none.
            Assert.Contains("19 CIGARETTES LEFT", HostInput.DescribeScreen());
            Seconds(1f);
            Tap(KeyCode.F);
            Assert.False(smoking.IsSmoking);
            Assert.Equal(19, ItemUsageManager.Instance.CigarettesLeft);
        }

        [Fact]
        public void ESipsFromTheMugAndPutsItBack()
        {
            BootGame();
            GoTo("BezierCurve_Mug");
            Assert.Contains("Take a sip of coffee", HostInput.DescribeScreen());
            var mug = Object.FindFirstObjectByType<DeskCoffeeMug>();
            Vector3 rest = mug.transform.position;
            Tap(KeyCode.E);
            Seconds(0.8f);
            Assert.True(mug.IsSipping);
            // 0.8 s into the sip the mug must be within half a metre of the main camera. By 2.3 s
            // the sip must be over and the mug back at exactly its rest position.
            Assert.True(Vector3.Distance(mug.transform.position, Camera.main.transform.position) < 0.5f);
            Seconds(1.5f);
            Assert.False(mug.IsSipping);
            Assert.Equal(rest, mug.transform.position);
        }

        [Fact]
        public void ThreeDartsThrownWithClicksEndARound()
        {
            BootGame();
            GoTo("DartBoard");
            Tap(KeyCode.E);
            Assert.True(DartBoard.IsPlaying);
            Assert.Contains("Throw (3 left)", HostInput.DescribeScreen());
            // Each click throws one dart and is followed by a second of waiting, so after three
            // clicks the round must be over and a ROUND line shown.
            for (int i = 0; i < 3; i++)
            {
                HostInput.Click();
                Seconds(1f);
            }
            Assert.False(DartBoard.IsPlaying);
            Assert.Contains("ROUND ", HostInput.DescribeScreen());
        }

        [Fact]
        public void ESitsInTheChairAndEStandsUp()
        {
            BootGame();
            var fpc = Player.GetComponent<FirstPersonController>();
            GoTo("office_chair_alt");
            Tap(KeyCode.E);
            // Two seconds after each E tap let sitting down or standing up settle before IsSeated
            // is read.
            Seconds(2f);
            Assert.True(fpc.IsSeated);
            Assert.Contains("Stand Up", HostInput.DescribeScreen());
            Tap(KeyCode.E);
            Seconds(2f);
            Assert.False(fpc.IsSeated);
        }

        [Fact]
        public void TheBoothSwitchTurnsTheBoothLightOffAndOn()
        {
            BootGame();
            Light light = GameObject.Find("Light_Booth").GetComponent<Light>();
            GoTo("Light_Switch_Booth");
            Assert.True(light.enabled);
            Tap(KeyCode.E);
            Seconds(1f);
            Assert.False(light.enabled);
            Tap(KeyCode.E);
            Assert.True(light.enabled);
        }

        [Fact]
        public void F3OpensTheDebugPanelWhoseButtonsActAndF3ClosesIt()
        {
            BootGame();
            Tap(KeyCode.F3);
            Assert.Contains("DEBUG [F3]", HostInput.DescribeScreen());
            HostInput.Click("ECONOMY");
            Host.Step(2);
            // Tokens are read only after the ECONOMY tab is open, so the +10 is measured against
            // the count just before the click.
            int tokens = EconomyManager.Instance.CurrentTokens;
            HostInput.Click("+10");
            Host.Step(2);
            Assert.Equal(tokens + 10, EconomyManager.Instance.CurrentTokens);
            Tap(KeyCode.F3);
            Assert.DoesNotContain("DEBUG [F3]", HostInput.DescribeScreen());
        }
    }
}
