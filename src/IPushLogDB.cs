/*
 * Contract for a local store of push-log entries and their categories, mixing synchronous reads
 * and writes with asynchronous fetch and refresh calls whose timeout defaults to 30. Log writes
 * come in single and bulk forms, and in plain, insert-or-ignore and insert-or-replace variants,
 * each returning an int. Deletion works either outright or by marking an entry, and marking
 * accepts either the log object or its id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using GaldaLin.TouchApp.PushLog;

namespace GaldaLin.TouchApp.Viewer
{
	public interface IPushLogDB
	{
		int Delete(int logId);

		int DeleteAll();

		Task<Logs> FetchLogAsync(int logId, int timeout = 30);

		Logs Get(int logId);

		IEnumerable<Logs> GetLatestDecending();

		Task<List<LocalPushCategory>> FetchCategoriesAsync();

		List<string> GetCategoryTagIds();

		IEnumerable<LocalPushCategory> GetCurrentAppCategories();

		IEnumerable<LocalPushCategory> GetSubscribedCategories();

		/// <summary>
		/// Leaves out entries marked as deleted unless the caller passes true.
		/// </summary>
		IEnumerable<Logs> GetLogs(bool includeDeleted = false);

		int GetNewLogCount();

		int Insert(Logs log);

		int InsertAll(IEnumerable<Logs> logs);

		int InsertOrIgnore(Logs log);

		int InsertOrIgnoreAll(IEnumerable<Logs> logs);

		int InsertOrReplace(Logs log);

		int InsertOrReplaceAll(IEnumerable<Logs> logs);

		void MarkDeleted(Logs log);

		void MarkDeleted(int logId);

		Task RefreshDataAsync(int timeout = 30);

		void ResetRefreshTimeout();

		int Update(LocalPushCategory category);

		int Update(Logs log);

		int UpdateAll(IEnumerable<Logs> logs);
	}
}
