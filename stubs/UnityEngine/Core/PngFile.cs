// Stand-in for the Unity engine: a minimal PNG header reader and blank PNG writer (screenshots, texture sizes).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class PngFile
    {
        private static uint[] s_CrcTable;

        /// <summary>Width and height from the IHDR chunk; false when the bytes are not a PNG.</summary>
        internal static bool ReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        /// <summary>An opaque black RGB image.</summary>
        internal static void WriteBlank(string path, int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            byte[] row = new byte[1 + width * 3];
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                for (int y = 0; y < height; y++)
                {
                    z.Write(row, 0, row.Length);
                }
            }
            byte[] header = new byte[13];
            PutInt(header, 0, width);
            PutInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            using (FileStream file = File.Create(path))
            {
                file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                WriteChunk(file, "IHDR", header);
                WriteChunk(file, "IDAT", pixels.ToArray());
                WriteChunk(file, "IEND", new byte[0]);
            }
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(0xFFFFFFFFu, head, 4, 4);
            crc = Crc(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            PutInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        private static void PutInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint Crc(uint crc, byte[] data, int start, int count)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            for (int i = start; i < start + count; i++)
            {
                crc = s_CrcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
