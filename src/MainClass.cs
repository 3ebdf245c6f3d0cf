/*
 * Runs as a command-line tool whose single argument's extension picks the mode. A .usm file has
 * its subtitle text exported to a matching .txt file. A .txt file makes the tool parse the sibling
 * .usm, import the text and write a rebuilt copy.
 */
using System;
using System.IO;

namespace USMSubtitles
{
    class MainClass
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("--- Batman USM tool -- subtool -- 2019.04.20 ---");

            // Help ends the process, so a wrong argument count never reaches args[0].
            if(args.Length != 1)
            {
                Help();
            }

            if(args[0].EndsWith(".usm"))
            {
                using (var input = File.OpenRead(args[0]))
                {
                    var usm = new USM();
                    usm.Read(input);
                    usm.Export(args[0]);
                }
            }
            else if(args[0].EndsWith(".txt"))
            {
                // For intro.txt this gives intro.usm, and the rebuilt file goes to intro.usm.clxi
                // beside it.
                var usmFileName = Path.ChangeExtension(args[0], "usm");

                using (var input = File.OpenRead(usmFileName))
                using (var output = File.Open(usmFileName + ".clxi", FileMode.Create))
                {
                    var usm = new USM();
                    usm.Read(input);
                    usm.Import(usmFileName);
                    // The same input is passed because unchanged chunks are copied from it by
                    // their stored offsets.
                    usm.Write(input, output);
                }
            }
            else
            {
                Help();
            }

            Console.WriteLine("Done!");
        }

        private static void Help()
        {
            Console.WriteLine("Export: tool.exe intro.usm");
            Console.WriteLine("Import: tool.exe intro.txt");
            Environment.Exit(1);
        }
    }
}
