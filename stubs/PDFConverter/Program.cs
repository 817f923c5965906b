// Stand-in for the PDF converter program: records the arguments it was started with, each quoted, as
// one line appended to the file named by PDFCONVERTER_ARGS_FILE (else printed), and exits.
using System;
using System.IO;
using System.Linq;

namespace PDFConverter
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var line = string.Join(" ", args.Select(a => "\"" + a + "\""));
            var file = Environment.GetEnvironmentVariable("PDFCONVERTER_ARGS_FILE");
            if (string.IsNullOrEmpty(file))
            {
                Console.WriteLine(line);
            }
            else
            {
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }
    }
}
