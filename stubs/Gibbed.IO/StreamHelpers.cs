// Stand-in for the Gibbed.IO stream library, which no package registry here serves: only the
// members that USMSubtitles calls, written from its callers.
using System.Buffers.Binary;
using System.IO;

namespace Gibbed.IO
{
    public enum Endian
    {
        Little,
        Big,
    }

    public static class StreamHelpers
    {
        public static byte[] ReadBytes(this Stream stream, int length)
        {
            var data = new byte[length];
            stream.ReadExactly(data, 0, length);
            return data;
        }

        public static void WriteBytes(this Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        public static short ReadValueS16(this Stream stream)
        {
            return BinaryPrimitives.ReadInt16LittleEndian(stream.ReadBytes(2));
        }

        public static int ReadValueS32(this Stream stream)
        {
            return stream.ReadValueS32(Endian.Little);
        }

        public static int ReadValueS32(this Stream stream, Endian endian)
        {
            var data = stream.ReadBytes(4);
            return endian == Endian.Big
                ? BinaryPrimitives.ReadInt32BigEndian(data)
                : BinaryPrimitives.ReadInt32LittleEndian(data);
        }

        public static void WriteValueS32(this Stream stream, int value, Endian endian)
        {
            var data = new byte[4];
            if (endian == Endian.Big)
                BinaryPrimitives.WriteInt32BigEndian(data, value);
            else
                BinaryPrimitives.WriteInt32LittleEndian(data, value);
            stream.WriteBytes(data);
        }
    }
}
