/*
 * Declares the contract for building a statistics path for an item, from either a case name and id
 * or a Case, and for asynchronously adding a report under an id and specialization ids.
 */
using Core.Books;
using Cysharp.Threading.Tasks;

using JetBrains.Annotations;

using System.Threading;

namespace Core.Statistics
{
    public interface IStatisticsDataCollector
    {
        string GeneratePath(
            StatisticsData.Item data,
            bool isCourse,
            string caseName,
            string caseId);
        
        string GeneratePath(
            StatisticsData.Item data,
            bool isCourse,
            Case @case);
        
        UniTask AddReport(
            string id,
            string[] specializationIds,
            StatisticsData.Item data,
            bool isCourse,
            CancellationToken token = default);
    }
}
