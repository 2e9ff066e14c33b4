/*
 * Runs the built Hex2bin.exe as a child process under mono, feeds hex text on its standard input,
 * and captures standard output as raw bytes and standard error as text. Run handles the process
 * pipes, and RunText adds a check that standard error is empty before decoding the output as
 * UTF-8. Each Fact covers one command-line behaviour: help, encoding listing and selection, binary
 * and gzip output, clipboard input and rejected input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Hex2bin.Tests
{
    /// <summary>
    /// Each test starts the built Hex2bin.exe under mono, as a user runs it.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The exe is looked up beside the test assembly, so it has to be copied into the test
        /// output folder.
        /// </summary>
        private static string ExePath =>
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hex2bin.exe");

        private static (byte[] Output, string Error) Run(string arguments, string input = "")
        {
            var startInfo = new ProcessStartInfo("mono", "\"" + ExePath + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            using (var process = Process.Start(startInfo))
            using (var output = new MemoryStream())
            {
                // Both output pipes are drained asynchronously before any input is written, so a
                // child that fills a pipe cannot stall while the test is still writing.
                var error = process.StandardError.ReadToEndAsync();
                // Copying the base stream keeps binary output as exact bytes instead of decoding
                // it as text.
                var copy = process.StandardOutput.BaseStream.CopyToAsync(output);
                process.StandardInput.Write(input);
                // Closing standard input marks end of input; a child reading to the end would
                // otherwise wait forever.
                process.StandardInput.Close();
                Task.WaitAll(error, copy);
                process.WaitForExit();

                return (output.ToArray(), error.Result);
            }
        }

        private static string RunText(string arguments, string input = "")
        {
            var (output, error) = Run(arguments, input);
            // Any text on standard error fails the test.
            Assert.Equal("", error);
            return Encoding.UTF8.GetString(output);
        }

        [Fact]
        public void HelpPrintsUsage()
        {
            Assert.StartsWith("Usage: Hex2bin [options]", RunText("--help"));
            Assert.StartsWith("Usage: Hex2bin [options]", RunText("/?"));
        }

        [Fact]
        public void ListEncodingsStopsParsing()
        {
            // The invalid encoding after -list-encodings is expected not to cause an error.
            var output = RunText("-list-encodings -encoding=nope");

            Assert.StartsWith("List of possible encodings:", output);
            Assert.Matches(@"\n  utf-8 +- ", output);
        }

        [Fact]
        public void TextFromStandardInputDefaultsToUtf8()
        {
            // The expected "Hello" shows a 0x prefix, spaces and line breaks are accepted, and the
            // "2121" after the blank line does not reach the output.
            Assert.Equal("Hello", RunText("", "0x48 65\n6c6c6f\n\n2121\n"));
        }

        [Fact]
        public void EncodingOptionSelectsEncoding()
        {
            Assert.Equal("Hi", RunText("-encoding=utf-16", "48006900"));
            // 48006900 is "Hi" in little-endian UTF-16; the later -encoding is expected to win
            // over the earlier one.
            Assert.Equal("Hi", RunText("-encoding=utf-32 -encoding=utf-16", "48006900"));

            var (output, error) = Run("-encoding=nope", "48");
            Assert.Empty(output);
            Assert.Contains("Wrong encoding specified", error);
        }

        [Fact]
        public void BinaryWritesRawBytes()
        {
            Assert.Equal(new byte[] { 0xff, 0x00, 0xfe }, Run("-binary", "ff00fe").Output);
            Assert.Equal(new byte[] { 0xff, 0x00, 0xfe }, Run("-b", "FF00FE").Output);
        }

        [Fact]
        public void GzipDecompressesIgnoringEncoding()
        {
            // C3 28 and FF are not valid UTF-8, so matching output proves the bytes pass through
            // undecoded.
            var original = new byte[] { 0x00, 0xc3, 0x28, 0x41, 0xff };
            var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                gzip.Write(original, 0, original.Length);
            }
            // BitConverter gives dash-separated pairs such as "1F-8B"; removing the dashes leaves
            // plain hex.
            var hex = BitConverter.ToString(compressed.ToArray()).Replace("-", "");

            var (output, error) = Run("-gzip -encoding=utf-16", hex);

            Assert.Equal("", error);
            Assert.Equal(original, output);
        }

        [Fact]
        public void ClipboardIsRead()
        {
            var (empty, error) = Run("-clip");
            Assert.Empty(empty);
            Assert.Contains("Clipboard doesn't contain any text", error);
            Assert.Contains("No input specified, aborting...", error);

            // xclip stays in the background to serve the selection; it must hold no pipe of ours.
            Process.Start("sh", "-c \"printf '48 69 21' | xclip -selection clipboard >/dev/null 2>&1\"")
                .WaitForExit();

            // Mono's X11 driver may warn on standard error here, so only the output is checked.
            Assert.Equal("Hi!", Encoding.UTF8.GetString(Run("-clipboard").Output));
        }

        [Fact]
        public void BadInputIsRejected()
        {
            // "zz" has non-hex digits and "abc" an odd digit count.
            foreach (var input in new[] { "zz", "abc" })
            {
                var (output, error) = Run("", input);
                Assert.Empty(output);
                Assert.Contains("Incorrect input format", error);
            }

            Assert.Contains("No input specified, aborting...", Run("", "").Error);
        }
    }
}
