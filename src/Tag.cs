/*
 * Parses and rewrites one chunk: a four-byte tag, a big-endian size, then a payload. Chunks
 * matching Tags.SBT whose second field is zero are decoded as subtitle entries, and Write
 * re-encodes them with a recomputed size. Every other chunk keeps only its offset and is copied
 * byte for byte from the source stream.
 */
using System.IO;
using System.Text;
using Gibbed.IO;

namespace USMSubtitles
{
    public static class Tags
    {
        public static readonly byte[] SBT = new byte[]{ 0x40, 0x53, 0x42, 0x54 };

        public static bool Compare(byte[] tag1, byte[] tag2)
        {
            if(tag1.Length != tag2.Length)
                return false;

            for(var i = 0; i < tag1.Length; i++)
            {
                if(tag1[i] != tag2[i])
                    return false;
            }

            return true;
        }
    }
    
    public class Tag
    {
        public byte[] tag;
        public int size;
        public long offset;

        public bool is_sbt;
        public byte[] sbt_header;
        public int[] sbt_ints;
        public int length;
        public byte[] str_bytes;
        public string str;

        public void Read(Stream input)
        {
            this.tag = input.ReadBytes(4);
            this.size = input.ReadValueS32(Endian.Big);
            // The payload starts here, just past the size field.
            this.offset = input.Position;

            this.is_sbt = false;

            if(Tags.Compare(this.tag, Tags.SBT))
            {
                // This skips one field, tests the next, then rewinds to the payload start.
                input.ReadValueS32();
                this.is_sbt = input.ReadValueS32(Endian.Big) == 0;
                input.Position = this.offset;
            }

            if(this.is_sbt)
            {
                this.sbt_header = input.ReadBytes(24);
                this.sbt_ints = new int[4];
                for(var i = 0; i < 4; i++)
                {
                    this.sbt_ints[i] = input.ReadValueS32(Endian.Little);
                }

                // sub container
                this.length = input.ReadValueS32(Endian.Little);
                // length includes the two terminator bytes, which Write adds back.
                this.str_bytes = input.ReadBytes(length - 2);// without null terminator
                this.str = Encoding.UTF8.GetString(str_bytes);
                // After this the reader moves to the next 32-byte boundary rather than using size:
                // -Position & 0x1F gives the bytes left, e.g. position 70 gives 26, reaching 96.
                input.ReadValueS16(); // skip null terminator

                // calculate padding
                input.Seek(-input.Position & 0x1F, SeekOrigin.Current);
            }
            else
            {
                input.Seek(size, SeekOrigin.Current);
            }
        }

        public void Write(Stream input, Stream output)
        {
            output.WriteBytes(this.tag);
            output.WriteValueS32(size, Endian.Big);

            // The size written above is a placeholder for subtitle chunks and is patched below.
            var offset = output.Position;

            if(this.is_sbt)
            {
                output.WriteBytes(this.sbt_header);
                for(var i = 0; i < 4; i++)
                {
                    output.WriteValueS32(this.sbt_ints[i], Endian.Little);
                }

                // sub container
                str_bytes = Encoding.UTF8.GetBytes(str + "\0\0");
                // The two NUL characters encode as two bytes, matching what Read subtracts.
                length = str_bytes.Length;

                output.WriteValueS32(length, Endian.Little);
                output.WriteBytes(str_bytes);

                // calculate padding
                output.WriteBytes(new byte[-output.Position & 0x1F]);

                // update header
                var finish = output.Position;
                // The new size runs from after the size field through the padding, and that field
                // begins at offset - 4.
                this.size = (int)(finish - offset);
                output.Position = offset - 4;
                output.WriteValueS32(this.size, Endian.Big);
                output.Position = finish;
            }
            else
            {
                // input must be the stream this chunk was read from.
                input.Position = this.offset;
                output.WriteBytes(input.ReadBytes(size));
            }
        }
    }
}
