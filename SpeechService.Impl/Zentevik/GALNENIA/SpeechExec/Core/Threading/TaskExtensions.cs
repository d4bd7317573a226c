using System.Threading.Tasks;

namespace Zentevik.GALNENIA.SpeechExec.Core.Threading
{
    /// <summary>
    /// Extensions for fire and forget tasks.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Observes (and logs) the task's exception so that it is never rethrown as unobserved.
        /// Returns the task, which may be started afterwards.
        /// </summary>
        public static Task IgnoreExceptions(this Task task)
        {
            task.ContinueWith(t => Trace.LogDebug(t.Exception), TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }
    }
}
