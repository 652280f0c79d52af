/*
 * Turns a diagnosis instruction, which refers to ICD-10 codes and diagnosis descriptions by id,
 * into a JSON-serializable record of resolved entries. The entries are grouped as underlying,
 * concomitant, background, complication and distractor. From resolves each group against the
 * loaded source data through FromInstructionItem, and the public constructor then keeps only the
 * first underlying entry and derives IsExtendedDiseases. Each Item pairs one code with an optional
 * correct description and a list of distractor descriptions.
 */
namespace Core.Books.V2
{
	using Newtonsoft.Json;
	using System.Collections.Generic;
	using System.Linq;
	using Common;
	using Source;

	public class Icd10
	{
		[JsonProperty(PropertyName = "Icd10")] public readonly Opt<Item> Underlying;
		[JsonProperty(PropertyName = "Concomitant")] public readonly List<Item> Concomitant;
		[JsonProperty(PropertyName = "Background")] public readonly List<Item> Background;
		[JsonProperty(PropertyName = "Complication")] public readonly List<Item> Complication;
		[JsonProperty(PropertyName = "Distractor")] public readonly List<Item> Distractor;
		[JsonProperty(PropertyName = "IsExtendedDiseases")] public readonly bool IsExtendedDiseases;

		[JsonConstructor]
		private Icd10()
		{
		}

		public Icd10(List<Item> underlying, List<Item> concomitant, List<Item> background, List<Item> complication, List<Item> distractor)
		{
			// Only the first underlying entry is kept, and an empty list gives None.
			Underlying       = underlying.Any() ? underlying.First() : Opt<Item>.None();
			Concomitant      = concomitant;
			Background       = background;
			Complication     = complication;
			Distractor       = distractor;
			// This checks the whole underlying argument rather than only the kept first entry,
			// plus the concomitant, background and complication lists; distractors never count.
			// For example, underlying [A, B] where only B has a correct description still yields
			// true.
			IsExtendedDiseases = IsExtended(underlying) || IsExtended(Concomitant) || IsExtended(Background) || IsExtended(Complication);
		}

		private bool IsExtended(IReadOnlyCollection<Item> items)
		{
			// True when at least one item carries a correct description; an empty collection gives
			// false.
			return items.Any(i => i.CorrectDescription.IsSome(out var _));
		}

		public static Opt<Icd10> From(Opt<Icd10Instruction> instructionOpt, DbSourceLoaderData data)
		{
			// A missing instruction yields None rather than a record with empty lists.
			if (!instructionOpt.IsSome(out var instruction)) return Opt<Icd10>.None();

			var underlying  = FromInstructionItem(instruction.Underlying, data);
			var concomitant = FromInstructionItem(instruction.Concomitant, data);
			var background  = FromInstructionItem(instruction.Background, data);
			var complication = FromInstructionItem(instruction.Complication, data);
			var distractor   = FromInstructionItem(instruction.Distractor, data);

			return new Icd10(underlying, concomitant, background, complication, distractor);
		}

		private static List<Item> FromInstructionItem(List<Icd10Instruction.Item> instructionItems, DbSourceLoaderData data)
		{
			// A null group yields an empty list. Every id lookup uses First, so an ICD or
			// description id that is absent from the source data throws InvalidOperationException
			// instead of being skipped.
			return instructionItems?.Select(u => new Item(data.Icd10List.First(i => i.Id == u.IcdId),
				u.CorrectDescriptionId.HasValue ? data.DiagnosisDescriptionList.First(d => d.Id == u.CorrectDescriptionId.Value) : Opt<DiagnosisDescriptionRaw>.None(),
				u.DistractorDescriptionIds.Select(uddi => data.DiagnosisDescriptionList.First(d => d.Id == uddi)).ToList())).ToList() ?? new List<Item>();
		}

		public class Item
		{
			[JsonProperty(PropertyName = "Icd")] public readonly Icd10Raw Icd;
			[JsonProperty(PropertyName = "CorrectDescription")] public readonly Opt<DiagnosisDescriptionRaw> CorrectDescription;
			[JsonProperty(PropertyName = "DistractorDescriptions")] public readonly List<DiagnosisDescriptionRaw> DistractorDescriptions;

			public string Hash => Icd.Hash;

			[JsonConstructor]
			private Item()
			{
			}

			public Item(Icd10Raw icd, Opt<DiagnosisDescriptionRaw> correctDescription, List<DiagnosisDescriptionRaw> distractorDescriptions)
			{
				Icd = icd;
				CorrectDescription = correctDescription;
				DistractorDescriptions = distractorDescriptions;
			}
		}
	}
}
