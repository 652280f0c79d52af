/*
 * Each test parses the bleeding action's JSON with ComplexActionModel.FromJson, writes the user's
 * choices into the mutable model, freezes it with ToImmut and hands it to
 * ComplexActionModelConverter.ToSeAction. Every step returns a result that the tests unwrap or
 * check with IsErr. The tests pin three things: the engine hemorrhage that comes out; that only
 * the chosen sub-option's constant counts; and that bad input comes back as an error result.
 */
using Core.Physiology.Internal.Models.Action;
using Pulse.CDM;
using Xunit;

namespace Core.Tests
{
    // An action of the action panel, read from its JSON description, becomes engine actions.
    public class PhysiologyActionConversionTests
    {
        /// <summary>
        /// Option Ids, not display names, carry the value: "Leg" is shown but "RightLeg" is what
        /// reaches the Compartment binding. Each Binding pairs an engine action from SeActions with
        /// the property it fills.
        /// </summary>
        private const string BleedJson = @"[{""Id"":""bleed"",""Name"":""Bleeding"",""SeActions"":[""SEHemorrhageExternal""],""Parameters"":[
            {""ParameterType"":""Selection"",""Binding"":{""Action"":""SEHemorrhageExternal"",""Parameter"":""Compartment""},""Name"":""Where"",
             ""Options"":[{""Id"":""LeftArm"",""Name"":""Arm""},{""Id"":""RightLeg"",""Name"":""Leg""}]},
            {""ParameterType"":""UnitNumber"",""Binding"":{""Action"":""SEHemorrhageExternal"",""Parameter"":""FlowRate""},""Name"":""Flow"",""Min"":0,""Max"":500,
             ""Units"":[{""Id"":""mL/min"",""Name"":""ml per minute""},{""Id"":""mL/s"",""Name"":""ml per second""}]}]}]";

        // Each option of the side choice fixes the compartment through a constant.
        private const string SideJson = @"[{""Id"":""bleed"",""Name"":""Bleeding"",""SeActions"":[""SEHemorrhageExternal""],""Parameters"":[
            {""ParameterType"":""SubSelection"",""Id"":""side"",""Name"":""Side"",""Options"":[
              {""Id"":""left"",""Name"":""Left"",""Parameters"":[{""ParameterType"":""Constant"",""Binding"":{""Action"":""SEHemorrhageExternal"",""Parameter"":""Compartment""},
                 ""ConstantValue"":{""ConstantType"":""Selection"",""Value"":""LeftLeg""}}]},
              {""Id"":""right"",""Name"":""Right"",""Parameters"":[{""ParameterType"":""Constant"",""Binding"":{""Action"":""SEHemorrhageExternal"",""Parameter"":""Compartment""},
                 ""ConstantValue"":{""ConstantType"":""Selection"",""Value"":""RightLeg""}}]}]},
            {""ParameterType"":""Constant"",""Binding"":{""Action"":""SEHemorrhageExternal"",""Parameter"":""FlowRate""},
             ""ConstantValue"":{""ConstantType"":""UnitNumber"",""Value"":100,""Unit"":""mL/min""}}]}]";

        /// <summary>
        /// The JSON is parsed fresh on every call, so no test shares a mutable model with another.
        /// </summary>
        private static ComplexActionModel Bleed(string compartment, double flow, string unit)
        {
            // FromJson yields a list of actions, and this description holds one.
            var action = ComplexActionModel.FromJson(BleedJson).Unwrap()[0];
            // The choices are written only after ResetSelectables has run on the fresh model.
            action.ResetSelectables();
            ((ComplexActionParameterSelectionModel)action.Parameters[0]).SelectedOptionId = compartment;
            var rate = (ComplexActionParameterUnitNumberModel)action.Parameters[1];
            // Neither the value nor the unit is checked here, so an out-of-list unit or
            // compartment still freezes with ToImmut and is refused only at conversion.
            rate.SelectedValue = flow;
            rate.SelectedUnitId = unit;
            return action;
        }

        [Fact]
        public void ChosenBleedingBecomesAnExternalHemorrhageOfThatPlaceAndRate()
        {
            // Both the freeze and the conversion return results, and a test unwraps each one.
            var actions = ComplexActionModelConverter.ToSeAction(Bleed("RightLeg", 250, "mL/min").ToImmut().Unwrap()).Unwrap();

            // One SeActions entry gives exactly one engine action. Its name, SEHemorrhageExternal,
            // makes the hemorrhage External without any parameter for the type.
            var hemorrhage = Assert.IsType<SEHemorrhage>(Assert.Single(actions));
            Assert.Equal(eHemorrhage_Type.External, hemorrhage.GetTypeValue());
            Assert.Equal(eHemorrhage_Compartment.RightLeg, hemorrhage.GetCompartment());
            // The rate was chosen in mL/min, so 250 reads back unchanged in that unit. The check
            // allows six decimals.
            Assert.Equal(250, hemorrhage.GetFlowRate().GetValue(VolumePerTimeUnit.mL_Per_min), 6);
        }

        // Only the chosen option's parameters are in effect, though every option binds the same one.
        [Fact]
        public void ConstantOfTheChosenSubOptionIsTheOneApplied()
        {
            // SideJson has no choices to fill besides the sub-selection, which is set below.
            var action = ComplexActionModel.FromJson(SideJson).Unwrap()[0];
            action.ResetSelectables();
            ((ComplexActionParameterSubSelectionModel)action.Parameters[0]).SelectedOptionId = "right";

            // With "right" chosen, RightLeg comes from that option's constant. FlowRate comes from
            // the top-level constant, 100 mL/min, which applies whatever side is picked.
            var hemorrhage = (SEHemorrhage)ComplexActionModelConverter.ToSeAction(action.ToImmut().Unwrap()).Unwrap()[0];

            Assert.Equal(eHemorrhage_Compartment.RightLeg, hemorrhage.GetCompartment());
            Assert.Equal(100, hemorrhage.GetFlowRate().GetValue(VolumePerTimeUnit.mL_Per_min), 6);
        }

        [Fact]
        public void BadDescriptionsFailAsResultsNotExceptions()
        {
            // The unit "drops/min" is not in the parameter's Units list.
            Assert.True(ComplexActionModelConverter.ToSeAction(Bleed("RightLeg", 250, "drops/min").ToImmut().Unwrap()).IsErr());
            // "Elbow" is not among the selection's option Ids.
            Assert.True(ComplexActionModelConverter.ToSeAction(Bleed("Elbow", 250, "mL/min").ToImmut().Unwrap()).IsErr());
            var good = Bleed("RightLeg", 250, "mL/min").ToImmut().Unwrap();
            // One unknown engine-action name fails the whole conversion, even though the other
            // name is valid.
            Assert.True(ComplexActionModelConverter.ToSeAction(new ImmutComplexActionModel(good.Id, good.Name, new[] { "SEHemorrhageExternal", "SEUnknown" }, good.Parameters)).IsErr());
            // Dropping the action's Name makes parsing itself fail, before any model exists.
            Assert.True(ComplexActionModel.FromJson(BleedJson.Replace("\"Name\":\"Bleeding\",", "")).IsErr());
        }
    }
}
