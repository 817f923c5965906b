/*
 * Carries a command name through the handler's before and after events; a BeforeCommandExecute
 * subscriber can set IsCancel to stop the run, and a null command throws.
 */
using System;

namespace PDFConverter.OfficeComAddIn.Models
{
    /// <summary>
    /// PDF编辑指令执行前传入数据
    /// </summary>
    public class PdfConverterCommandExecuteEventArgs : EventArgs
    {
        public string Command { get; }

        public Exception Exception { get; }

        public bool IsCancel { get; set; }

        public PdfConverterCommandExecuteEventArgs(string command, Exception exception = null)
        {
            Command = command ?? throw new ArgumentNullException(nameof(command));
            Exception = exception;
        }
    }
}
