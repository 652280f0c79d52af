/*
 * Builds a lesson entry for the case selector from raw database data. It resolves the location and
 * development status and converts numeric ids into the strings the Case base class takes.
 */
namespace Core.Books.V2
{
	using System;
	using System.Linq;
	using Common;
	using Source;

	public class LessonSelectorData : Case
	{
		private readonly string _locationName;

		private LessonSelectorData(int id, Opt<string> minVersion, string locationName, int developmentStatus, string[] specializationsIds, string[] competenceIds, string[] skillIds, string name, Opt<string> description, SelectorDataSource[] sources)
			: base(id.ToString(), developmentStatus.ToString(), name, minVersion.OrElse(string.Empty), specializationsIds, skillIds, competenceIds)
		{
			_locationName = locationName;
			var initialDescription = description.OrElse(string.Empty);

			// With sources, the description gets three line breaks, a localized heading with a
			// colon, and then each source as backtick, name, backtick, link, backtick, separated
			// by blank lines. For example, description "Intro" with one source named A linking to
			// B ends in the line `A`B`.
			if (sources.Any())
			{
				var newDescription = initialDescription + "\n\n\n" + TextData.Get(621) + ":\n" + string.Join("\n\n", sources.Select(s => "`" + s.Name + "`" + s.Link + "`"));
				this.description = newDescription;
			}
			else
			{
				this.description = initialDescription;
			}
		}

		public static LessonSelectorData From(LessonSelectorDataRaw raw, System.Collections.Generic.List<DevelopmentStatus> developmentStatuses, System.Collections.Generic.List<Location> locations)
		{
			// Null id arrays become empty string arrays.
			var skillIds = (raw.SkillIds ?? Array.Empty<int>()).Select(i => i.ToString()).ToArray();
			var specIds = (raw.SpecializationIds ?? Array.Empty<int>()).Select(i => i.ToString()).ToArray();
			var compIds = (raw.CompetenceIds ?? Array.Empty<int>()).Select(i => i.ToString()).ToArray();
			// Both lookups use First, so an unknown location or status id throws
			// InvalidOperationException.
			var locationName = locations.First(l => l.Id == raw.LocationId).LocationName;
			var developmentStatus = developmentStatuses.First(s => s.Id == raw.DevelopmentStatusId).Status;

			// A null MinVersion or Description becomes None, and the constructor later replaces
			// each with an empty string.
			return new LessonSelectorData(id: raw.Id,
				minVersion: raw.MinVersion is var minVersion and not null ? minVersion : Opt<string>.None(),
				locationName: locationName,
				developmentStatus: developmentStatus,
				specializationsIds: specIds,
				competenceIds: compIds,
				skillIds: skillIds,
				name: raw.Name,
				description: raw.Description is var desc and not null ? desc : Opt<string>.None(),
				sources: raw.Sources
			);
		}

		public override string GetModelKey()
		{
			// The model key is the id prefixed with "DC", so id 15 gives "DC15".
			return "DC" + id;
		}
		
		public override string GetLocationKey()
		{
			// Returns the location name resolved in From, not the raw location id.
			return _locationName;
		}

		public override string GetTypeName()
		{
			return "lesson";
		}
	}
}
