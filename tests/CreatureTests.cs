/*
 * Plays the test scene to check the creature. A line ambush brings it to the inside waypoint for
 * exactly one error, a triggered infiltration sets one skinwalker loose for one error, and a
 * forced encounter closes on a player out of sight. Errors are counted by summing the amounts
 * ErrorManager reports through OnErrorAdded.
 */
using Project.Checkpoint;
using Project.Core;
using Project.Creature;
using Project.NPC;
using Project.Sandbox;
using UnityEngine;
using Xunit;

namespace Project.Tests
{
    public class CreatureTests : GameTest
    {
        private void BootWithThePlayerHidden()
        {
            Boot("TestScene");
            Seconds(1f);
            // The player waits in the basement store, out of the creature's sight.
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // The controller is off while the position is set, the usual way to move a Unity
            // CharacterController by hand.
            player.GetComponent<CharacterController>().enabled = false;
            player.transform.position = new Vector3(3f, -4.4f, -34f);
            player.GetComponent<CharacterController>().enabled = true;
        }

        [Fact]
        public void LineAmbushCreatureReachingTheInsideCostsOneError()
        {
            BootWithThePlayerHidden();
            Object.FindFirstObjectByType<CheckpointDebugSpawner>().SpawnTestSkinwalker();
            Host.Step(2);
            NPCController skinwalker = CheckpointManager.Instance.CurrentNPC;
            Assert.NotNull(skinwalker);

            int errors = 0;
            ErrorManager.Instance.OnErrorAdded += (amount, total) => errors += amount;
            CreatureEncounterManager.Instance.LineAmbush(skinwalker, null);
            Transform inside = CheckpointManager.Instance.InsideWaypoint;
            CreatureController creature = Object.FindFirstObjectByType<CreatureController>();
            Assert.NotNull(creature);

            // Runs at most 3600 frames, 60 s at 60 frames a second, and stops at the first error.
            for (int i = 0; i < 60 * 60 && errors == 0; i++) Host.Step(1);
            Assert.Equal(1, errors);
            Assert.True(Vector3.Distance(creature.transform.position, inside.position) < 2f);
            // Five more seconds with the count still at 1 show that the error is not added again.
            Seconds(5f);
            Assert.Equal(1, errors);
        }

        [Fact]
        public void AnInfiltrationWithNoCreatureLooseSendsOneToTheRestrictedArea()
        {
            BootWithThePlayerHidden();
            int errors = 0;
            ErrorManager.Instance.OnErrorAdded += (amount, total) => errors += amount;
            // Pressing F1 and then clicking the button with this label starts the infiltration;
            // two frames pass before the count is read.
            Tap(KeyCode.F1);
            HostInput.Click("Trigger Infiltration Test");
            Host.Step(2);
            Assert.Equal(1, CreatureEncounterManager.Instance.LooseSkinwalkers);

            for (int i = 0; i < 60 * 60 && errors == 0; i++) Host.Step(1);
            Assert.Equal(1, errors);
        }

        [Fact]
        public void ForcedChaseHeadsForThePlayerOutOfSight()
        {
            Boot("TestScene");
            Seconds(1f);
            GoTo("Food_Ration_Crate");
            Vector3 player = GameObject.FindGameObjectWithTag("Player").transform.position;

            Object.FindFirstObjectByType<CreatureDebugSpawner>().SpawnDirectEncounter();
            CreatureController creature = Object.FindFirstObjectByType<CreatureController>();
            // Measured against the player's position taken before the spawn, so the creature must
            // cut the distance by more than 2 units in 2 s, which is 120 frames.
            float before = Vector3.Distance(creature.transform.position, player);
            Seconds(2f);
            Assert.True(Vector3.Distance(creature.transform.position, player) < before - 2f);
        }
    }
}
