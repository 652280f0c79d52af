/*
 * Deserializes one checklist into a CheckTable, wraps it in a CheckTableTracker, and checks how
 * the tracker steps through it, locates and ranks steps by runtime id, and lists each step's
 * trigger ids.
 */
using System.Collections.Generic;
using Core.Books.V2.Source;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // A dialogue checklist from the books: level 0 rows head sections, the rows under them are the
    // steps the tracker walks.
    public class CheckTableTests
    {
        private const string Json = @"{""id"":7,""actions"":[
            {""name"":""Greeting"",""level"":0},
            {""name"":""Hello"",""level"":1,""__tests_only_runtime_id"":""hello""},
            {""name"":""Name"",""level"":1,""checkup_trigger_ids"":[12,13],""__tests_only_runtime_id"":""name""},
            {""name"":""Exam"",""level"":0},
            {""name"":""Pulse"",""level"":1,""checkup_trigger_ids"":[5],""action_triggers"":[""select_pulse""],""__tests_only_runtime_id"":""pulse""}]}";

        [Fact]
        public void TrackerWalksTheStepsAcrossSectionsBothWays()
        {
            var tracker = new CheckTableTracker(JsonConvert.DeserializeObject<CheckTable>(Json));
            // The tracker starts on "Hello", not the "Greeting" section head.
            var visited = new List<string> { tracker.GetCurrentAction().Name };

            // Next returns false once the last step is reached, which ends the loop.
            while (tracker.Next())
                visited.Add(tracker.GetCurrentAction().Name);

            Assert.Equal(new[] { "Hello", "Name", "Pulse" }, visited);
            Assert.True(tracker.LastAction);
            Assert.True(tracker.Prev());
            Assert.Equal("Name", tracker.GetCurrentAction().Name);
            // The pair is (section, step) from zero: Pulse is the first step of the second
            // section.
            Assert.Equal((1, 0), tracker.FindActionByRuntimeId("pulse").Unwrap());
            // The rank counts steps across sections: Hello 0, Name 1, Pulse 2.
            Assert.Equal(2, tracker.GetActionRank("pulse"));
        }

        // Action triggers win over checkup ids; a step with neither waits for its dialogue line.
        [Fact]
        public void TriggersOfEachStepFollowTheirPrecedence()
        {
            var tracker = new CheckTableTracker(JsonConvert.DeserializeObject<CheckTable>(Json));

            // Pulse yields only "select_pulse"; its checkup id 5 is dropped.
            Assert.Equal(new[] { "dialog_hello", "12", "13", "select_pulse" }, tracker.GetAllTriggerIds());
        }
    }
}
