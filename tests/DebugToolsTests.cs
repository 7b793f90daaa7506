/*
 * Drives a booted TestScene through its debug keys and checks what they change. F2 is tapped to
 * change how many shift minutes pass in a fixed six-second run. F1 is tapped to reveal panels,
 * whose text and buttons are then read and clicked through the host's screen description. Every
 * test boots its own scene and waits a second before measuring.
 */
using Project.Core;
using Project.NPC;
using Project.Sandbox;
using Project.Tasks;
using UnityEngine;
using Xunit;

namespace Project.Tests
{
    public class DebugToolsTests : GameTest
    {
        /// <summary>
        /// Counts the shift minutes that pass while the given seconds are stepped, by reading
        /// ElapsedMinutes before and after; 6 seconds is 360 frames through Seconds.
        /// </summary>
        private static int MinutesIn(float seconds)
        {
            int before = TimeManager.Instance.ElapsedMinutes;
            Seconds(seconds);
            return TimeManager.Instance.ElapsedMinutes - before;
        }

        [Fact]
        public void F2StepsTheShiftClockThroughItsSpeeds()
        {
            Boot("TestScene");
            Seconds(1f);
            int normal = MinutesIn(6f);

            Tap(KeyCode.F2);
            int fast = MinutesIn(6f);
            // The first F2 tap must speed the clock up roughly fivefold: if 6 minutes pass at
            // normal speed, the fast run must land between 24 and 36.
            Assert.InRange(fast, normal * 4, normal * 6);

            // Two more taps must bring the speed back to normal, within one minute of the first
            // reading either way.
            Tap(KeyCode.F2);
            Tap(KeyCode.F2);
            Assert.InRange(MinutesIn(6f), normal - 1, normal + 1);
        }

        [Fact]
        public void TheTaskPanelShowsAGeneratorFailureOnlyWithF1()
        {
            Boot("TestScene");
            Seconds(1f);
            TaskManager.Instance.TriggerGeneratorTask();
            Host.Step(2);
            Assert.DoesNotContain("Generator:", HostInput.DescribeScreen());

            Tap(KeyCode.F1);
            string deadline = TaskManager.Instance.GeneratorTask.FormattedDeadline;
            Assert.Contains($"Generator: ACTIVE (Due: {deadline})", HostInput.DescribeScreen());
            Assert.Contains("Feeding: Inactive", HostInput.DescribeScreen());
        }

        [Fact]
        public void SandboxPanelsShowOnF1AndTheirButtonsAct()
        {
            Boot("TestScene");
            Seconds(1f);
            Assert.DoesNotContain("Spawn Test NPC 1", HostInput.DescribeScreen());

            Tap(KeyCode.F1);
            Assert.Contains("Spawn Test NPC 1", HostInput.DescribeScreen());

            int visitors = Object.FindObjectsByType<NPCController>().Length;
            HostInput.Click("Spawn Test NPC 1");
            Host.Step(3);
            // Spawning is checked as a change in the count of NPCController objects, so visitors
            // already in the scene do not matter.
            Assert.Equal(visitors + 1, Object.FindObjectsByType<NPCController>().Length);

            HostInput.Click("Run Integration Scenario");
            Host.Step(3);
            Assert.Equal(IntegrationScenarioRunner.IntegrationStep.Step1_GeneratorAlarm, IntegrationScenarioRunner.Instance.CurrentStep);
            Assert.Contains("Step: Step1_GeneratorAlarm", HostInput.DescribeScreen());

            Tap(KeyCode.F1);
            Assert.DoesNotContain("Run Integration Scenario", HostInput.DescribeScreen());
        }
    }
}
