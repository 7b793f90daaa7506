/*
 * Builds a scientist visitor from scratch, with its data filled in by reflection. It walks the
 * visitor to a booth checkpoint and opens its dialogue, then answers with keys to check the text
 * shown and the consistency verdict. ScientistAtBooth creates the system and dialogue objects
 * before the visitor, and it asserts that the dialogue opened before returning the scientist.
 */
using System.Collections.Generic;
using System.Reflection;
using Project.Data;
using Project.NPC;
using Project.Scientist;
using Project.Skinwalker;
using UnityEngine;
using Xunit;

namespace Project.Tests
{
    public class ScientistDialogueTests : GameTest
    {
        private static ScientistDataSO Data()
        {
            var data = ScriptableObject.CreateInstance<ScientistDataSO>();
            // The follow-up's memoryId matches the memory question's id, which ties the two
            // together. The follow-up holds both a real and a fake answer.
            Set(data, "identityData", new IDCardData("Dr. Aris Thorne", "LAB-311", "Research", "Day 1", Color.white));
            Set(data, "greetingEntry", "Evening, officer.");
            Set(data, "evasiveAnswer", "Hard to say. Long week.");
            Set(data, "memoryQuestions", new List<ScientistMemoryQuestion>
            {
                new ScientistMemoryQuestion { id = "m_thermos", question = "What did we talk about last night?", answer = "Your broken thermos." }
            });
            Set(data, "followUps", new List<ScientistFollowUp>
            {
                new ScientistFollowUp { memoryId = "m_thermos", question = "What colour was it?", realAnswer = "Green.", fakeAnswer = "Red, I think." }
            });
            return data;
        }

        /// <summary>
        /// Writes a private instance field by name. A misspelt name makes GetField return null, and
        /// the call then throws.
        /// </summary>
        private static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

        private ScientistComponent ScientistAtBooth(bool skinwalker)
        {
            new GameObject("ScientistSystem").AddComponent<ScientistSystem>();
            new GameObject("ScientistDialogue").AddComponent<ScientistDialogueUI>();

            ScientistDataSO data = Data();
            var visitor = new GameObject("Visitor");
            // The SkinwalkerComponent is added before ScientistComponent, so it is already on the
            // visitor when Initialize runs.
            if (skinwalker) visitor.AddComponent<SkinwalkerComponent>();
            var scientist = visitor.AddComponent<ScientistComponent>();
            scientist.Initialize(data);
            // The visitor must have an NPCController once ScientistComponent is added. Three
            // frames pass after the move before CanInteract is checked.
            scientist.GetComponent<NPCController>().MoveToCheckpoint(new GameObject("Booth").transform);
            Host.Step(3);
            Assert.True(scientist.CanInteract);

            scientist.Interact(new GameObject("Player"));
            Host.Step(1);
            Assert.True(ScientistDialogueUI.IsOpen);
            return scientist;
        }

        [Fact]
        public void AskingAQuestionShowsTheScientistsAnswerAndClosingGivesInputBack()
        {
            ScientistAtBooth(skinwalker: false);
            Assert.Contains("Evening, officer.", HostInput.DescribeScreen());

            Tap(KeyCode.Return);
            Assert.Contains("Your broken thermos.", HostInput.DescribeScreen());

            // Escape is tapped directly with a single frame step, instead of Tap's two.
            HostInput.Tap(KeyCode.Escape);
            Host.Step(1);
            Assert.False(ScientistDialogueUI.IsOpen);
        }

        [Fact]
        public void SkinwalkerFollowUpIsReportedInconsistent()
        {
            ScientistAtBooth(skinwalker: true);
            bool? consistent = null;
            ScientistSystem.Instance.OnConsistencyEvaluated += (id, memory, ok) => consistent = ok;

            Tap(KeyCode.Return);
            Assert.Contains("Hard to say. Long week.", HostInput.DescribeScreen());

            // DownArrow selects the second option, the follow-up. A skinwalker answers it with the
            // fake answer, and the evaluation event reports false.
            Tap(KeyCode.DownArrow);
            Tap(KeyCode.Return);
            Assert.Contains("Red, I think.", HostInput.DescribeScreen());
            Assert.False(consistent);
        }
    }
}
