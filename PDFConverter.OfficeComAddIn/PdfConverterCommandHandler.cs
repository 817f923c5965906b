/*
 * Turns a command string into a converter launch and raises before and after events around it.
 * ExecuteCommand fires BeforeCommandExecute, stops if a subscriber cancelled, and parses the name
 * into ConvertType. It then calls PdfConverterHelper.RunCommand and records the name.
 * AfterCommandExecute fires only after a successful launch.
 */
using PDFConverter.OfficeComAddIn.Enums;
using PDFConverter.OfficeComAddIn.Helpers;
using PDFConverter.OfficeComAddIn.Models;
using System;

namespace PDFConverter.OfficeComAddIn
{
    public class PdfConverterCommandHandler
    {
        public string LastExecutedCommandName { get; private set; }

        public void ExecuteCommand(string command, string callerName, params string[] paths)
        {
            // Blank or whitespace commands throw ArgumentException before any event is raised.
            if (string.IsNullOrWhiteSpace(command))
            {
                throw new ArgumentException(nameof(command));
            }

            var eventArgs = OnBeforeCommandExecute(command);
            if (eventArgs.IsCancel)
            {
                return;
            }

            // Parsing ignores case, so "word2pdf" works, and it also accepts numeric text such as
            // "1" for Word2PDF; unknown names do nothing and raise no after event.
            if (Enum.TryParse<ConvertType>(command, true, out var convertType))
            {
                // Exceptions from RunCommand propagate, so LastExecutedCommandName and the after
                // event are skipped whenever the launch fails.
                PdfConverterHelper.RunCommand(convertType, callerName, paths ?? new string[] { });
                LastExecutedCommandName = command;
                OnAfterCommandExecute(command);
            }
        }

        public event EventHandler<PdfConverterCommandExecuteEventArgs> BeforeCommandExecute;
        public event EventHandler<PdfConverterCommandExecuteEventArgs> AfterCommandExecute;

        protected virtual PdfConverterCommandExecuteEventArgs OnBeforeCommandExecute(string command)
        {
            var e = new PdfConverterCommandExecuteEventArgs(command);
            BeforeCommandExecute?.Invoke(this, e);
            return e;
        }

        protected virtual PdfConverterCommandExecuteEventArgs OnAfterCommandExecute(string command)
        {
            var e = new PdfConverterCommandExecuteEventArgs(command);
            AfterCommandExecute?.Invoke(this, e);
            return e;
        }
    }
}
