/*
 * Turns the command-line arguments into option flags and an output encoding. Each argument is
 * tested in a fixed order, and the first test it matches decides what it sets.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Hex2bin
{
    public class InputArgs
    {
        /// <summary>
        /// Set to UTF-8 by the private constructor and replaced only by a valid -encoding=
        /// argument.
        /// </summary>
        internal Encoding Encoding { get; set; }
        internal bool UseClipboard { get; set; }
        internal bool BinaryOutput { get; set; }
        internal bool PrintHelp { get; set; }
        internal bool PrintEncodings { get; set; }
        internal bool Gzip { get; set; }

        private InputArgs()
        {
            Encoding = Encoding.UTF8;
        }

        internal InputArgs(string[] args) :
            this()
        {
            // Neither pattern is anchored, so any argument containing the text matches, e.g.
            // "-encoding=x-iscii-be" also contains "-b" and is taken by binRx first, setting
            // BinaryOutput instead of Encoding.
            var clipRx = new Regex("-clip(board)?", RegexOptions.IgnoreCase);
            var binRx = new Regex("-b(inary)?", RegexOptions.IgnoreCase);

            foreach (var arg in args)
            {
                // Help and the encoding list both stop the loop, so later arguments are never
                // read, while flags from earlier arguments stay set.
                if (arg.Equals("--help", StringComparison.InvariantCultureIgnoreCase) ||
                    arg.Equals("/?", StringComparison.InvariantCultureIgnoreCase))
                {
                    PrintHelp = true;
                    break;
                }

                if (arg.Equals("-list-encodings", StringComparison.InvariantCultureIgnoreCase))
                {
                    PrintEncodings = true;
                    break;
                }

                // Unlike the regex options, -gzip must match the whole argument, ignoring case.
                if (arg.Equals("-gzip", StringComparison.InvariantCultureIgnoreCase))
                {
                    Gzip = true;
                    continue;
                }

                if (binRx.IsMatch(arg))
                {
                    BinaryOutput = true;
                    continue;
                }

                // This prefix check is case-sensitive, unlike the other options. If -encoding=
                // appears more than once, the last valid one wins.
                if (arg.StartsWith("-encoding="))
                {
                    var enc = arg.Substring("-encoding=".Length);

                    try
                    {
                        Encoding = Encoding.GetEncoding(enc);
                    }
                    catch (ArgumentException)
                    {
                        // The new exception carries only the hint text, which Main prints under
                        // its argument-parsing error line.
                        throw new ArgumentException("Wrong encoding specified, please use -list-encodings option to see all available encodings");
                    }
                }
                else if (clipRx.IsMatch(arg))
                {
                    UseClipboard = true;
                }
            }
        }
    }
}
