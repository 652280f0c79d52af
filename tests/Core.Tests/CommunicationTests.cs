using System.Collections.Generic;
using Core.Books.V2;
using Core.Common;
using Core.Communication;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // The dialog's checklist steps are tracked by triggers; the complaint step's trigger carries
    // the complaint tree of the case as the answer the trainee is expected to collect.
    public class CommunicationTests
    {
        private static CheckUpRef Node(int id, string name, params CheckUpRef[] children)
        {
            var node = new CheckUpRef(id, name, Opt<string>.None(), Opt<CheckUpStateRef>.None(), false, false,
                Opt<MediaFileRef>.None(), new List<string>(), Opt<string>.None(), Opt<string>.None(), Opt<string>.None(),
                Opt<Books.V2.Source.UnitDataReference>.None(), Opt<Books.V2.Source.UnitData>.None());
            foreach (var child in children)
                node.AddChild(child);
            return node;
        }

        // Groups end in a colon (a group with nothing under it gets the header mark), leaves down
        // to level 4 are listed, and deeper only odd levels print their names.
        [Fact]
        public void ComplaintStepExpectsTheComplaintTreeAsText()
        {
            var runtime = JsonConvert.DeserializeObject<ScenarioRuntimeData>(@"{""CheckUpsById"":{}}");
            Assert.Equal("skip", CheckTableActionConverter.FromCheckTableActionTrigger("SelectComplaint", runtime).ID);

            var complaints = Node(2732, "Complaints", Node(1, "Main",
                Node(2, "Pain", Node(3, "Chest"), Node(4, "Character", Node(5, "Sharp", Node(6, "Constant")))),
                Node(7, "Fever")));
            complaints.SetRootAndLevelRecursive("2732");
            runtime.CheckUpsById["2732"] = complaints;

            var trigger = CheckTableActionConverter.FromCheckTableActionTrigger("SelectComplaint", runtime);
            Assert.Equal("SelectComplaint", trigger.ID);
            Assert.Equal("Pain:\nChest\nSharp\nFeverComplaint_Header\n", trigger.ActionName);
            Assert.Equal("", CheckTableActionConverter.FromCheckTableActionTrigger("select_pulse", runtime).ActionName);
        }
    }
}
