/*
 * Builds a small .usm in a per-test temporary folder, runs the built tool on it through dotnet and
 * checks the files and output it leaves. Each chunk is a four-byte ASCII tag, a big-endian payload
 * length and the payload, and Chunks splits a file back along that layout so chunks can be
 * compared one by one. Export must pick out only the language-0 subtitles, import must rewrite
 * only those chunks and keep every other byte, and an export after an import must give back the
 * edited lines. Run needs the tool's assembly built beside the tests.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace USMSubtitles.Tests
{
    // Runs the built tool as a user does, on a small .usm written to a temporary folder.
    public class ToolTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder, and Dispose
        /// removes it with all files inside.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(dir, true);

        // Chunks: 0 CRID, 1 @SFV, 2 @SBT that is no subtitle, 3 and 5 language-0 subtitles,
        // 4 a language-1 subtitle, 6 @SFA.
        private string MakeUsm()
        {
            var file = new MemoryStream();
            void Chunk(string tag, byte[] payload)
            {
                file.Write(Encoding.ASCII.GetBytes(tag));
                file.Write(BigEndian(payload.Length));
                file.Write(payload);
            }
            void Subtitle(int language, string text)
            {
                var payload = new MemoryStream();
                // The 24 zero bytes and five ints (in machine byte order) make a 44-byte header;
                // the last int counts the text's UTF-8 bytes plus its two trailing zero bytes.
                payload.Write(new byte[24]);
                foreach (var value in new[] { language, 1, 2, 3, Encoding.UTF8.GetByteCount(text) + 2 })
                    payload.Write(BitConverter.GetBytes(value));
                payload.Write(Encoding.UTF8.GetBytes(text + "\0\0"));
                // Pads the chunk so it ends on a 32-byte boundary: if the chunk so far ends at
                // byte 100, -100 & 31 gives 28 zero bytes, reaching 128.
                payload.Write(new byte[-(file.Position + 8 + payload.Length) & 0x1F]);
                Chunk("@SBT", payload.ToArray());
            }
            Chunk("CRID", Encoding.ASCII.GetBytes("header"));
            Chunk("@SFV", Enumerable.Range(0, 40).Select(i => (byte)i).ToArray());
            // Its 17-byte payload is shorter than the 44-byte header that Subtitle writes.
            Chunk("@SBT", BigEndian(7).Concat(BigEndian(1)).Concat(new byte[9]).ToArray());
            Subtitle(0, "Hello there");
            Subtitle(1, "Bonjour");
            // Holds a CRLF and multi-byte UTF-8 characters, so the byte count differs from the
            // character count and export must escape the line break.
            Subtitle(0, "Line one\r\nGrüße ☃");
            Chunk("@SFA", Encoding.ASCII.GetBytes("audio audio"));
            var path = Path.Combine(dir, "intro.usm");
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        private static byte[] BigEndian(int value)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            return bytes;
        }

        /// <summary>
        /// Each step reads the length at offset 4 of the current chunk, slices header plus payload
        /// and advances by that slice's size.
        /// </summary>
        private static List<byte[]> Chunks(byte[] file)
        {
            var chunks = new List<byte[]>();
            for (var at = 0; at < file.Length; at += chunks[^1].Length)
                chunks.Add(file[at..(at + 8 + BinaryPrimitives.ReadInt32BigEndian(file.AsSpan(at + 4)))]);
            return chunks;
        }

        private (int, string) Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = dir };
            start.ArgumentList.Add(typeof(USM).Assembly.Location);
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start)!;
            // Reads all output before waiting, so a full output pipe cannot stall the child.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void ExportWritesLanguageZeroSubtitlesEscaped()
        {
            var usm = MakeUsm();

            var (code, output) = Run(usm);

            Assert.Equal(0, code);
            Assert.Contains("Done!", output);
            // Bonjour is language 1 and is left out.
            Assert.Equal(new[] { "Hello there", "Line one<CR><LF>Grüße ☃" },
                         File.ReadAllLines(Path.Combine(dir, "intro.txt")));
        }

        [Fact]
        public void ImportRewritesSubtitlesAndCopiesTheRest()
        {
            var usm = MakeUsm();
            var txt = Path.Combine(dir, "intro.txt");
            var edited = new[] { "Hello there, this line is now a good deal longer", "Short<LF>ß" };
            File.WriteAllLines(txt, edited);

            // Given only intro.txt, import writes intro.usm.clxi beside the .usm of the same name.
            Assert.Equal(0, Run(txt).Item1);

            var original = Chunks(File.ReadAllBytes(usm));
            var written = Chunks(File.ReadAllBytes(usm + ".clxi"));
            Assert.Equal(original.Count, written.Count);
            // Only chunks 3 and 5 may differ; chunk 3 grows with the longer line, yet later chunks
            // still match because Chunks reads each length anew.
            foreach (var i in new[] { 0, 1, 2, 4, 6 })
                Assert.Equal(original[i], written[i]);
            Assert.Contains("Short\nß\0\0", Encoding.UTF8.GetString(written[5]));
            // Exporting the rewritten file must give back the edited lines, <LF> escape included.
            File.Move(usm + ".clxi", usm, true);
            Assert.Equal(0, Run(usm).Item1);
            Assert.Equal(edited, File.ReadAllLines(txt));
        }

        [Theory]
        [InlineData]
        [InlineData("intro.bin")]
        public void WrongArgumentsPrintUsage(params string[] args)
        {
            var (code, output) = Run(args);

            Assert.Equal(1, code);
            Assert.Contains("Export: tool.exe intro.usm", output);
            Assert.Contains("Import: tool.exe intro.txt", output);
            Assert.DoesNotContain("Done!", output);
        }
    }
}
