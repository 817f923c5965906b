/*
 * Shared COM add-in base for the Word and Excel hosts. OnConnection stores the host object, and
 * its runtime type later decides which host is active. The ribbon click handler reads the command
 * from the control's Tag. For the host's own to-PDF command, it checks whether the active file is
 * saved and asks the user before continuing. It then passes the command and file path to the
 * shared command handler and shows an error when the converter is missing.
 */
using Extensibility;
using Microsoft.Office.Core;
using PDFConverter.OfficeComAddIn.Helpers;
using PDFConverter.OfficeComAddIn.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace PDFConverter.OfficeComAddIn
{
    public abstract class BaseAddIn : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Set on connect and cleared on disconnect; the Word/Excel checks are plain type tests on
        /// this object, so both report false after disconnection.
        /// </summary>
        protected object _applicationObject;
        protected readonly PdfConverterCommandHandler _handler = new PdfConverterCommandHandler();

        public virtual void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            _applicationObject = Application;
        }

        public virtual void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            _applicationObject = null;
        }

        public virtual void OnAddInsUpdate(ref Array custom)
        {
        }

        public virtual void OnStartupComplete(ref Array custom)
        {
        }

        public virtual void OnBeginShutdown(ref Array custom)
        {
        }

        /// <summary>
        /// An empty string means no custom ribbon; the Word and Excel subclasses override this with
        /// embedded XML.
        /// </summary>
        public virtual string GetCustomUI(string RibbonID) => string.Empty;

        protected virtual string GetResourceText(string resourceName) => ResourceHelper.GetResourceText(resourceName);

        protected virtual T GetApplication<T>() where T : class => _applicationObject as T;

        protected virtual bool IsWordApplication(out Microsoft.Office.Interop.Word.Application application)
        {
            application = GetApplication<Microsoft.Office.Interop.Word.Application>();
            return application != null;
        }

        protected virtual bool IsExcelApplication(out Microsoft.Office.Interop.Excel.Application application)
        {
            application = GetApplication<Microsoft.Office.Interop.Excel.Application>();
            return application != null;
        }

        /// <summary>
        /// The ribbon button's Tag holds the ConvertType name; a missing control or Tag yields "",
        /// which ExecuteCommand rejects.
        /// </summary>
        protected virtual string GetButtonCommand(IRibbonControl control) => control?.Tag?.ToString() ?? "";

        /// <summary>
        /// A document with no file name counts as unsaved, e.g. a new "Document1" with empty Path
        /// returns false and triggers the prompt; an unknown host counts as saved.
        /// </summary>
        protected virtual bool IsActiveDocumentSaved()
        {
            var fileName = GetActiveDocumentFileName();
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }
            if (IsWordApplication(out var wordApplication))
            {
                if (wordApplication.ActiveDocument == null)
                {
                    return true;
                }
                return wordApplication.ActiveDocument.Saved;
            }
            if (IsExcelApplication(out var excelApplication))
            {
                if (excelApplication.ActiveWorkbook == null)
                {
                    return true;
                }
                return excelApplication.ActiveWorkbook.Saved;
            }
            return true;
        }

        /// <summary>
        /// Returns "" when there is no active document or it has never been saved to disk, and null
        /// when the host is neither Word nor Excel.
        /// </summary>
        protected virtual string GetActiveDocumentFileName()
        {
            if (IsWordApplication(out var wordApplication))
            {
                if (wordApplication.ActiveDocument == null)
                {
                    return "";
                }
                var path = wordApplication.ActiveDocument.Path;
                if (string.IsNullOrWhiteSpace(path))
                {
                    return "";
                }
                var fileTitle = wordApplication.ActiveDocument.Name;
                return Path.Combine(path, fileTitle);
            }
            if (IsExcelApplication(out var excelApplication))
            {
                if (excelApplication.ActiveWorkbook == null)
                {
                    return "";
                }
                var path = excelApplication.ActiveWorkbook.Path;
                if (string.IsNullOrWhiteSpace(path))
                {
                    return "";
                }
                var fileTitle = excelApplication.ActiveWorkbook.Name;
                return Path.Combine(path, fileTitle);
            }
            return null;
        }

        /// <summary>
        /// Prefixes the embedded-resource namespace; a missing or unreadable image returns null
        /// instead of throwing.
        /// </summary>
        public virtual Image LoadImage(string name)
        {
            try
            {
                return ResourceHelper.GetImage("PDFConverter.OfficeComAddIn.Resources." + name);
            }
            catch
            {
                return null;
            }
        }

        public void Button_Click_PdfConverterCommondExecute(IRibbonControl control)
        {
            var command = GetButtonCommand(control);
            var argFiles = new List<string>();
            var callerName = "";
            var hostPdfCommandName = "";
            // Only the host's own to-PDF command (Word2PDF in Word, Excel2PDF in Excel) gets the
            // active file attached; every other command launches with an empty file list.
            if (IsWordApplication(out _))
            {
                callerName = "WordAddIn";
                hostPdfCommandName = Enums.ConvertType.Word2PDF.ToString();
            }
            else if (IsExcelApplication(out _))
            {
                callerName = "ExcelAddIn";
                hostPdfCommandName = Enums.ConvertType.Excel2PDF.ToString();
            }

            if (command.Equals(hostPdfCommandName, StringComparison.OrdinalIgnoreCase))
            {
                // Exceptions while reading document state are swallowed, and the command still
                // runs with whatever files were collected, possibly none.
                try
                {
                    if (!IsActiveDocumentSaved())
                    {
                        var dlgResult = MessageBox.Show(I18n.Get("MSG_DOC_UNSAVED_CONVERTER_QUESTION", "文档尚未保存，是否继续执行转换PDF操作？"), I18n.Get("TIP", "提示"), MessageBoxButtons.YesNo);
                        if (dlgResult == System.Windows.Forms.DialogResult.No)
                        {
                            return;
                        }
                    }
                    // For a modified document that has a path, this passes the file as last saved
                    // on disk, which is why the prompt above asks first.
                    if (!string.IsNullOrWhiteSpace(GetActiveDocumentFileName()))
                    {
                        argFiles.Add(GetActiveDocumentFileName());
                    }
                }
                catch
                {
                }
            }
            try
            {
                _handler.ExecuteCommand(command, callerName, argFiles.ToArray());
            }
            catch (FileNotFoundException)
            {
                // A missing converter gets the "not installed" message; every other failure shows
                // its own message.
                MessageBox.Show(I18n.Get("MSG_PDFCONVERTER_UNSETUP", "未安装PDF编辑转换大师"), I18n.Get("ERROR", "错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, I18n.Get("ERROR", "错误"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
