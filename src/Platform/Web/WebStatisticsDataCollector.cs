/*
 * Builds the file path for a statistics record under the app's persistent data folder in
 * Statistics/Web, naming it by case id plus the item's date and start time. The folder is passed
 * to DirectoryPath.CheckDirectory before the path is returned. AddReport does not send reports
 * anywhere and completes at once.
 */
using System;
using System.IO;
using Core.Books;
using Core.Common;
using Core.Statistics;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Platform.Web
{
	[UsedImplicitly]
	public class WebStatisticsDataCollector : IStatisticsDataCollector
	{
		public string GeneratePath(StatisticsData.Item data, bool isCourse, string caseName, string caseId)
		{
			string date = data.date;
			string time = data.startTime;
			// Slashes and colons become hyphens, so the date and time form one file name rather
			// than nested folders or an invalid name.
			string created_id = date.Replace('/', '-') + "_" + time.Replace(':', '-');
			string new_path = Path.Combine(Application.persistentDataPath, "Statistics", "Web");
			DirectoryPath.CheckDirectory(new_path);
			return Path.Combine(new_path, caseId + "-" + created_id);
		}
		
		public string GeneratePath(StatisticsData.Item data, bool isCourse, Case @case)
		{
			string date = data.date;
			string time = data.startTime;
			string created_id = date.Replace('/', '-') + "_" + time.Replace(':', '-');
			string new_path = Path.Combine(Application.persistentDataPath, "Statistics", "Web");
			DirectoryPath.CheckDirectory(new_path);
			return Path.Combine(new_path, @case.id + "-" + created_id);
		}

		public UniTask AddReport(string id, string[] specializationIds, StatisticsData.Item data, bool isCourse, System.Threading.CancellationToken token = default)
		{
			return UniTask.CompletedTask;
		}
	}
}
