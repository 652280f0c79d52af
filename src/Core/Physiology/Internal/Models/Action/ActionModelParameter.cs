/*
 * Mutable, JSON-mapped counterparts of three immutable action parameter types: a plain number with
 * bounds, a choice among string values with display names, and a number paired with a chosen unit.
 * Each class has a static FromImmut that builds a fresh instance by copying its immutable
 * counterpart field by field.
 */
using Core.Common;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core.Physiology.Internal.Models.Action
{
    /// <summary>
    /// Current, Min and Max are copied as given, and nothing here clamps Current into the Min to
    /// Max range.
    /// </summary>
    public class ActionModelParameterNumber
    {
        [JsonProperty("Type")]
        public string Type;
        [JsonProperty("Name")]
        public string Name;
        [JsonProperty("Current")]
        public double Current;
        [JsonProperty("Min")]
        public double Min;
        [JsonProperty("Max")]
        public double Max;

        public static ActionModelParameterNumber FromImmut(ImmutActionModelParameterNumber immut)
        {
            return new ActionModelParameterNumber
            {
                Type = immut.Type,
                Name = immut.Name,
                Current = immut.Current,
                Min = immut.Min,
                Max = immut.Max
            };
        }
    }

    public class ActionModelParameterSelection
    {
        [JsonProperty("Type")]
        public string Type;
        [JsonProperty("Name")]
        public string Name;
        [JsonProperty("Current")]
        public string Current;
        [JsonProperty("Values")]
        public List<string>  Values;
        [JsonProperty("ValueNames")]
        public List<string> ValueNames;

        /// <summary>
        /// Values and ValueNames are rebuilt as new lists, so adding or removing entries on the
        /// result leaves the immutable source untouched. A null source sequence makes the List
        /// constructor throw ArgumentNullException.
        /// </summary>
        public static ActionModelParameterSelection FromImmut(ImmutActionModelParameterSelection immut)
        {
            return new ActionModelParameterSelection
            {
                Type = immut.Type,
                Name = immut.Name,
                Current = immut.Current,
                Values =  new List<string>(immut.Values),
                ValueNames =  new List<string>(immut.ValueNames),
            };
        }
    }

    public class ActionModelParameterUnitNumber
    {
        [JsonProperty("Type")]
        public string Type;
        [JsonProperty("Name")]
        public string Name;
        [JsonProperty("CurrentValue")]
        public double CurrentValue;
        [JsonProperty("Min")]
        public double Min;
        [JsonProperty("Max")]
        public double Max;
        [JsonProperty("CurrentUnit")]
        public string CurrentUnit;
        [JsonProperty("Units")]
        public List<string> Units;
        [JsonProperty("UnitNames")]
        public List<string> UnitNames;

        /// <summary>
        /// Units and UnitNames get new lists in the same way, while CurrentValue, Min and Max pass
        /// through unchanged. Nothing checks that CurrentUnit appears in Units.
        /// </summary>
        public static ActionModelParameterUnitNumber FromImmut(ImmutActionModelParameterUnitNumber immut)
        {
            return new ActionModelParameterUnitNumber
            {
                Type = immut.Type,
                Name = immut.Name,
                CurrentValue = immut.CurrentValue,
                Min = immut.Min,
                Max = immut.Max,
                CurrentUnit = immut.CurrentUnit,
                Units = new List<string>(immut.Units),
                UnitNames = new List<string>(immut.UnitNames),
            };
        }
    }
}
