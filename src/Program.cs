/*
 * Reads hexadecimal text from standard input or the clipboard and writes the bytes it encodes to
 * standard output, either raw, gzip-decompressed, or decoded as text. Main first builds the shared
 * InputArgs from the command line, and the later methods read their flags from that static field.
 * WriteOutput asks GetInputString for a cleaned, checked hex string and converts it with the
 * string extensions. It then chooses the output path. Argument errors and run-time errors are
 * caught in separate handlers and written to standard error.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Text;

using Hex2bin.Extensions;

namespace Hex2bin
{
    class Program
    {
        /// <summary>
        /// Assigned at the start of Main. WriteOutput and GetInputString read it without a null
        /// check, so they run only after parsing succeeds.
        /// </summary>
        private static InputArgs InputArgs;

        static string AssemblyName { get; set; }

        static Program()
        {
            AssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
        }

        /// <summary>
        /// Windows Forms clipboard calls need a single-threaded apartment, which this attribute
        /// gives the main thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                InputArgs = new InputArgs(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Error parsing arguments:");
                Console.Error.WriteLine(e.Message);

                // A parsing failure ends the program before any input is read.
                return;
            }

            try
            {
                // Help comes before the encoding list, which comes before conversion, so exactly
                // one of the three runs.
                if (InputArgs.PrintHelp)
                {
                    PrintHelp();
                }
                else if(InputArgs.PrintEncodings)
                {
                    PrintEncodings();
                }
                else
                {
                    WriteOutput();
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Oooppss.. something bad happened, hope you've backed up your system disk ;P.");
                Console.Error.WriteLine("Details: {0}", e.Message);
            }

        }

        private static void PrintEncodings()
        {
            Console.WriteLine("List of possible encodings:");
            // Encodings are listed by display name in reverse alphabetical order, and each name is
            // padded to 25 characters so the descriptions line up.
            foreach(var encodingInfo in Encoding.GetEncodings().OrderByDescending(item => item.DisplayName))
            {
                Console.WriteLine("  {0,-25} - {1}", encodingInfo.Name, encodingInfo.DisplayName);
            }
        }

        private static void PrintHelp()
        {
            Console.WriteLine("Usage: {0} [options]", AssemblyName);
            Console.WriteLine();
            Console.WriteLine("Converts hexadecimal string (prefixed with 0x or not) into binary or text data.");
            Console.WriteLine();
            Console.WriteLine("Examples:");
            Console.WriteLine("    {0} -encoding=utf-16 < input.txt", AssemblyName);
            Console.WriteLine("    {0} -clip > output.txt", AssemblyName);
            Console.WriteLine("    {0} -clip -binary > output.bin", AssemblyName);

            Console.WriteLine();
            Console.WriteLine("Options:");
            Console.WriteLine("    --help              display this help and exits");
            Console.WriteLine("    -list-encodings     display all possible encodings that can be used for -encoding option");
            Console.WriteLine();

            Console.WriteLine("    -clip[board]        takes input from clipboard");
            Console.WriteLine("    -encoding=ENCODING  set encoding which will be used to output the text (ignored in binary mode)");
            Console.WriteLine("                        Default encoding used is UTF-8");
            Console.WriteLine("    -b[inary]           set binary mode (input data will not be converted to text)");
            Console.WriteLine("    -gzip               use gzip decompression before outputing data (implicitly uses binary mode)");
        }

        private static void WriteOutput()
        {
            var inputString = GetInputString();

            // A null result means GetInputString has already reported the problem. Input of only
            // "0x" arrives here as an empty string and writes nothing.
            if (string.IsNullOrEmpty(inputString))
            {
                return;
            }

            var binaryData = inputString.GetBytes();

            // Gzip uses the byte path even without -binary, so the selected encoding is ignored
            // there.
            if (InputArgs.BinaryOutput || InputArgs.Gzip)
            {
                using (var stream = Console.OpenStandardOutput())
                {
                    if (InputArgs.Gzip)
                    {
                        // The decoded bytes are read as one gzip stream and decompressed straight
                        // into standard output; data that is not valid gzip throws, and Main's
                        // second handler reports it.
                        using (var inputStream = new MemoryStream(binaryData))
                        using (var gZipStream = new GZipStream(inputStream, CompressionMode.Decompress))
                        {
                            gZipStream.CopyTo(stream);
                        }
                    }
                    else
                    {
                        stream.Write(binaryData, 0, binaryData.Length);
                    }
                }
            }
            else
            {
                // Text mode decodes the bytes with the chosen encoding, e.g. input 4869 gives
                // bytes 0x48 0x69, which UTF-8 reads as "Hi".
                Console.Write(InputArgs.Encoding.GetString(binaryData));
            }
        }

        // Advanced reading both piped from file as well as from copied string.
        private static string GetInputString()
        {
            var inputBuilder = new StringBuilder();

            if (InputArgs.UseClipboard)
            {
                // When the clipboard holds no text, the builder stays empty, so the no-input
                // message below also appears.
                if (Clipboard.ContainsText(TextDataFormat.Text))
                {
                    inputBuilder.Append(Clipboard.GetText(TextDataFormat.Text));
                }
                else
                {
                    Console.Error.WriteLine("Clipboard doesn't contain any text");
                }
            }
            else
            {
                // Reading stops at the end of input or at the first empty line, so lines after a
                // blank line are not read.
                var inputString = Console.In.ReadLine();
                while (  ! string.IsNullOrEmpty(inputString))
                {
                    inputBuilder.Append(inputString);
                    inputString = Console.In.ReadLine();
                }
            }

            var result = inputBuilder.ToString().RemoveWhitespaces();

            if (result.Length == 0)
            {
                Console.Error.WriteLine("No input specified, aborting...");
                return null;
            }

            // Only a lowercase "0x" is removed, once, and only after whitespace removal, so "0x
            // 41" becomes "41", while "0X41" keeps its prefix and fails the hex check.
            if (result.StartsWith("0x"))
            {
                result = result.Substring(2);
            }

            if (!result.IsHexString())
            {
                Console.Error.WriteLine("Incorrect input format");
                return null;
            }

            return result;
        }
    }
}
