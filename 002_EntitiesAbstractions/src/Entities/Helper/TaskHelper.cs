using System;
using System.Threading.Tasks;
using Entities.Abstractions.Helper;

namespace Entities.Helper {
    public static class TaskHelper {
        /// <summary>Runs a task without awaiting it; a failure goes to handleException, else to the log.</summary>
        public static async void FireAndForgetExecute(this Task task, Action<Exception> handleException = null, Action handleFinally = null) {
            try {
                await task;
            }
            catch (Exception e) {
                if (handleException != null)
                    handleException(e);
                else
                    Logger.GetLogger().ForContext(typeof(TaskHelper)).Error(e, "A fire-and-forget task failed");
            }
            finally {
                handleFinally?.Invoke();
            }
        }
    }
}
