using System;
using FileTools;

namespace FileInfoExample
{
    /// <summary>
    /// Prints the FileInformation XML of the file named on the command line.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FileInfoExample.exe <file>");
                return 1;
            }
            Console.WriteLine(FileInformation.Create(args[0]).AsXml());
            return 0;
        }
    }
}
