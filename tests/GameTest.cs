using System;
using System.IO;
using Project.Core;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Project.Tests
{
    /// <summary>
    /// Each test starts from an empty engine and a fresh save folder, and leaves none behind.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Host.Reset();
        }

        /// <summary>Starts the game the way the player does, at the given scene.</summary>
        protected void Boot(string scene = "MainMenu")
        {
            Host.Boot(typeof(GameManager).Assembly, scene, DataPath);
        }

        protected static void Seconds(float seconds) => Host.Step(Mathf.CeilToInt(seconds * 60f));

        protected static void Tap(KeyCode key)
        {
            HostInput.Tap(key);
            Host.Step(2);
        }

        /// <summary>Walks the player in front of the named object and aims at it, as the player's goto does.</summary>
        protected static void GoTo(string name)
        {
            string result = HostMoves.GoTo(name);
            Assert.Matches(@"^aim: .* [01]\.[0-9] deg off", result);
        }

        public void Dispose()
        {
            Host.Reset();
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
        }
    }
}
