/*
 * Builds one HTML report by filling "|name|"-style placeholders in line templates taken from an
 * HtmlCreatorResources instance, then joining those templates in a fixed order. Sections that
 * appear once (main title, user rows, total score, section titles) are overwritten in place inside
 * the resources object. Repeatable rows are cloned from a template and queued in private lists.
 * Every Generate, Set and Add call has to come before Finish, which runs MergeAllParts to stitch
 * the sections together, swap the color code and write the lines to disk. Because the resources
 * arrays are overwritten, pass a GetCopy() result when the source templates must stay reusable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Core.Books;
using Core.Common;
using Core.ReportViewer.Document;
using Core.Skin;
using Core.Statistics;
using UnityEngine;

namespace Core.ReportViewer.Document
{
	public class HtmlCreator
	{
		/// <summary>
		/// Placeholders are written straight into this object's arrays, so after a method runs its
		/// templates hold filled values.
		/// </summary>
		private readonly HtmlCreatorResources _resourcesCopy;
		/// <summary>
		/// Set by GenerateCurrentUser; in MergeAllParts these three flags decide which of the three
		/// current-user rows are emitted.
		/// </summary>
		private bool _showUserName;
		private bool _showUserDetails;
		private bool _showVitoDetails;

		/// <summary>
		/// Output lines that MergeAllParts assembles and Finish writes.
		/// </summary>
		private readonly List<string> _finalReport = new List<string>();
		/// <summary>
		/// Each entry is one filled template block; the detailed, summary and AI dialog blocks are
		/// flattened in list order at merge time.
		/// </summary>
		private readonly List<string[]> _rowsDetailedReport = new List<string[]>();
		private readonly List<string[]> _rowsSummary = new List<string[]>();
		private readonly List<string[]> _aiDialog = new List<string[]>();
		/// <summary>
		/// Flat line lists for cycle-image blocks and LivePalp blocks. The cycle blocks go before
		/// the action title, and the LivePalp blocks go after all detailed rows.
		/// </summary>
		private readonly List<string> _braydenCyclesInfo = new List<string>();
		private readonly List<string> _livePalpInfo = new List<string>();


		public HtmlCreator(HtmlCreatorResources resourcesCopy)
		{
			_resourcesCopy = resourcesCopy;
		}

		public void GenerateMainTitle(string title, string subtitle)
		{
			// The "|sub|" search only starts on the line after the one holding "|main|", so a
			// "|sub|" on that same line or earlier is left as is; each tag is replaced once.
			var found = false;
			for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowMainTitle.Length; i++)
			{
				if (!found)
				{
					if (_resourcesCopy.HtmlTemplateStaticRowMainTitle[i].Contains("|main|"))
					{
						found = true;
						_resourcesCopy.HtmlTemplateStaticRowMainTitle[i] =
							_resourcesCopy.HtmlTemplateStaticRowMainTitle[i].Replace("|main|", title);
					}
				}
				else
				{
					if (_resourcesCopy.HtmlTemplateStaticRowMainTitle[i].Contains("|sub|"))
					{
						_resourcesCopy.HtmlTemplateStaticRowMainTitle[i] =
							_resourcesCopy.HtmlTemplateStaticRowMainTitle[i].Replace("|sub|", subtitle);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Fills the title above the detailed rows; only the first "|actions|" line of its template
		/// is changed.
		/// </summary>
		public void SetTitleAction(string title)
		{
			for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowAction.Length; i++)
			{
				if (_resourcesCopy.HtmlTemplateStaticRowAction[i].Contains("|actions|"))
				{
					_resourcesCopy.HtmlTemplateStaticRowAction[i] =
						_resourcesCopy.HtmlTemplateStaticRowAction[i].Replace("|actions|", title);
					break;
				}
			}
		}

		/// <summary>
		/// Works like SetTitleAction but on a separate array, so the AI dialog section can carry
		/// its own title even though both arrays load from the same template file.
		/// </summary>
		public void SetTitleAiDialog(string title)
		{
			for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowAiDialog.Length; i++)
			{
				if (_resourcesCopy.HtmlTemplateStaticRowAiDialog[i].Contains("|actions|"))
				{
					_resourcesCopy.HtmlTemplateStaticRowAiDialog[i] =
						_resourcesCopy.HtmlTemplateStaticRowAiDialog[i].Replace("|actions|", title);
					break;
				}
			}
		}

		/// <summary>
		/// Each call appends a fresh copy of the cycle template, with the bytes base64-encoded into
		/// its first "|image|" line, so several cycle blocks can be stacked.
		/// </summary>
		public void AddBraydenCycleInfo(byte[] cycleVisualization)
		{
			string[] temp = (string[])_resourcesCopy.HtmlTemplateCycleInfo.Clone();
			for (int i = 0; i < temp.Length; i++)
			{
				if (temp[i].Contains("|image|"))
				{
					string base64string = Convert.ToBase64String(cycleVisualization);
					temp[i] = temp[i].Replace("|image|", base64string);
					break;
				}
			}

			_braydenCyclesInfo.AddRange(temp);
		}

		/// <summary>
		/// Returns the text between the first "&gt;" and the first "&lt;/", e.g.
		/// "&lt;color=red&gt;Hi&lt;/color&gt;" gives "Hi". Null or empty input gives "", and text
		/// without "&lt;color" comes back unchanged.
		/// </summary>
		private string GetTextInsideColorTag(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return "";
			}

			if (!text.Contains("<color"))
			{
				return text;
			}

			int startIndex = text.IndexOf(">", StringComparison.Ordinal) + 1;
			int endIndex = text.IndexOf("</", StringComparison.Ordinal);

			string showText = text.Substring(startIndex, endIndex - startIndex);

			return showText;
		}

		/// <summary>
		/// Clones the action title template, so unlike SetTitleAction it can be called many times;
		/// each call adds a sub-title block in order among the detailed rows.
		/// </summary>
		public void GenerateMiniTitleCustom(string title)
		{
			var temp = (string[])_resourcesCopy.HtmlTemplateStaticRowActionFree.Clone();
			for (int i = 0; i < temp.Length; i++)
			{
				if (temp[i].Contains("|actions|"))
				{
					temp[i] = temp[i].Replace("|actions|", title);
					break;
				}
			}

			_rowsDetailedReport.Add(temp);
		}

		public void GenerateRowsDetailedReport(IReadOnlyList<IDocumentRow> list)
		{
			var iconClass_none = GetIconClass(IconType.None);
			var iconClass_notInTime = GetIconClass(IconType.NotInTime);

			// The shared row-line template array is added itself, not a clone, as the first block.
			_rowsDetailedReport.Add(_resourcesCopy.HtmlTemplateRowLine);

			foreach (var documentRow in list)
			{
				// Each row is tested against all three row types. A header row fills its title,
				// replaces the literal "100%" with the grade text, and swaps "6C757D" for the
				// row's color code when one is given.
				if (documentRow is DocumentRowHeader castHeader)
				{
					var temp = (string[])_resourcesCopy.HtmlTemplateRowHeader.Clone();
					for (int i = 0; i < temp.Length; i++)
					{
						temp[i] = temp[i].Replace("|rowTitle|", castHeader.Title);
						temp[i] = temp[i].Replace("100%", castHeader.GradeText);

						if (!string.IsNullOrWhiteSpace(castHeader.PercentColorCode))
						{
							temp[i] = temp[i].Replace("6C757D", castHeader.PercentColorCode);
						}
					}

					for (int i = 0; i < temp.Length; i++)
					{
						temp[i] = temp[i].Replace("|LINE|", _resourcesCopy.HtmlTemplateRowLineStr);
					}

					_rowsDetailedReport.Add(temp);
				}

				if (documentRow is DocumentRowText castText)
				{
					var iconClass = GetIconClass(castText.IconType);

					var temp = (string[])_resourcesCopy.HtmlTemplateRowText.Clone();
					for (int i = 0; i < temp.Length; i++)
					{
						string legalDescription = castText.Description.Replace("\n", "<br>");

						temp[i] = temp[i].Replace("|subrow|", legalDescription);
						temp[i] = temp[i].Replace("|icon|", iconClass);

						// Adjust padding for numbered lines
						var match = Regex.Match(castText.Description.Trim(), @"(\d+\.)+");
						if (match.Success)
						{
							int count = match.Groups[1].Captures.Count;
							int d = count - 2;
							if (d > 0)
							{
								temp[i] = temp[i].Replace("|padding|", (20 * d).ToString());
							}
						}
						// Rows with fewer levels get no indent, and the text its plain colour.
						temp[i] = temp[i].Replace("|padding|", "0").Replace("COLOR_TAG", "000000");

						// A NotInTime row gets the NotInTime icon, but a row whose IconType is
						// None shows the empty icon in both slots.
						string nit = castText.NotInTime ? iconClass_notInTime : iconClass_none;
						if (castText.IconType == IconType.None)
						{
							nit = iconClass_none;
						}

						temp[i] = temp[i].Replace("|icon_NotInTime|", nit);
						temp[i] = temp[i].Replace("|LINE|", _resourcesCopy.HtmlTemplateRowLineStr);
					}

					_rowsDetailedReport.Add(temp);
				}

				if (documentRow is DocumentRowLivePalp castLivePalp)
				{
					// LivePalp rows go to their own list, so they appear after all detailed rows
					// rather than at their place in the input list.
					var temp = (string[])_resourcesCopy.HtmlTemplateLivePalpCombined.Clone();
					string image = Convert.ToBase64String(castLivePalp.ScreenshotBytes);
					string statsText = castLivePalp.StatsText.Replace("\n", "<br>");

					for (int i = 0; i < temp.Length; i++)
					{
						if (temp[i].Contains("|image|"))
						{
							temp[i] = temp[i].Replace("|image|", image);
						}

						if (temp[i].Contains("|stats|"))
						{
							temp[i] = temp[i].Replace("|stats|", statsText);
						}
					}

					_livePalpInfo.AddRange(temp);
				}
			}
		}

		/// <summary>
		/// Adds one summary block per row; grade5 picks the bar icon through GetBarIcon, e.g. 75
		/// gives icon_Bar4.
		/// </summary>
		public void GenerateRowsSummary(List<DocumentRowSummary> list)
		{
			foreach (var row in list)
			{
				var temp = (string[])_resourcesCopy.HtmlTemplateRowHeaderSummary.Clone();
				for (int i = 0; i < temp.Length; i++)
				{
					temp[i] = temp[i].Replace("|rowTitle|", row.title1);
					temp[i] = temp[i].Replace("|%|", row.gradeText2);
					temp[i] = temp[i].Replace("|icon_bar|", GetBarIcon(row.grade5));
				}

				_rowsSummary.Add(temp);
			}
		}


		/// <summary>
		/// Fills the detailed-section title in place, on the first "|detailedReport|" line only.
		/// </summary>
		public void GenerateRowTitleDetialedReportWord(string title)
		{
			for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowTitle2.Length; i++)
			{
				if (_resourcesCopy.HtmlTemplateStaticRowTitle2[i].Contains("|detailedReport|"))
				{
					_resourcesCopy.HtmlTemplateStaticRowTitle2[i] =
						_resourcesCopy.HtmlTemplateStaticRowTitle2[i].Replace("|detailedReport|", title);
					break;
				}
			}
		}

		/// <summary>
		/// A null or empty argument hides its row entirely at merge time instead of leaving an
		/// empty row. Given values are HTML-encoded before insertion.
		/// </summary>
		public void GenerateCurrentUser(string name, string details, string vitoDetails = "")
		{
			_showUserName = !(string.IsNullOrEmpty(name));
			_showUserDetails = !(string.IsNullOrEmpty(details));
			_showVitoDetails = !(string.IsNullOrEmpty(vitoDetails));

			if (_showUserName)
			{
				for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowCurrentUser1.Length; i++)
				{
					if (_resourcesCopy.HtmlTemplateStaticRowCurrentUser1[i].Contains("|name|"))
					{
						_resourcesCopy.HtmlTemplateStaticRowCurrentUser1[i] =
							_resourcesCopy.HtmlTemplateStaticRowCurrentUser1[i].Replace("|name|", WebUtility.HtmlEncode(name));
						break;
					}
				}
			}

			if (_showUserDetails)
			{
				for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowCurrentUser2.Length; i++)
				{
					if (_resourcesCopy.HtmlTemplateStaticRowCurrentUser2[i].Contains("|details|"))
					{
						_resourcesCopy.HtmlTemplateStaticRowCurrentUser2[i] =
							_resourcesCopy.HtmlTemplateStaticRowCurrentUser2[i].Replace("|details|", WebUtility.HtmlEncode(details));
						break;
					}
				}
			}

			if (_showVitoDetails)
			{
				for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowCurrentUser3.Length; i++)
				{
					if (_resourcesCopy.HtmlTemplateStaticRowCurrentUser3[i].Contains("|vitoDetails|"))
					{
						_resourcesCopy.HtmlTemplateStaticRowCurrentUser3[i] =
							_resourcesCopy.HtmlTemplateStaticRowCurrentUser3[i].Replace("|vitoDetails|", WebUtility.HtmlEncode(vitoDetails));
						break;
					}
				}
			}
		}

		/// <summary>
		/// Forwards the counter's values, passing TotalScore as the progress string that the
		/// overload parses back to an int.
		/// </summary>
		public void GenerateTotalScore(ScoreCounter scoreCounter)
		{
			GenerateTotalScore(scoreCounter.Pass
			                 , scoreCounter.WrongAnswer
			                 , scoreCounter.NotCompleted
			                 , scoreCounter.NotInTime
			                 , scoreCounter.TotalScore.ToString());
		}

		public void GenerateTotalScore(int totalScorePass, int totalScoreWrongAnswer, int totalScoreNotCompleted,
			int totalScoreNotInTime, string progress)
		{
			// tags and vals are matched by index, so both arrays must keep the same length and
			// order. Each tag is replaced only in the first template line that contains it.
			string[] tags = new[]
			{
				"|score1|", "|score2|", "|score3|", "|score4|", "|action1|", "|action2|", "|action3|", "|action4|", "|%|",
			};
			string[] vals = new[]
			{
				totalScorePass.ToString(),
				totalScoreWrongAnswer.ToString(),
				totalScoreNotCompleted.ToString(),
				totalScoreNotInTime.ToString(),
				TextData.Get(126), TextData.Get(283), TextData.Get(131), TextData.Get(132),
				progress
			};

			for (int i = 0; i < tags.Length; i++)
			{
				for (int j = 0; j < _resourcesCopy.HtmlTemplateStaticRowTotalScore.Length; j++)
				{
					if (_resourcesCopy.HtmlTemplateStaticRowTotalScore[j].Contains(tags[i]))
					{
						_resourcesCopy.HtmlTemplateStaticRowTotalScore[j] =
							_resourcesCopy.HtmlTemplateStaticRowTotalScore[j].Replace(tags[i], vals[i]);
						break;
					}
				}
			}

			// Calculate percent and color
			int a = int.Parse(vals[8]);
			// progress must be an integer string, or int.Parse throws. PERCENTAGE_TAG gets five
			// times that value (progress 80 writes 400), while the color uses the value itself.
			float percentage = 5 * a;
			string hex_color = GetHexColorFromPercentage(a);

			// At most three COLOR_TAG_CIRCLEM lines are recolored; the loop stops at the third, so
			// a PERCENTAGE_TAG on any later line stays unreplaced.
			int cnt = 0;
			for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowTotalScore.Length; i++)
			{
				if (_resourcesCopy.HtmlTemplateStaticRowTotalScore[i].Contains("PERCENTAGE_TAG"))
				{
					_resourcesCopy.HtmlTemplateStaticRowTotalScore[i] =
						_resourcesCopy.HtmlTemplateStaticRowTotalScore[i].Replace("PERCENTAGE_TAG", percentage + "");
				}

				if (_resourcesCopy.HtmlTemplateStaticRowTotalScore[i].Contains("COLOR_TAG_CIRCLEM"))
				{
					_resourcesCopy.HtmlTemplateStaticRowTotalScore[i] =
						_resourcesCopy.HtmlTemplateStaticRowTotalScore[i].Replace("COLOR_TAG_CIRCLEM", hex_color);

					cnt++;
					if (cnt >= 3)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Fills the summary section title, which is emitted only when at least one summary row
		/// exists.
		/// </summary>
		public void GenerateRowTitleShortDetailsWord(string title)
		{
			for (int i = 0; i < _resourcesCopy.HtmlTemplateStaticRowTitle.Length; i++)
			{
				if (_resourcesCopy.HtmlTemplateStaticRowTitle[i].Contains("|shortDetails|"))
				{
					_resourcesCopy.HtmlTemplateStaticRowTitle[i] =
						_resourcesCopy.HtmlTemplateStaticRowTitle[i].Replace("|shortDetails|", title);
					break;
				}
			}
		}

		/// <summary>
		/// Call after all content methods; the file at path is created or overwritten with one
		/// entry per line.
		/// </summary>
		public void Finish(string path)
		{
			MergeAllParts();
			File.WriteAllLines(path, _finalReport);
			Debug.Log("[+] HTML report document ready, path: " + path);
		}

		/// <summary>
		/// The section order here defines the page layout. The AI summary, when added, rides inside
		/// the total score block. The method ends by swapping every ColorCode occurrence in all
		/// lines for the replacement color.
		/// </summary>
		private void MergeAllParts()
		{
			_finalReport.AddRange(_resourcesCopy.HtmlMainPageFirstPart);

			// Runs while _finalReport holds only the first page part, so a "|dir|" tag is honoured
			// only there.
			SetDirAttribute();

			_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowMainTitle);
			if (_showUserName)
			{
				_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowCurrentUser1);
			}

			if (_showUserDetails)
			{
				_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowCurrentUser2);
			}

			if (_showVitoDetails)
			{
				_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowCurrentUser3);
			}

			_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowTotalScore);

			if (_rowsSummary.Any())
			{
				_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowTitle);
				foreach (var item in _rowsSummary)
				{
					_finalReport.AddRange(item);
				}
			}

			_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowTitle2);

			_finalReport.AddRange(_braydenCyclesInfo);

			_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowAction);
			foreach (var item in _rowsDetailedReport)
			{
				_finalReport.AddRange(item);
			}

			if (_livePalpInfo.Any())
			{
				_finalReport.AddRange(_livePalpInfo);
			}

			if (_aiDialog.Any())
			{
				_finalReport.AddRange(_resourcesCopy.HtmlTemplateStaticRowAiDialog);
				foreach (var item in _aiDialog)
				{
					_finalReport.AddRange(item);
				}
			}

			_finalReport.AddRange(_resourcesCopy.HtmlMainPageLastPart);

			// This runs last so the color code is replaced in templates and inserted content
			// alike.
			var tempColor = _resourcesCopy.ColorCodeReplacement;
			for (int i = 0; i < _finalReport.Count; i++)
			{
				_finalReport[i] = _finalReport[i].Replace(HtmlCreatorResources.ColorCode, tempColor);
			}
		}

		/// <summary>
		/// Replaces the first "|dir|" with dir="rtl" when the session uses Arabic script, and
		/// removes it otherwise; any later occurrences are left.
		/// </summary>
		private void SetDirAttribute()
		{
			for (int i = 0; i < _finalReport.Count; i++)
			{
				string line = _finalReport[i];

				if (line.Contains("|dir|"))
				{
					string val = "";
					if (SessionData.Get<bool>(SessionData.Key.UseArabicScript, false))
					{
						 val = "dir=\"rtl\"";
					}
					_finalReport[i] = line.Replace("|dir|", val);

					break;
				}
			}
		}

		/// <summary>
		/// Maps an icon type to a CSS class; None and any value not listed give "icon_None".
		/// </summary>
		private static string GetIconClass(IconType type)
		{
			switch (type)
			{
				case IconType.Pass:
					return "icon_Pass";
				case IconType.Wrong:
					return "icon_Error";
				case IconType.Skipped:
					return "icon_Skipped";
				case IconType.NotInTime:
					return "icon_NotInTime";
				default:
					return "icon_None";
			}
		}

		/// <summary>
		/// Fading from color Red to Green
		/// </summary>
		private static string GetHexColorFromPercentage(int percentage)
		{
			// Red falls and green rises, meeting at the midpoint. 0 gives FF0000, 50 gives FFFF00
			// because both channels clamp at 1, and 100 gives 00FF00; blue stays 0.
			float percentageNorm = percentage / 100f;
			return ColorUtility.ToHtmlStringRGB(new Color(
				Mathf.Clamp(2 * (1 - percentageNorm), 0f, 1f), Mathf.Clamp(2 * percentageNorm, 0f, 1f), 0
			));
		}

		/// <summary>
		/// Thresholds: 90 and up gives Bar5, 70–89 Bar4, 50–69 Bar3, 30–49 Bar2, 0–29 Bar1, and
		/// negative grades give icon_None.
		/// </summary>
		private static string GetBarIcon(int grade)
		{
			var iconClass = "icon_None";
			if (grade >= 50)
			{
				if (grade >= 90)
				{
					iconClass = "icon_Bar5";
				}
				else if (grade >= 70)
				{
					iconClass = "icon_Bar4";
				}
				else
				{
					iconClass = "icon_Bar3";
				}
			}
			else if (grade >= 0)
			{
				if (grade >= 30)
				{
					iconClass = "icon_Bar2";
				}
				else
				{
					iconClass = "icon_Bar1";
				}
			}

			return iconClass;
		}

		/// <summary>
		/// Replaces the total score block with a single empty line, discarding whatever
		/// GenerateTotalScore or an earlier AddAiSummary put there. An AddAiSummary called
		/// afterwards still appends its block.
		/// </summary>
		public void FormAlgo()
		{
			_resourcesCopy.HtmlTemplateStaticRowTotalScore = new string[] { "" };
		}

		/// <summary>
		/// Starts with a row line, then adds two text rows per pair, trigger first and answer
		/// second, each prefixed with text from TextData.
		/// </summary>
		public void AddAiDialog(List<(string triggerText, string GPTAnswer)> dialogData)
		{
			_aiDialog.Add(_resourcesCopy.HtmlTemplateRowLine);
			var iconClass_none = GetIconClass(IconType.None);
			void AddLine(string text)
			{
				var temp = (string[])_resourcesCopy.HtmlTemplateRowText.Clone();
				for (int i = 0; i < temp.Length; i++)
				{
					// AI lines use color 727272 and no indent, unlike detailed rows.
					temp[i] = temp[i].Replace("COLOR_TAG", "727272").Replace("|padding|", "0");

					var encodedText = WebUtility.HtmlEncode(text);
					// If the encoded text contains a dotted number such as "1.2", it is rebuilt
					// from the whitespace just before that number, turned into &nbsp;, plus the
					// rest of that line from the number on.
					var match = Regex.Match(encodedText, @"(\s*)([0-9]+(\.[0-9]+)+.*)");
					if (match.Success)
					{
						encodedText = $"{match.Groups[1].Value.Replace(" ", "&nbsp;")}{match.Groups[2].Value}";
					}

					temp[i] = temp[i].Replace("|subrow|", encodedText);
					temp[i] = temp[i].Replace("|icon|", iconClass_none);
					temp[i] = temp[i].Replace("|icon_NotInTime|", iconClass_none);
					temp[i] = temp[i].Replace("|LINE|", _resourcesCopy.HtmlTemplateRowLineStr);
				}

				_aiDialog.Add(temp);
			}

			foreach (var (trigger, response) in dialogData)
			{
				AddLine(TextData.Get(481) + ": " + trigger);
				AddLine(TextData.Get(482) + ": " + response);
			}
		}

		/// <summary>
		/// Does nothing when the option is empty. The header text comes from TextData, and the
		/// summary is HTML-encoded with newlines turned into &lt;br&gt;.
		/// </summary>
		public void AddAiSummary(Opt<string> aiSummaryOpt)
		{
			if (!aiSummaryOpt.IsSome(out var aiSummary))
			{
				return;
			}

			var header = TextData.Get(693);
			var text = WebUtility.HtmlEncode(aiSummary).Replace("\n", "<br>");

			for (int i = 0; i < _resourcesCopy.HtmlTemplateAiSummary.Length; i++)
			{
				if (_resourcesCopy.HtmlTemplateAiSummary[i].Contains("|HEADER|"))
				{
					_resourcesCopy.HtmlTemplateAiSummary[i] =
						_resourcesCopy.HtmlTemplateAiSummary[i].Replace("|HEADER|", header);
				}

				if (_resourcesCopy.HtmlTemplateAiSummary[i].Contains("|TEXT|"))
				{
					_resourcesCopy.HtmlTemplateAiSummary[i] =
						_resourcesCopy.HtmlTemplateAiSummary[i].Replace("|TEXT|", text);
				}
			}

			// Appending to the total score array places the summary right after the score, with no
			// separate merge step.
			_resourcesCopy.HtmlTemplateStaticRowTotalScore =
				_resourcesCopy.HtmlTemplateStaticRowTotalScore.Concat(_resourcesCopy.HtmlTemplateAiSummary).ToArray();
		}
	}
}
