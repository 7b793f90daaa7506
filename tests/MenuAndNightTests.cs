/*
 * Plays whole nights and the menus around them. A night is cut short by jumping the clock from the
 * F3 debug panel and then leaving through the booth exit door. A restart is simulated by resetting
 * the host and booting the main menu over the same save folder, so anything saved before
 * Host.Reset is read back by the second boot. Debug opens the panel, clicks each button in order
 * with two frames after each, and closes it.
 */
using Project.Core;
using Project.Save;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Project.Tests
{
    public class MenuAndNightTests : GameTest
    {
        private static string Shown => HostInput.DescribeScreen();

        /// <summary>
        /// Frames stepped after the click default to 2; scene loads are given more, such as 360 for
        /// starting a night.
        /// </summary>
        private static void Click(string label, int frames = 2)
        {
            HostInput.Click(label);
            Host.Step(frames);
        }

        /// <summary>Opens the F3 debug panel, clicks the given buttons and closes it.</summary>
        private static void Debug(params string[] buttons)
        {
            Tap(KeyCode.F3);
            foreach (string button in buttons) Click(button);
            Tap(KeyCode.F3);
        }

        /// <summary>Night 1 in TestScene up to the shift report. A night runs for hours, so the
        /// clock is jumped to 5 minutes before its end from the debug panel.</summary>
        private void EndNightOne()
        {
            // The jump leaves 5 minutes of shift, and six seconds of frames must run them out so
            // the time-up message shows. Only then does the exit door end the shift.
            Debug("TIME", "Jump to 5 min before shift end");
            Seconds(6f);
            Assert.Contains("SHIFT TIME IS UP", Shown);
            GoTo("Booth_Exit_Door");
            Tap(KeyCode.E);
            Seconds(3f);
        }

        private void BootMenuAfterNightOne()
        {
            Boot("TestScene");
            EndNightOne();
            // Host.Reset clears the engine but keeps DataPath, an instance field whose folder is
            // deleted only in Dispose. The second Boot uses the default MainMenu scene.
            Host.Reset();
            Boot();
            Seconds(5f);
        }

        [Fact]
        public void TheExitDoorEndsTheShiftWithAReportAndStartNightTwoStartsIt()
        {
            Boot("TestScene");
            Seconds(1f);
            // Using the exit door before the shift time is up must leave the shift running.
            GoTo("Booth_Exit_Door");
            Tap(KeyCode.E);
            Assert.Equal(GameState.ShiftActive, GameManager.Instance.CurrentState);

            EndNightOne();
            Assert.Equal(GameState.ShiftEnded, GameManager.Instance.CurrentState);
            Assert.Contains("NIGHT 1 SURVIVED", Shown);

            Click("START NIGHT 2", 360);
            Assert.Equal(2, GameManager.Instance.DayManager.CurrentDay);
            Assert.Equal(GameState.ShiftActive, GameManager.Instance.CurrentState);
            Assert.Contains("NIGHT 2", Shown);
        }

        [Fact]
        public void ASavedNightContinuesAtNightTwoAfterARestart()
        {
            BootMenuAfterNightOne();
            Assert.Contains("CONTINUE SHIFT (DAY 2)", Shown);

            Tap(KeyCode.Return);
            Seconds(4f);
            Assert.Equal("TestScene", SceneManager.GetActiveScene().name);
            Assert.Equal(2, GameManager.Instance.DayManager.CurrentDay);
            Assert.Contains("NIGHT 2 RESTORED", Shown);
        }

        [Fact]
        public void AContinuedNightReportsOnlyTheTokensItEarned()
        {
            Boot("TestScene");
            Seconds(1f);
            Debug("ECONOMY", "+10");
            EndNightOne();
            Host.Reset();
            Boot();
            Seconds(5f);
            Tap(KeyCode.Return);
            Seconds(4f);
            // The saved count, including the debug +10, must come back as 30 on night 2. The night
            // 2 report must then show 25 with only that night's change of -5.
            Assert.Equal(30, EconomyManager.Instance.CurrentTokens);

            EndNightOne();
            Assert.Contains("NIGHT 2 SURVIVED", Shown);
            // Night 2's scheduled infiltration costs one violation, 5 T.
            Assert.Contains("25 T (-5)", Shown);
        }

        [Fact]
        public void NewShiftOverASaveAsksBeforeDeletingIt()
        {
            BootMenuAfterNightOne();
            Click("NEW SHIFT");
            Assert.Contains("SAVED PROGRESS WILL BE DELETED. ARE YOU SURE?", Shown);
            Click("CANCEL");
            Assert.Contains("CONTINUE SHIFT (DAY 2)", Shown);

            Click("NEW SHIFT");
            // Confirming must delete the save and start day 1 in TestScene; 180 frames are given
            // for the load.
            Click("YES, START OVER", 180);
            Assert.Equal("TestScene", SceneManager.GetActiveScene().name);
            Assert.False(SaveManager.SaveExists());
            Assert.Equal(1, GameManager.Instance.DayManager.CurrentDay);
        }

        [Fact]
        public void SettingsChangedInTheMenuAreKeptAfterARestart()
        {
            Boot();
            Seconds(5f);
            Click("SETTINGS");
            // One tap of A on the settings screen must set a value to 90%, and it must still show
            // after a Host.Reset and a fresh boot.
            Tap(KeyCode.A);
            Assert.Contains("[90%]", Shown);
            Click("BACK");

            Host.Reset();
            Boot();
            Seconds(5f);
            Click("SETTINGS");
            Assert.Contains("[90%]", Shown);
        }

        [Fact]
        public void EscapePausesTheClockAndThePauseMenuResumesRestartsAndQuits()
        {
            Boot("TestScene");
            Seconds(20f);
            Tap(KeyCode.Escape);
            Assert.Contains("PAUSED", Shown);
            // Minutes are read while paused and must not change over 5 s. After resuming, 300
            // frames must advance them, and the restart must bring them below this reading.
            int minutes = TimeManager.Instance.ElapsedMinutes;
            Seconds(5f);
            Assert.Equal(minutes, TimeManager.Instance.ElapsedMinutes);

            Click("RESUME SHIFT", 300);
            Assert.Equal(GameState.ShiftActive, GameManager.Instance.CurrentState);
            Assert.True(TimeManager.Instance.ElapsedMinutes > minutes);

            Tap(KeyCode.Escape);
            Click("RESTART SHIFT");
            Click("YES", 60);
            Assert.Equal(GameState.ShiftActive, GameManager.Instance.CurrentState);
            Assert.True(TimeManager.Instance.ElapsedMinutes < minutes);

            Tap(KeyCode.Escape);
            Click("QUIT TO DESKTOP");
            Click("YES");
            // Confirming quit must stop the host itself, not just change the game state.
            Assert.False(Host.Running);
        }

        [Fact]
        public void ThePauseMenuLeavesForTheMainMenu()
        {
            Boot("TestScene");
            Seconds(1f);
            Tap(KeyCode.Escape);
            Click("MAIN MENU");
            Click("YES", 300);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // Leaving from the pause menu must restore Time.timeScale to 1.
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains("NEW SHIFT", Shown);
        }

        [Fact]
        public void DeathEndsTheCampaignKilledInAction()
        {
            Boot("TestScene");
            Seconds(1f);
            // Meeting a creature takes hours of a night; the panel brings one 6 m ahead.
            Debug("THREATS", "Spawn roamer 6 m ahead");
            // Twelve seconds are given for the roamer to reach and kill the player and for the
            // game-over screen to appear.
            Seconds(12f);
            Assert.Equal(GameState.GameOver, GameManager.Instance.CurrentState);
            Assert.Contains("KILLED IN ACTION", Shown);
            Assert.Contains("RESTART CAMPAIGN", Shown);
        }

        [Fact]
        public void ThreeErrorsEndTheCampaignWithASecurityBreach()
        {
            Boot("TestScene");
            Seconds(1f);
            // Three violations take hours of visitors; the panel books them.
            Debug("ECONOMY", "+1 error", "+1 error", "+1 error");
            Seconds(5f);
            Assert.Equal(GameState.GameOver, GameManager.Instance.CurrentState);
            Assert.Contains("FIRED", Shown);
            Assert.Contains("CONTRACT TERMINATED", Shown);
        }
    }
}
