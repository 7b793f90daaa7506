/*
 * Starts a new shift from the main menu with Return and checks that it reaches TestScene and that
 * the shift clock then runs.
 */
using Project.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Project.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void NewShiftFromTheMainMenuStartsTheNight()
        {
            Boot();
            Seconds(5f);
            Assert.Contains("NEW SHIFT", HostInput.DescribeScreen());

            Tap(KeyCode.Return);
            Seconds(3f);
            Assert.Equal("TestScene", SceneManager.GetActiveScene().name);
            GameState state = GameManager.Instance.CurrentState;
            // Either state is accepted right after the load, since the night may open in a
            // cutscene; the state's name serves as the failure message.
            Assert.True(state == GameState.ShiftActive || state == GameState.Cutscene, state.ToString());

            // Holding Space skips the tutorial; then the shift clock runs.
            HostInput.Hold(KeyCode.Space);
            Seconds(4f);
            HostInput.Release(KeyCode.Space);
            Host.Step(1);
            // Minutes are read only after the skip, so the increase must come from the running
            // shift.
            int before = TimeManager.Instance.ElapsedMinutes;
            Seconds(10f);
            Assert.Equal(GameState.ShiftActive, GameManager.Instance.CurrentState);
            Assert.True(TimeManager.Instance.ElapsedMinutes > before);
        }
    }
}
