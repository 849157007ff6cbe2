/*
 * Turns a text list into placeholder textures. Main reads each line, matches it against
 * LinePattern, and for each match writes a one-colour PNG built by FlatPng. FlatPng repeats one
 * scanline into a zlib stream and wraps the result in IHDR, IDAT and IEND chunks. WriteChunk
 * writes each chunk with a big-endian length and a CRC-32 over its type and data. The first line
 * that does not match ends the run with exit code 1, and textures written before it remain.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace Placeholders
{
    /// <summary>
    /// Writes a blank, flat single-colour PNG for every line "name width height colour" of a list file.
    /// The asset name A\B becomes the file A/B.png under the content folder.
    /// Usage (from the repository root): dotnet run --project tools/Placeholders [listFile] [contentFolder]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The greedy name group backtracks until the last three fields fit. So "UI\Big Button 64
        /// 32 #FF8000" gives name "UI\Big Button", width 64, height 32 and colour FF8000. The
        /// colour must be exactly 6 or 8 hex digits, with an optional "#".
        /// </summary>
        private static readonly Regex LinePattern = new Regex(@"^(.*\S)\s+(\d+)\s+(\d+)\s+#?([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$");

        #region Entry Point

        public static int Main(string[] args)
        {
            string listFile = args.Length > 0 ? args[0] : Path.Combine("tools", "Placeholders", "textures.txt");
            string contentFolder = args.Length > 1 ? args[1] : Path.Combine("003_TowerDefense", "Content");
            int count = 0;
            // lineNumber also counts blank and comment lines, so an error names the line's real
            // position in the file.
            int lineNumber = 0;

            foreach (string rawLine in File.ReadAllLines(listFile))
            {
                lineNumber++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }

                // the name may hold spaces: the last three fields are width, height and colour
                Match match = LinePattern.Match(line);
                if (!match.Success)
                {
                    Console.Error.WriteLine(listFile + ":" + lineNumber + ": expected 'name width height colour'");
                    return 1;
                }
                // int.Parse throws on a digit run too large for an int, instead of reporting the
                // line.
                string name = match.Groups[1].Value;
                int width = int.Parse(match.Groups[2].Value);
                int height = int.Parse(match.Groups[3].Value);
                uint rgba = ParseColour(match.Groups[4].Value);

                // The name is split on backslashes and rejoined with the platform separator, so
                // UI\Big Button becomes UI/Big Button.png under the content folder. An existing
                // file there is overwritten.
                string file = Path.Combine(contentFolder, Path.Combine(name.Split('\\')) + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, FlatPng(width, height, rgba));
                count++;
            }

            Console.WriteLine(count + " placeholder textures written to " + contentFolder);
            return 0;
        }

        #endregion

        #region PNG

        /// <summary>
        /// "RRGGBB" or "RRGGBBAA" (hex, "#" already removed) to 0xRRGGBBAA.
        /// </summary>
        private static uint ParseColour(string hex)
        {
            // For example, "FF8000" parses to 0xFF8000, is shifted to 0xFF800000 and gets alpha
            // 0xFF, giving 0xFF8000FF. Eight digits are taken as they stand.
            uint value = Convert.ToUInt32(hex, 16);
            return hex.Length == 6 ? (value << 8) | 0xFF : value;
        }

        /// <summary>
        /// An 8-bit RGBA PNG of one colour.
        /// </summary>
        private static byte[] FlatPng(int width, int height, uint rgba)
        {
            // Every scanline is the same, so one row is built and reused. Byte 0 stays 0, the
            // no-filter marker, and each pixel follows as R, G, B, A, taken from the high byte of
            // rgba down.
            byte[] row = new byte[1 + width * 4];
            for (int x = 0; x < width; x++)
            {
                row[1 + x * 4] = (byte)(rgba >> 24);
                row[2 + x * 4] = (byte)(rgba >> 16);
                row[3 + x * 4] = (byte)(rgba >> 8);
                row[4 + x * 4] = (byte)rgba;
            }

            MemoryStream pixels = new MemoryStream();
            // leaveOpen keeps pixels readable after disposing the zlib stream has flushed the
            // compressed data into it.
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.SmallestSize, true))
            {
                for (int y = 0; y < height; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
            // The last three IHDR bytes, for compression, filter and interlace, stay 0.
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;  // bit depth
            header[9] = 6;  // colour type: RGBA
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Chunk layout: data length, then type and data, then the CRC of type plus data, all
        /// numbers big-endian.
        /// </summary>
        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Array.Copy(data, 0, typeAndData, 4, data.Length);

            byte[] number = new byte[4];
            WriteBigEndian(number, 0, (uint)data.Length);
            stream.Write(number);
            stream.Write(typeAndData);
            WriteBigEndian(number, 0, Crc32(typeAndData));
            stream.Write(number);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// The bitwise, reflected CRC-32 that PNG uses: start from all ones, shift once per bit
        /// with polynomial 0xEDB88320, and invert at the end.
        /// </summary>
        private static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        #endregion
    }
}
