/*
 * Holds a file's chunks in file order. Read must run first, parsing chunks back to back until the
 * stream ends. Export and Import visit subtitle chunks whose first int is zero in that same order,
 * and Write emits every chunk again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gibbed.IO;

namespace USMSubtitles
{
    public class USM
    {
        private List<Tag> tags;

        public void Read(Stream input)
        {
            this.tags = new List<Tag>();

            var length = input.Length;
            while(input.Position < length)
            {
                var tag = new Tag();
                tag.Read(input);
                tags.Add(tag);
            }
        }

        public void Write(Stream input, Stream output)
        {
            foreach(var tag in tags)
            {
                tag.Write(input, output);
            }
        }

        public void Export(string usmFileName)
        {
            var lines = new List<string>();

            foreach(var tag in tags)
            {
                // CR and LF become <CR> and <LF> so each subtitle fits on one line, and Import
                // reverses this.
                if(tag.is_sbt && tag.sbt_ints[0] == 0)
                {
                    lines.Add(tag.str
                              .Replace("\r", "<CR>")
                              .Replace("\n", "<LF>"));
                }
            }

            File.WriteAllLines(Path.ChangeExtension(usmFileName, "txt"), lines, Encoding.UTF8);
        }

        public void Import(string usmFileName)
        {
            var lines = File.ReadAllLines(Path.ChangeExtension(usmFileName, "txt"), Encoding.UTF8);

            var count = 0;
            foreach(var tag in tags)
            {
                if(tag.is_sbt && tag.sbt_ints[0] == 0)
                {
                    // Lines match chunks by position only, so the file needs at least as many
                    // lines as were exported, else indexing throws. Extra lines are ignored.
                    tag.str = lines[count++]
                              .Replace("<CR>", "\r")
                              .Replace("<LF>", "\n");
                }
            }
        }
    }
}
