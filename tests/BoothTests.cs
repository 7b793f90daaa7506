/*
 * Drives whole nights in TestScene the way a player would, with keys, mouse, gamepad buttons and
 * the walk-and-aim moves, then checks the game's managers and the described screen. Each test
 * starts through Night, which picks the run and boots the scene, and most then lean on the
 * schedule's timings, such as a visitor at the booth within 25 seconds. Time moves only when a
 * test steps it, through Seconds (sixty steps a second) or Host.Step. Hold, Pad and LogIn bundle
 * input sequences that several tests share, each leaving a few frames for the game to react.
 */
using System.Linq;
using Project.Checkpoint;
using Project.Core;
using Project.Data;
using Project.Interaction;
using Project.Inventory;
using Project.NPC;
using Project.Player;
using Project.UV;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Project.Tests
{
    /// <summary>
    /// GameTest resets the host before and after each test and gives it its own save folder, so no
    /// test sees another's night.
    /// </summary>
    public class BoothTests : GameTest
    {
        // Night 1 of a fresh run, as NEW SHIFT starts one; a run number (as a save restores) picks a known cast.
        private void Night(int run = 0)
        {
            // NewRun and RestoreRun are both called before Boot, so the scene boots into the
            // chosen run; run 0 is the default cast.
            ShiftPlanGenerator.NewRun();
            ShiftPlanGenerator.RestoreRun(run);
            Boot("TestScene");
            // One second (60 steps) lets the scene's start-up run before a test acts.
            Seconds(1f);
        }

        private static void Hold(KeyCode key, float seconds)
        {
            HostInput.Hold(key);
            Seconds(seconds);
            HostInput.Release(key);
            // The two frames after the release let the game see the key come up before the next
            // input.
            Host.Step(2);
        }

        private static void Pad(params string[] buttons)
        {
            foreach (string button in buttons)
            {
                HostInput.Pad(button);
                // Three frames after each button keep repeated presses of the same button apart,
                // so "rb", "rb" counts as two presses.
                Host.Step(3);
            }
        }

        private static void LogIn()
        {
            GoTo("Security_Terminal");
            Tap(KeyCode.E);
            Seconds(0.5f);
            // A failed login stops the test here, rather than at a later screen check.
            Assert.True(SecurityTerminal.IsAnyAccessing);
        }

        // In run 15 tonight's first visitor carries a forged card (a skinwalker); the player holds the UV detector from the rack.
        private NPCController ForgedCardAtBoothWithUV()
        {
            Night(15);
            GoTo("Dropped_UV Detector");
            Tap(KeyCode.E);
            // Alpha3 selects slot three; the assert after it checks that the picked-up detector
            // landed in that slot.
            Tap(KeyCode.Alpha3);
            Assert.Equal(ItemType.UVDetector, InventoryManager.Instance.SelectedItem.ItemType);
            // 25 seconds is long enough for tonight's first scheduled arrival to reach the booth.
            Seconds(25f);
            Assert.True(CheckpointManager.Instance.HasNPCAtBooth);
            return CheckpointManager.Instance.CurrentNPC;
        }

        [Fact]
        public void VisitorsArriveOnTheScheduleAndQueueBehindTheBooth()
        {
            Night();
            // The first NPCArrival entry is the visitor expected at the booth, matched by the
            // card's employee name.
            ScheduleEntry first = ScheduleManager.Instance.ActiveSchedule.Entries.First(e => e.EventType == ScheduleEventType.NPCArrival);
            Assert.Null(CheckpointManager.Instance.CurrentNPC);
            Seconds(25f);
            Assert.True(CheckpointManager.Instance.HasNPCAtBooth);
            Assert.Equal(first.CustomCardData.EmployeeName, CheckpointManager.Instance.CurrentNPC.CardData.EmployeeName);
            Assert.Contains("PERSON AT BOOTH", HostInput.DescribeScreen());
            Assert.Equal(0, CheckpointManager.Instance.QueueCount);
            // Thirty more seconds bring a second visitor, who waits in the queue while the first
            // is still at the booth.
            Seconds(30f);
            Assert.Equal(1, CheckpointManager.Instance.QueueCount);
        }

        [Fact]
        public void InspectingTheCardShowsItAndUVRevealsAForgersStain()
        {
            NPCController visitor = ForgedCardAtBoothWithUV();
            GoTo("ID_Card_Desk");
            Tap(KeyCode.E);
            Seconds(1f);
            string screen = HostInput.DescribeScreen();
            Assert.Contains(visitor.CardData.EmployeeName, screen);
            Assert.Contains("[ESC] Put card down", screen);

            // The stain image stays disabled until the right mouse button (the UV detector's use)
            // is held over the card.
            RawImage stain = HostMoves.Find("UVStain").GetComponent<RawImage>();
            Assert.False(stain.enabled);
            HostInput.Hold(KeyCode.Mouse1);
            Seconds(2f);
            Assert.True(stain.enabled);
            HostInput.Release(KeyCode.Mouse1);

            Tap(KeyCode.Escape);
            Seconds(1f);
            Assert.False(IDCardPhysical.IsAnyInspecting);
            Assert.DoesNotContain("[ESC] Put card down", HostInput.DescribeScreen());
        }

        [Fact]
        public void UVScanRevealsTheTraceOnADisguisedVisitor()
        {
            NPCController visitor = ForgedCardAtBoothWithUV();
            UVTraceComponent trace = visitor.GetComponentInChildren<UVTraceComponent>(true);
            GoTo("ID_Card_Desk");
            // The pattern only matches an error of 0.0 to 1.9 degrees, so the test fails if Aim
            // gave up after 60 frames or stalled further off.
            Assert.Matches(@"^aim: .* [01]\.[0-9] deg off", HostMoves.Aim(visitor.name));
            Assert.False(trace.IsRevealed);
            HostInput.Hold(KeyCode.Mouse1);
            Seconds(3f);
            Assert.True(trace.IsRevealed);
            HostInput.Release(KeyCode.Mouse1);
        }

        [Fact]
        public void TerminalLogsInShowsATabChosenWithTheMouseAndLogsOut()
        {
            Night();
            LogIn();
            Assert.DoesNotContain("SHIFT LOG", HostInput.DescribeScreen());
            HostInput.MouseMove(-166f, 199f);
            // The move is stepped one frame before the click, so the click lands where the cursor
            // ended up.
            Host.Step(1);
            HostInput.Click();
            Seconds(0.5f);
            Assert.Contains("SHIFT LOG", HostInput.DescribeScreen());

            Tap(KeyCode.Escape);
            Seconds(0.5f);
            Assert.False(SecurityTerminal.IsAnyAccessing);
            Assert.DoesNotContain("SHIFT LOG", HostInput.DescribeScreen());
        }

        [Fact]
        public void ACutsceneOpeningAnOpenTerminalStillLetsItsLogOutFreeThePlayer()
        {
            Night();
            LogIn();
            FirstPersonController player = Object.FindAnyObjectByType<FirstPersonController>();
            Assert.True(player.IsMovementLocked);
            // Opening the already open terminal for a cutscene must not stop Escape from logging
            // out and unlocking movement.
            SecurityTerminal.ActiveTerminal.OpenForCutscene();
            Tap(KeyCode.Escape);
            Assert.False(SecurityTerminal.IsAnyAccessing);
            Assert.False(player.IsMovementLocked);
        }

        [Fact]
        public void ReadingAnEmailShowsItsBody()
        {
            Night();
            LogIn();
            // Two tab switches reach the email list, where the body stays hidden until the message
            // is selected with "a".
            Pad("rb", "rb");
            Assert.Contains("UV DETECTOR PROTOCOL", HostInput.DescribeScreen());
            Assert.DoesNotContain("handheld UV scanner detects", HostInput.DescribeScreen());
            Pad("down", "down", "a");
            Assert.Contains("handheld UV scanner detects", HostInput.DescribeScreen());
        }

        [Fact]
        public void AllowingEntryLetsTheVisitorInAndPaysTokens()
        {
            Night();
            Seconds(25f);
            NPCController visitor = CheckpointManager.Instance.CurrentNPC;
            Assert.True(CheckpointManager.Instance.HasNPCAtBooth);
            // The token count is taken before the pass, so any payment shows as an increase.
            int tokens = EconomyManager.Instance.CurrentTokens;

            GoTo("Button_Pass");
            Tap(KeyCode.E);
            Seconds(1f);
            Assert.True(EconomyManager.Instance.CurrentTokens > tokens);
            Assert.Contains("WAITING TO ENTER", HostInput.DescribeScreen());

            GoTo("Button_Door");
            Tap(KeyCode.E);
            Seconds(15f);
            // Fifteen seconds cover the door opening and the visitor walking inside.
            Assert.Contains(CheckpointManager.Instance.InsideFacilityNPCs, r => r.npc == visitor);
        }

        [Fact]
        public void ShootingSpendsShellsAndRReloadsFromAShellBox()
        {
            Night();
            ItemUsageManager usage = ItemUsageManager.Instance;
            Assert.Equal(ItemType.Shotgun, InventoryManager.Instance.SelectedItem.ItemType);
            int full = usage.CurrentShotgunAmmo;
            Assert.True(full > 0);
            // The loop fires one shot more than the magazine holds; with full = 2 the expected
            // counts are 1, 0, 0, so the last shot checks that an empty gun stays at zero.
            for (int shot = 1; shot <= full + 1; shot++)
            {
                HostInput.Click();
                Seconds(1.5f);
                Assert.Equal(System.Math.Max(0, full - shot), usage.CurrentShotgunAmmo);
            }

            Assert.True(InventoryManager.Instance.HasItem(ItemType.Ammo));
            // R reloads from the carried shell box, which is used up, so the checks below expect a
            // full magazine and no Ammo item left.
            Tap(KeyCode.R);
            Seconds(1f);
            Assert.Equal(full, usage.CurrentShotgunAmmo);
            Assert.False(InventoryManager.Instance.HasItem(ItemType.Ammo));
        }

        [Fact]
        public void DoorButtonTogglesTheSecurityDoorAndTheZoneOpensItForThePlayer()
        {
            Night();
            Door door = CheckpointManager.Instance.SecurityDoor;
            Assert.False(door.IsOpen);
            GoTo("Button_Door");
            Tap(KeyCode.E);
            Seconds(2f);
            Assert.True(door.IsOpen);
            Tap(KeyCode.E);
            Seconds(2f);
            Assert.False(door.IsOpen);

            // Back off out of the zone, then walk through the doorway.
            GoTo("Security_Door");
            Transform player = GameObject.FindGameObjectWithTag("Player").transform;
            // The sign of this dot product says which side of the closed door the player stands
            // on; after the walk it must have flipped.
            float side = Vector3.Dot(player.position - door.ClosedCenter, door.ClosedNormal);
            // Backing off for a second leaves the zone, so the door stays shut until the player
            // walks forward again.
            Hold(KeyCode.S, 1f);
            Seconds(2f);
            Assert.False(door.IsOpen);
            HostInput.Hold(KeyCode.W);
            // Holding W lasts at most 120 frames while the door is still shut; the assert after it
            // fails if the zone never opened it.
            for (int i = 0; i < 120 && !door.IsOpen; i++) Host.Step(1);
            Assert.True(door.IsOpen);
            Seconds(2.5f);
            HostInput.Release(KeyCode.W);
            Host.Step(2);
            Assert.Equal(-System.Math.Sign(side), System.Math.Sign(Vector3.Dot(player.position - door.ClosedCenter, door.ClosedNormal)));
            Assert.False(door.IsOpen);
        }

        [Fact]
        public void BuyingAnUpgradeSpendsTokensAndAppliesIt()
        {
            Night();
            LogIn();
            Pad("rb", "rb", "rb");
            // The delivery time is noted first, so the upgrade's effect shows as a shorter time.
            int delivery = OrderManager.Instance.CurrentDeliveryMinutes;
            // Focus the page arrows, turn to page 3 and go up to Express Courier's BUY [20 T].
            Pad("down", "right", "a", "a", "up", "up");
            Assert.Contains("Express Courier [0/2]", HostInput.DescribeScreen());
            Pad("a");
            Assert.Contains("Express Courier [1/2]", HostInput.DescribeScreen());
            // Zero tokens left means the 20-token price used up the whole starting balance.
            Assert.Equal(0, EconomyManager.Instance.CurrentTokens);
            Assert.Equal(1, UpgradeManager.Instance.TierOf(UpgradeManager.UPGRADE_COURIER));
            Assert.True(OrderManager.Instance.CurrentDeliveryMinutes < delivery);
            Pad("rb");
            Assert.Contains($"DELIVERY — {OrderManager.Instance.CurrentDeliveryMinutes} min", HostInput.DescribeScreen());
        }

        [Fact]
        public void OrderedSuppliesArriveAsAPackageThatOpensIntoTheItem()
        {
            Night();
            LogIn();
            Pad("rb", "rb", "rb", "rb", "down");
            int tokens = EconomyManager.Instance.CurrentTokens;
            Pad("a");
            // The Shell Box costs 12 tokens, taken at the moment of ordering.
            Assert.Equal(tokens - 12, EconomyManager.Instance.CurrentTokens);
            Assert.Contains("Shell Box ordered.", HostInput.DescribeScreen());
            Tap(KeyCode.Escape);
            Seconds(15f);
            Assert.Equal(1, OrderManager.Instance.PackagesAtDoor);
            Assert.Contains("1 PACKAGE(S) AT EXIT DOOR", HostInput.DescribeScreen());

            GoTo("Package_Shell Box");
            Tap(KeyCode.E);
            Assert.Equal(0, OrderManager.Instance.PackagesAtDoor);
            // The shell box lies where the package was; the player picks it up.
            int carried = InventoryManager.Instance.Slots.Count(slot => slot.ItemData?.ItemType == ItemType.Ammo);
            Seconds(0.5f);
            // The first E opened the package; after half a second this second E picks up the shell
            // box it left.
            Tap(KeyCode.E);
            Assert.Equal(carried + 1, InventoryManager.Instance.Slots.Count(slot => slot.ItemData?.ItemType == ItemType.Ammo));
        }
    }
}
