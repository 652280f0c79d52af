/*
 * Loads the report's HTML pieces from Unity text assets and holds them as line arrays for
 * HtmlCreator to fill. The constructor loads every template, splits the main page at its
 * "PAST_HERE" marker into a head and a tail, and then inlines base64 icon data into the head. That
 * order matters because the icon step works on the already split head. GetCopy produces an
 * instance with its own arrays and lists, so a creator can overwrite placeholders without touching
 * the loaded originals. ColorCode marks the theme color in templates, and ColorCodeReplacement
 * holds its translation for use at merge time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Skin;
using UnityEngine;

namespace Core.ReportViewer.Document
{
	public class HtmlCreatorResources
	{
		/// <summary>
		/// Each array is one template file split at '\n'; HtmlCreator both reads and overwrites
		/// these slots.
		/// </summary>
		public string[] HtmlTemplateStaticRowMainTitle;
		public string[] HtmlTemplateStaticRowCurrentUser1;
		public string[] HtmlTemplateStaticRowCurrentUser2;
		public string[] HtmlTemplateStaticRowCurrentUser3;
		public string[] HtmlTemplateStaticRowTotalScore;
		public string[] HtmlTemplateStaticRowTitle;
		public string[] HtmlTemplateRowHeaderSummary;
		public string[] HtmlTemplateStaticRowTitle2;
		/// <summary>
		/// The action, free action and AI dialog arrays load from the same file as separate arrays,
		/// so each can receive its own title.
		/// </summary>
		public string[] HtmlTemplateStaticRowAction;
		public string[] HtmlTemplateStaticRowActionFree;
		public string[] HtmlTemplateStaticRowAiDialog;
		public string[] HtmlTemplateRowHeader;
		public string[] HtmlTemplateRowText;
		public string[] HtmlTemplateRowLine;
		public string[] HtmlTemplateAiSummary;
		public string[] HtmlTemplateDebriefingMain;
		public string[] HtmlTemplateDebriefingLine;
		public string[] HtmlTemplateCycleInfo;
		public string[] HtmlTemplateLivePalpInfo;
		public string[] HtmlTemplateLivePalpCombined;
		/// <summary>
		/// Main page lines before and after the "PAST_HERE" marker line; the marker line itself is
		/// in neither list.
		/// </summary>
		public List<string> HtmlMainPageFirstPart;
		public List<string> HtmlMainPageLastPart;
		
		/// <summary>
		/// The row-line template joined into one string with no separators, used to fill "|LINE|"
		/// placeholders inline.
		/// </summary>
		public string HtmlTemplateRowLineStr;

		/// <summary>
		/// Placeholder color that MergeAllParts replaces in every output line with
		/// ColorCodeReplacement.
		/// </summary>
		public const string ColorCode = "#9D00F8";
		public readonly string ColorCodeReplacement;

		/// <summary>
		/// ColorCodeReplacement is readonly, so it is assigned here and in the copy constructor.
		/// The icon step runs last because it reads HtmlMainPageFirstPart, which ProcessMainPage
		/// sets.
		/// </summary>
		public HtmlCreatorResources()
		{
			ColorCodeReplacement = ColorManager.TranslateColorCodeOnly(ColorCode);
			LoadTemplates();
			ProcessMainPage();
			Insert_Base64_to_MainPage_CSS();
		}

		/// <summary>
		/// Cloning each array is enough: strings are immutable, and HtmlCreator replaces slots
		/// rather than editing strings, so changes to the copy never reach this instance. The lists
		/// are copied into new lists for the same reason.
		/// </summary>
		private HtmlCreatorResources(HtmlCreatorResources copyFrom)
		{
			HtmlTemplateStaticRowMainTitle = (string[])copyFrom.HtmlTemplateStaticRowMainTitle.Clone();
			HtmlTemplateStaticRowCurrentUser1 = (string[])copyFrom.HtmlTemplateStaticRowCurrentUser1.Clone();
			HtmlTemplateStaticRowCurrentUser2 = (string[])copyFrom.HtmlTemplateStaticRowCurrentUser2.Clone();
			HtmlTemplateStaticRowCurrentUser3 = (string[])copyFrom.HtmlTemplateStaticRowCurrentUser3.Clone();
			HtmlTemplateStaticRowTotalScore = (string[])copyFrom.HtmlTemplateStaticRowTotalScore.Clone();
			HtmlTemplateStaticRowTitle = (string[])copyFrom.HtmlTemplateStaticRowTitle.Clone();
			HtmlTemplateRowHeaderSummary = (string[])copyFrom.HtmlTemplateRowHeaderSummary.Clone();
			HtmlTemplateStaticRowTitle2 = (string[])copyFrom.HtmlTemplateStaticRowTitle2.Clone();
			HtmlTemplateStaticRowAction = (string[])copyFrom.HtmlTemplateStaticRowAction.Clone();
			HtmlTemplateStaticRowActionFree = (string[])copyFrom.HtmlTemplateStaticRowActionFree.Clone();
			HtmlTemplateStaticRowAiDialog = (string[])copyFrom.HtmlTemplateStaticRowAiDialog.Clone();
			HtmlTemplateRowHeader = (string[])copyFrom.HtmlTemplateRowHeader.Clone();
			HtmlTemplateRowText = (string[])copyFrom.HtmlTemplateRowText.Clone();
			HtmlTemplateRowLine = (string[])copyFrom.HtmlTemplateRowLine.Clone();
			HtmlTemplateAiSummary = (string[])copyFrom.HtmlTemplateAiSummary.Clone();
			HtmlTemplateDebriefingMain = (string[])copyFrom.HtmlTemplateDebriefingMain.Clone();
			HtmlTemplateDebriefingLine = (string[])copyFrom.HtmlTemplateDebriefingLine.Clone();
			HtmlTemplateCycleInfo = (string[])copyFrom.HtmlTemplateCycleInfo.Clone();
			HtmlTemplateLivePalpInfo = (string[])copyFrom.HtmlTemplateLivePalpInfo.Clone();
			HtmlTemplateLivePalpCombined = (string[])copyFrom.HtmlTemplateLivePalpCombined.Clone();

			HtmlMainPageFirstPart = new List<string>(copyFrom.HtmlMainPageFirstPart);
			HtmlMainPageLastPart = new List<string>(copyFrom.HtmlMainPageLastPart);

			HtmlTemplateRowLineStr = copyFrom.HtmlTemplateRowLineStr;

			ColorCodeReplacement = copyFrom.ColorCodeReplacement;
		}

		public HtmlCreatorResources GetCopy()
		{
			return new HtmlCreatorResources(this);
		}

		/// <summary>
		/// If no line contains PAST_HERE, the whole page lands in the first part and the last part
		/// stays empty. Every line after the first marker goes to the last part, including any
		/// further marker lines.
		/// </summary>
		private void ProcessMainPage()
		{
			string[] main = LoadTemplate("HTML_Parts/01_MAIN_PAGE");

			HtmlMainPageFirstPart = new List<string>();
			HtmlMainPageLastPart = new List<string>();

			bool first = true;
			foreach (var line in main)
			{
				if (first)
				{
					if (line.Contains("PAST_HERE"))
					{
						first = false;
					}
					else
					{
						HtmlMainPageFirstPart.Add(line);
					}
				}
				else
				{
					HtmlMainPageLastPart.Add(line);
				}
			}
		}

		private void LoadTemplates()
		{
			HtmlTemplateStaticRowMainTitle = LoadTemplate("HTML_Parts/02_StaticRow_MainTitle");
			HtmlTemplateStaticRowCurrentUser1 = LoadTemplate("HTML_Parts/03_StaticRow_CurrentUser_1");
			HtmlTemplateStaticRowCurrentUser2 = LoadTemplate("HTML_Parts/03_StaticRow_CurrentUser_2");
			HtmlTemplateStaticRowCurrentUser3 = LoadTemplate("HTML_Parts/03_StaticRow_CurrentUser_3");
			HtmlTemplateStaticRowTotalScore = LoadTemplate("HTML_Parts/04_StaticRow_TotalScore");
			HtmlTemplateStaticRowTitle = LoadTemplate("HTML_Parts/05_1_StaticRow_Title");
			HtmlTemplateRowHeaderSummary = LoadTemplate("HTML_Parts/05_2_RowHeader_Summary");
			HtmlTemplateStaticRowTitle2 = LoadTemplate("HTML_Parts/06_StaticRow_Title2");
			HtmlTemplateStaticRowAction = LoadTemplate("HTML_Parts/07_StaticRow_Action");
			HtmlTemplateStaticRowActionFree = LoadTemplate("HTML_Parts/07_StaticRow_Action");
			HtmlTemplateStaticRowAiDialog = LoadTemplate("HTML_Parts/07_StaticRow_Action");
			HtmlTemplateRowHeader = LoadTemplate("HTML_Parts/RowHeader");
			HtmlTemplateRowText = LoadTemplate("HTML_Parts/RowText");
			HtmlTemplateRowLine = LoadTemplate("HTML_Parts/RowLine");
			HtmlTemplateAiSummary = LoadTemplate("HTML_Parts/AiSummary");
			HtmlTemplateDebriefingMain = LoadTemplate("HTML_Parts/AiDebriefingMain");
			HtmlTemplateDebriefingLine = LoadTemplate("HTML_Parts/AiDebriefingLine");
			HtmlTemplateCycleInfo = LoadTemplate("HTML_Parts/CycleInfo");
			HtmlTemplateLivePalpInfo = LoadTemplate("HTML_Parts/LivePalpInfo");
			HtmlTemplateLivePalpCombined = LoadTemplate("HTML_Parts/LivePalpCombined");

			HtmlTemplateRowLineStr = string.Concat(HtmlTemplateRowLine);
		}

		/// <summary>
		/// Only the first line of the asset is used, so the base64 data must sit on one line.
		/// </summary>
		private static string LoadBase64Template(string fileName)
		{
			return Resources.Load<TextAsset>(fileName).text.Split('\n')[0];
		}

		/// <summary>
		/// Maps each CSS placeholder tag to the text asset holding its base64 data.
		/// </summary>
		private void Insert_Base64_to_MainPage_CSS()
		{
			var replacements = new Dictionary<string, string>
			{
				{ "icon_Pass_tag", "HTML_Parts/iconsBase64/Icon_Pass" },
				{ "icon_Error_tag", "HTML_Parts/iconsBase64/Icon_Error" },
				{ "icon_Skipped_tag", "HTML_Parts/iconsBase64/Icon_Skipped" },
				{ "icon_NotInTime_tag", "HTML_Parts/iconsBase64/Icon_NotInTime" },
				{ "icon_bar0_tag", "HTML_Parts/iconsBase64/Icon_Bar0" },
				{ "icon_bar1_tag", "HTML_Parts/iconsBase64/Icon_Bar1" },
				{ "icon_bar2_tag", "HTML_Parts/iconsBase64/Icon_Bar2" },
				{ "icon_bar3_tag", "HTML_Parts/iconsBase64/Icon_Bar3" },
				{ "icon_bar4_tag", "HTML_Parts/iconsBase64/Icon_Bar4" },
				{ "icon_bar5_tag", "HTML_Parts/iconsBase64/Icon_Bar5" },
				{ "icon_None_tag", "HTML_Parts/iconsBase64/Icon_None" }
			};

			HtmlMainPageFirstPart = HtmlMainPageFirstPart.Select(line =>
			{
				// Each line gets at most one tag replaced, the first key it contains. That key is
				// then removed, so each tag is filled only in the first line where it appears.
				var key = replacements.Keys.FirstOrDefault(line.Contains);
				if (key == null) return line;

				var replaced = line.Replace(key, LoadBase64Template(replacements[key]));
				replacements.Remove(key);
				return replaced;
			}).ToList();
		}

		/// <summary>
		/// Paths are relative to a Resources folder and have no extension, as Resources.Load
		/// expects.
		/// </summary>
		private static string[] LoadTemplate(string fileName)
		{
			return Resources.Load<TextAsset>(fileName).text.Split('\n');
		}
	}
}
