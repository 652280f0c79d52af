/*
 * Supplies one fixed S3Config built in code and reports StreamingAssets as its load source. The
 * constructor fills a table from book keys to relative paths, the named book sources, and the
 * addressables catalog templates with their single version entry. It then calls Init on the
 * finished object. S3Config has no setter, so every reader sees the instance made here.
 */
using System.Collections.Generic;
using Core.Common;
using Core.PF.TitleData;
using JetBrains.Annotations;

namespace Platform.Web
{
	/// <summary>
	/// The attribute marks the class as used for JetBrains analyzers; the installer binds
	/// IS3ConfigProvider to it, so the container constructs it rather than any direct call.
	/// </summary>
	[UsedImplicitly]
	public class WebS3ConfigProvider : IS3ConfigProvider
	{
		/// <summary>
		/// Assigned only in the constructor, before Init runs.
		/// </summary>
		public S3Config S3Config { get; }
		/// <summary>
		/// Fixed, whatever the config holds.
		/// </summary>
		public LoadSource Source => LoadSource.StreamingAssets;

		/// <summary>
		/// Parameterless, so the container builds it without resolving anything; all work happens
		/// here, at construction.
		/// </summary>
		public WebS3ConfigProvider()
		{
			// Files is filled through a collection initializer, which calls Add, so adding a key
			// already present, such as a second "Unit" entry, throws ArgumentException while the
			// provider is constructed. ScenarioRuntime and DiagnosticRuntime point at one folder.
			// Most values end in .json; the runtime and media entries name folders, and the three
			// Preview keys hold short values with no slash. DefaultSource "prod" matches a key of
			// Sources.
			S3Config = new S3Config
			{
				BooksConfig = new S3Config.Books
				{
					Files = new Dictionary<string, string>
					{
						{ "IxnobexBase", "IxnobexBooks/Ixnobex_baseLangTag.json" },
						{ "MedicalBase", "IxnobexBooks/Medical_base3LangTag.json" },
						{ "CoursesCallarix5", "IxnobexBooks/Courses_callarix5LangTag.json" },
						{ "Prompts2", "IxnobexBooks/Prompts2.json" },
						{ "ScenarioPreview", "PWDS" },
						{ "CoursePreview", "PWDC" },
						{ "FlashCardsPreview", "PWDT" },
						{ "Type3Data", "IxnobexBooks/CallarixActionsLangTag.json" },
						{ "CallarixPacks", "IxnobexBooks/CallarixPacks.json" },
						{ "ATC_Dosages", "IxnobexBooks/ATC_Dosages_LangTag.json" },
						{ "SyndromesBase", "IxnobexBooks/Syndromes_Base_LangTag.json" },
						{ "BraydenSettingsBase", "IxnobexBooks/BraydenSettingsBase.json" },
						{ "ComplexCourses", "IxnobexBooks/ComplexCoursesLangTag.json" },
						{ "FlashCardsBase", "IxnobexBooks/FlashCardsBaseLangTag.json" },
						{ "InteractiveCoursesData", "CallarixBase/InteractiveCourses/translated/LangTag.json" },
						{ "AgePeriod", "CallarixBase/Cases/catalog/general/AgePeriod.json" },
						{ "CheckUpPair", "CallarixBase/Cases/catalog/general/CheckUpPair.json" },
						{ "AdultPointsV2", "CallarixBase/Cases/catalog/general/ContactPointAdult.json" },
						{ "ChildPointsV2", "CallarixBase/Cases/catalog/general/ContactPointChild.json" },
						{ "Crb65Score", "CallarixBase/Cases/catalog/general/Crb65Score.json" },
						{ "PatientStateCase", "CallarixBase/Cases/catalog/general/PatientStateCase.json" },
						{ "CheckUpStateV2", "CallarixBase/Cases/catalog/general/PatientStateCheckUp.json" },
						{ "PlaceTreatmentTalvetec", "CallarixBase/Cases/catalog/general/PlaceTreatmentTalvetec.json" },
						{ "ScenarioType", "CallarixBase/Cases/catalog/general/ScenarioType.json" },
						{ "Talvetec", "CallarixBase/Cases/catalog/general/Talvetec.json" },
						{ "DistractorFilter", "CallarixBase/Cases/catalog/general/DistractorFilter.json" },
						{ "ATCCS", "CallarixBase/Cases/catalog/translated/ATCCS/LangTag.json" },
						{ "CheckTables", "CallarixBase/Cases/catalog/translated/CheckTable/LangTag.json" },
						{ "CheckupsV2", "CallarixBase/Cases/catalog/translated/CheckUp/LangTag.json" },
						{ "ContactPointGroupV2", "CallarixBase/Cases/catalog/translated/ContactPointGroup/LangTag.json" },
						{ "DiagnosisDescription", "CallarixBase/Cases/catalog/translated/DiagnosisDescription/LangTag.json" },
						{ "Dosage", "CallarixBase/Cases/catalog/translated/Dosage/LangTag.json" },
						{ "Gender", "CallarixBase/Cases/catalog/translated/Gender/LangTag.json" },
						{ "ICD10", "CallarixBase/Cases/catalog/translated/ICD10/LangTag.json" },
						{ "Patient", "CallarixBase/Cases/catalog/translated/Patient/LangTag.json" },
						{ "PlaceTreatment", "CallarixBase/Cases/catalog/translated/PlaceTreatment/LangTag.json" },
						{ "PromptsAnalysis", "CallarixBase/Cases/catalog/translated/PromptAnalysis/LangTag.json" },
						{ "PromptsBehaviour", "CallarixBase/Cases/catalog/translated/PromptBehavior/LangTag.json" },
						{ "Race", "CallarixBase/Cases/catalog/translated/Race/LangTag.json" },
						{ "Recommendation", "CallarixBase/Cases/catalog/translated/Recommendation/LangTag.json" },
						{ "ReleaseForm", "CallarixBase/Cases/catalog/translated/ReleaseForm/LangTag.json" },
						{ "Surgery", "CallarixBase/Cases/catalog/translated/Surgery/LangTag.json" },
						{ "Syndrome", "CallarixBase/Cases/catalog/translated/Syndrome/LangTag.json" },
						{ "TakingMethod", "CallarixBase/Cases/catalog/translated/TakingMethod/LangTag.json" },
						{ "Therapy", "CallarixBase/Cases/catalog/translated/Therapy/LangTag.json" },
						{ "CheckupMediaV2", "CallarixBase/Cases/catalog/media/CheckUp" },
						{ "DevelopmentStatus", "CallarixBase/Common/catalog/general/DevelopmentStatus.json" },
						{ "Location", "CallarixBase/Common/catalog/general/Location.json" },
						{ "Competence", "CallarixBase/Common/catalog/translated/Competence/LangTag.json" },
						{ "Interface", "CallarixBase/Common/catalog/translated/Interface/LangTag.json" },
						{ "Skill", "CallarixBase/Common/catalog/translated/Skill/LangTag.json" },
						{ "Specialization", "CallarixBase/Common/catalog/translated/Specialization/LangTag.json" },
						{ "ScenarioSelector", "CallarixBase/Cases/selector/LangTag.json" },
						{ "LessonSelector", "CallarixBase/Lessons/selector/LangTag.json" },
						{ "ScenarioRuntime", "CallarixBase/Cases/Diagnostics/runtime" },
						{ "DiagnosticRuntime", "CallarixBase/Cases/Diagnostics/runtime" },
						{ "ManipulationRuntime", "CallarixBase/Cases/Manipulation/runtime/translated" },
						{ "LessonRuntime", "CallarixBase/Lessons/runtime/translated" },
						{ "CourseSelector", "CallarixBase/Courses/selector/LangTag.json" },
						{ "FlashCardsSelector", "CallarixBase/FlashCards/selector/LangTag.json" },
						{ "FlashCardsQuestions", "CallarixBase/FlashCards/runtime/translated" },
						{ "FlashCardsMedia", "CallarixBase/FlashCards/media" },
						{ "UnitType", "CallarixBase/Common/catalog/translated/UnitType/LangTag.json" },
						{ "Unit", "CallarixBase/Cases/catalog/translated/Unit/LangTag.json" },
						{ "Prompt", "CallarixBase/Cases/catalog/translated/Prompt/LangTag.json" },
					},
					DefaultSource = "prod",
					Sources = new Dictionary<string, string>
					{
						{ "prod", "" },
						{ "dev", "DevelopmentData/Books" }
					}
				},
				AddressablesConfig = new S3Config.Addressables
				{
					CatalogPathTemplates = new List<string>
					{
						"Bundles/[platform]/catalog_bundles.json",
						"Courses/[platform]/catalog_courses.json",
					},
					Versions = new List<S3Config.Addressables.AvailableVersion>
					{
						new()
						{
							// The doubled backslashes in source leave one backslash before each
							// dot in the string, which in regular-expression syntax makes each dot
							// match only a literal dot. This entry's DefaultSource is its only
							// source key.
							Name = "6",
							Match = "6000\\.0\\.58f2",
							DefaultSource = "prod",
							Sources = new Dictionary<string, string>
							{
								{ "prod", "2025" }
							}
						},
					}
				},
			};

			// Called after the whole object, including the nested dictionaries and lists, is
			// assigned, so Init sees complete data; an exception from it escapes the constructor
			// and the provider is not created.
			S3Config.Init();
		}
	}
}
