// Stand-in for the Gibbed.IO stream library, which no package registry here serves: only the
// members that USMSubtitles calls, written from its callers.
using System;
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
            return BitConverter.ToInt16(stream.ReadBytes(2), 0);
        }

        public static int ReadValueS32(this Stream stream)
        {
            return stream.ReadValueS32(Endian.Little);
        }

        public static int ReadValueS32(this Stream stream, Endian endian)
        {
            var data = stream.ReadBytes(4);
            if (BitConverter.IsLittleEndian != (endian == Endian.Little))
            {
                Array.Reverse(data);
            }
            return BitConverter.ToInt32(data, 0);
        }

        public static void WriteValueS32(this Stream stream, int value, Endian endian)
        {
            var data = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian != (endian == Endian.Little))
            {
                Array.Reverse(data);
            }
            stream.WriteBytes(data);
        }
    }
}
