/*
 * Reads resources embedded in this assembly by name, matched without regard to case.
 * GetResourceStream resolves the name, and the byte, text and image helpers all build on it. The
 * add-in uses the text helper for ribbon XML and the image helper for icons.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace PDFConverter.OfficeComAddIn.Helpers
{
    public class ResourceHelper
    {
        public static Stream GetResourceStream(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resources = assembly.GetManifestResourceNames();
            for (int i = 0; i < resources.Length; i++)
            {
                // Ordinal case-insensitive match, so
                // "pdfconverter.officecomaddin.ui.wordribbon.xml" finds the real resource; the
                // first match in manifest order wins.
                if (string.Compare(resourceName, resources[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return assembly.GetManifestResourceStream(resources[i]);
                }
            }
            // An unknown name yields null, so the three helpers below throw when they use the
            // stream rather than returning an empty result.
            return null;
        }

        public static byte[] GetResourceBytes(string resourceName)
        {
            using (var stream = GetResourceStream(resourceName))
            {
                byte[] bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }

        public static string GetResourceText(string resourceName)
        {
            using (var stream = GetResourceStream(resourceName))
            {
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public static Image GetImage(string resourceName)
        {
            // The image reads its stream for as long as it lives, so the stream is left open.
            return Image.FromStream(GetResourceStream(resourceName));
        }
    }
}
