/*
 * Launches the external converter executable with a command and a file list. RunCommand first asks
 * FindInstallPath for the install folder. With the flag as initialised here, that lookup reads the
 * machine-wide registry, trying the 64-bit view and then the 32-bit view. It walks product subkeys
 * under one vendor key and accepts the first Path that holds the executable. RunCommand then
 * starts the process and returns at once without waiting. TryRunCommand wraps the same call for
 * callers that prefer a boolean result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using PDFConverter.OfficeComAddIn.Enums;

namespace PDFConverter.OfficeComAddIn.Helpers
{
    public static class PdfConverterHelper
    {
        /// <summary>
        /// Selects the per-user single-value lookup when true; initialised false here, so
        /// FindInstallPath takes the registry-view search.
        /// </summary>
        private static bool ChannelIsGalvorio { get; } = false;

        public static void RunCommand(ConvertType convertType, string callerName, IEnumerable<string> fileNameList)
        {
            // Builds the first argument as the enum name and the caller joined by '@', for example
            // Word2PDF@WordAddIn.
            var arg = convertType.ToString() + "@" + callerName;

            var conv_path = Path.Combine(FindInstallPath(), ExeName + ".exe");
            // A missing executable surfaces as FileNotFoundException, which the ribbon click
            // handler turns into the "not installed" message.
            if (!File.Exists(conv_path))
            {
                throw new FileNotFoundException();
            }

            // Disposing the Process only releases this side's handle; the started converter keeps
            // running and the add-in does not wait for it.
            using (Process _convertProcess = new Process())
            {
                // All paths travel as one quoted argument joined by '|', e.g. Word2PDF@WordAddIn
                // "C:\d\a.docx"; an empty list still passes a quoted empty string.
                _convertProcess.StartInfo = new ProcessStartInfo
                {
                    FileName = conv_path,
                    Arguments = string.Format("{0} {1}", arg, "\"" + string.Join("|", fileNameList) + "\""),
                };
                _convertProcess.Start();
            }
        }

        /// <summary>
        /// Any exception, including registry or process-start failures, is returned through the out
        /// parameter with false instead of propagating.
        /// </summary>
        public static bool TryRunCommand(ConvertType convertType, string callerName, IEnumerable<string> fileNameList, out Exception exception)
        {
            exception = null;
            try
            {
                RunCommand(convertType, callerName, fileNameList);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// Used both as the executable's base name and as the per-user registry subkey name.
        /// </summary>
        private static string ExeName = "PDFConverter";

        /// <summary>
        /// 查找安装路径
        /// </summary>
        /// <returns></returns>
        private static string FindInstallPath()
        {
            var install_path = string.Empty;

            if (ChannelIsGalvorio)
            {
                install_path = Registry.GetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\" + ExeName, "InstallLocation", null) as string;
            }
            else
            {
                // The 64-bit registry view wins; the 32-bit view is consulted only when the first
                // result is null or empty.
                install_path = FindInstallPath(RegistryView.Registry64);
                if (string.IsNullOrEmpty(install_path))
                {
                    install_path = FindInstallPath(RegistryView.Registry32);
                }
            }

            return install_path;
        }

        /// <summary>
        /// Scans HKLM\SOFTWARE\evdavo in the given view and returns the first matching product's
        /// Path whose folder really contains the executable; keys with blank paths or no executable
        /// are skipped.
        /// </summary>
        private static string FindInstallPath(RegistryView registryView)
        {
            var install_path = string.Empty;

            using (var machineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
            {
                using (var vendorKey = machineKey?.OpenSubKey(@"SOFTWARE\evdavo"))
                {
                    if (vendorKey != null)
                    {
                        var productNames = GetPossibleProductNames();
                        foreach (var keyName in vendorKey.GetSubKeyNames())
                        {
                            var key = keyName.ToLower();//注意要兼容以前的
                            if (productNames.Contains(key))
                            {
                                using (RegistryKey subKey = vendorKey.OpenSubKey(keyName))
                                {
                                    install_path = subKey.GetValue("Path") as string;
                                    if (string.IsNullOrWhiteSpace(install_path))
                                    {
                                        continue;
                                    }
                                    //检查目录是否正确
                                    var conv_path = Path.Combine(install_path, ExeName + ".exe");
                                    if (!File.Exists(conv_path))
                                    {
                                        continue;
                                    }
                                    return install_path;
                                }
                            }
                            // The list compares exactly, so upper-casing lets a key stored as
                            // "pdf转换器" match the entry "PDF转换器".
                            key = keyName.ToUpper();
                            if (productNames.Contains(key))
                            {
                                using (RegistryKey subKey = vendorKey.OpenSubKey(keyName))
                                {
                                    install_path = subKey.GetValue("Path") as string;
                                    if (string.IsNullOrWhiteSpace(install_path))
                                    {
                                        continue;
                                    }
                                    var conv_path = Path.Combine(install_path, ExeName + ".exe");
                                    if (!File.Exists(conv_path))
                                    {
                                        continue;
                                    }
                                    return install_path;
                                }
                            }
                        }

                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns a new array on each call; Contains on it compares strings exactly, so subkey
        /// names must equal an entry after case folding.
        /// </summary>
        public static string[] GetPossibleProductNames()
        {
            return new string[] { "PDF文档转换器", "PDF文档转换器(联想版)", "PDF转换器", "PDF格式转换", "PDF转WORD-PDF转换器", "幂果PDF格式转换器", "PDF转换器(华为联运)", "PDF编辑转换大师" };
        }
    }
}
