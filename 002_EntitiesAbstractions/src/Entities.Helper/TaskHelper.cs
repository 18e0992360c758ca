using System;
using System.Threading.Tasks;

namespace Entities.Helper
{
	public static class TaskHelper
	{
		/// <summary>Lets a task run on without awaiting it; its exception goes to handleException (or is dropped),
		/// and handleFinally runs when it ends either way.</summary>
		public static async void FireAndForgetExecute(this Task task, Action<Exception> handleException = null, Action handleFinally = null)
		{
			try
			{
				await task.ConfigureAwait(false);
			}
			catch (Exception e)
			{
				handleException?.Invoke(e);
			}
			finally
			{
				handleFinally?.Invoke();
			}
		}
	}
}
