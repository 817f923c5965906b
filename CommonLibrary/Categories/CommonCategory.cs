using System.Diagnostics;
using System.Threading.Tasks;

namespace CommonLibrary.Categories
{
    public static class CommonCategory
    {
        /// <summary>
        /// 记录任务中未处理的异常（写入 Trace），避免异常无人观察
        /// </summary>
        public static void LogException<T>(Task<T> task)
        {
            task.ContinueWith(t => Trace.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
