using System;
using Core.Books;
using Core.OpenWorld;
using Newtonsoft.Json;
using Xunit;

namespace Core.Tests
{
    // An open-world scenario step from the books: a timed step is an animation; an untimed one is a
    // question whose answer buttons are placed at the scene points that its snap lines name.
    public class OpenWorldTests
    {
        private static ManipulationScenario Step(string json) => JsonConvert.DeserializeObject<ManipulationScenario>(json);

        [Fact]
        public void QuestionAnswersGoToTheirSnapPointsAndMismatchedListsAreRefused()
        {
            var question = new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""heading"":""Where?"",""timeEnd"":0,
                ""buttons"":[""Arm"",""Leg""],""Buttons_Snap"":""<0,LegPoint,x>\n<1,ArmPoint,y>""}"), 4);
            var animation = new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""heading"":""Wash"",""timeEnd"":3.5}"), 5);

            Assert.Equal(OpenWorldScenarioStep.Type.SingleAnswer, question.type);
            Assert.Equal((false, "LegPoint", "Arm", 4), question.SnapPoints[0]);
            Assert.Equal((true, "ArmPoint", "Leg", 4), question.SnapPoints[1]);
            Assert.Equal(OpenWorldScenarioStep.Type.Animation, animation.type);
            Assert.Null(animation.SnapPoints);
            Assert.Throws<ArgumentException>(() => new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""timeEnd"":0,
                ""buttons"":[""Arm"",""Leg""],""Buttons_Snap"":""<1,ArmPoint,y>""}"), 0));
            Assert.Throws<ArgumentException>(() => new OpenWorldScenarioStep(Step(@"{""manipulationId"":""12"",""timeEnd"":0,""buttons"":[""Arm""]}"), 0));
        }
    }
}
