using System;
using System.Threading;
using System.Threading.Tasks;

namespace GaldaLin.TouchApp.Viewer.Utils
{
	public static class TaskUtil
	{
		/// <summary>
		/// Runs f until it succeeds, it has run maxTries times, or retryWhen says the failure is not worth a retry.
		/// </summary>
		public static async Task<T> RetryOnFault<T> (Func<Task<T>> f, int maxTries, Func<Exception, Task<bool>> retryWhen)
		{
			for (int i = 1; ; i++)
			{
				try
				{
					return await f ().ConfigureAwait (false);
				}
				catch (Exception ex) when (i < maxTries && !(ex is OperationCanceledException))
				{
					if (!await retryWhen (ex).ConfigureAwait (false))
					{
						throw;
					}
				}
			}
		}

		public static Task FromCanceled (CancellationToken cancellationToken) => Task.FromCanceled (cancellationToken);

		public static Task<T> FromCanceled<T> (CancellationToken cancellationToken) => Task.FromCanceled<T> (cancellationToken);
	}
}
