/*
 * Holds one patient's profile for a case and builds it from raw data. Age period and race are
 * resolved by id, and height and weight are rendered as text in the current unit system. GetInfo
 * and FullName format this data for display.
 */
namespace Core.Books.V2
{
	using Newtonsoft.Json;
	using System.Collections.Generic;
	using System.Linq;
	using Source;

	public class Patient
	{
		[JsonProperty(PropertyName = "Id")]
		public readonly int Id;

		[JsonProperty(PropertyName = "Age")]
		public readonly int Age;

		[JsonProperty(PropertyName = "BMI")]
		public readonly float BMI;

		[JsonProperty(PropertyName = "Height")]
		public readonly string Height;

		[JsonProperty(PropertyName = "Weight")]
		public readonly string Weight;

		[JsonProperty(PropertyName = "PointsOffset")]
		public readonly int PointsOffset;

		[JsonProperty(PropertyName = "AgePeriod")]
		public readonly AgePeriod AgePeriod;

		[JsonProperty(PropertyName = "Race")]
		public readonly Race Race;

		[JsonProperty(PropertyName = "FirstName")]
		public readonly string FirstName;

		[JsonProperty(PropertyName = "LastName")]
		public readonly string LastName;

		public string GetInfo()
		{
			var age = string.Format("{0}: {1}", TextData.Get(71), Age);
			var gender = TextData.Get(171) + ": " + AgePeriod.Gender.Name;
			var height = TextData.Get(91) + ": " + Height;
			var weight = TextData.Get(93) + ": " + Weight;
			// The four labelled parts use localized labels and are separated by two spaces, a bar
			// and two spaces.
			return age + "  |  " + gender + "  |  " + height + "  |  " + weight;
		}

		/// <summary>
		/// An empty first or last name leaves a leading or trailing space.
		/// </summary>
		public string FullName => FirstName + " " + LastName;

		[JsonConstructor]
		private Patient()
		{
		}

		private Patient(int id, int age, string height, string weight, int pointsOffset, AgePeriod agePeriod, Race race, string firstName, string lastName, float bmi)
		{
			Id = id;
			Age = age;
			Height = height;
			Weight = weight;
			PointsOffset = pointsOffset;
			AgePeriod = agePeriod;
			Race = race;
			FirstName = firstName;
			LastName = lastName;
			BMI = bmi;
		}

		public static Patient FromPatientRaw(PatientRaw raw, List<AgePeriod> agePeriods, System.Collections.Generic.List<Race> raceList, List<Unit> units, int currentUnitTypeId)
		{
			// Height
			var heights = new List<UnitData>();
			// Only entries of the current unit type are used; if there are none and the current
			// type is not 1, entries of type 1 are used instead. For example, entries of types 1
			// and 2 with current type 3 keep the type-1 entries. With current type 1 and no match,
			// or with a null or empty list, the height stays empty.
			if (raw.HeightV3 is { Count: > 0 })
			{
				var unitTypeId = currentUnitTypeId;
				if (raw.HeightV3.All(d => d.UnitTypeId != unitTypeId) && unitTypeId != 1) unitTypeId = 1;
				heights.AddRange(raw.HeightV3.Where(d => d.UnitTypeId == unitTypeId).Select(ud => new UnitData(ud.UnitId, ud.Indicator, units)));
			}

			// Weight
			var weights = new List<UnitData>();
			if (raw.WeightV3 is { Count: > 0 })
			{
				var unitTypeId = currentUnitTypeId;
				// Weight uses the same fallback rule as height.
				if (raw.WeightV3.All(d => d.UnitTypeId != unitTypeId) && unitTypeId != 1) unitTypeId = 1;
				weights.AddRange(raw.WeightV3.Where(d => d.UnitTypeId == unitTypeId).Select(ud => new UnitData(ud.UnitId, ud.Indicator, units)));
			}

			// Multiple unit entries are joined by single spaces. Age period and race are found
			// with First, so an unknown id throws InvalidOperationException.
			return new Patient(raw.Id,
				raw.Age,
				string.Join(" ", heights.Select(unitData => unitData.ToString())),
				string.Join(" ", weights.Select(unitData => unitData.ToString())),
				raw.PointsOffset,
				agePeriods.First(ap => ap.Id == raw.AgePeriodId),
				raceList.First(r => r.Id == raw.RaceId),
				raw.FirstName,
				raw.LastName,
				raw.BMI
			);
		}
	}
}
