/*
 * Plays the test scene until one staff member waits behind the shut security door to leave while
 * another stands at the booth. It then checks that the screen text names the one waiting; Until
 * steps frames until its condition holds.
 */
using Project.Checkpoint;
using Project.Sandbox;
using UnityEngine;
using Xunit;

namespace Project.Tests
{
    public class CheckpointDoorTests : GameTest
    {
        private static void Until(System.Func<bool> done, float seconds)
        {
            // Runs up to seconds × 60 frames, so 40 s gives 2400, and fails if done is still false
            // after that.
            for (int i = 0; i < seconds * 60 && !done(); i++) Host.Step(1);
            Assert.True(done());
        }

        [Fact]
        public void DoorBannerNamesTheStaffWaitingToExit()
        {
            Boot("TestScene");
            Seconds(1f);
            CheckpointManager checkpoint = CheckpointManager.Instance;
            var spawner = Object.FindFirstObjectByType<CheckpointDebugSpawner>();
            // The night's first visitor is let in, then sent back out to wait behind the door.
            Until(() => checkpoint.HasNPCAtBooth, 40f);

            GoTo("Button_Pass");
            Tap(KeyCode.E);
            GoTo("Button_Door");
            Tap(KeyCode.E);
            Until(() => checkpoint.InsideFacilityNPCs.Count > 0, 30f);
            Tap(KeyCode.E);
            Assert.False(checkpoint.SecurityDoor.IsOpen);

            checkpoint.DebugForceExitsNow();
            Until(() => checkpoint.IsNPCWaitingToExit, 30f);
            spawner.SpawnTestNPC(3);
            Until(() => checkpoint.HasNPCAtBooth, 20f);

            Host.Step(2);
            string waiting = checkpoint.ExitWaiter.CardData.EmployeeName;
            // The names must differ, or the banner could pass by naming the visitor at the booth.
            Assert.NotEqual(waiting, checkpoint.CurrentNPC.CardData.EmployeeName);
            Assert.Contains("WAITING TO EXIT — " + waiting, HostInput.DescribeScreen());
        }
    }
}
