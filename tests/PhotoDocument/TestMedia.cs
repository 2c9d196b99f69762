/*
 * Builds the media files the tests load: plain single-colour JPEGs, a JPEG carrying a hand-built
 * EXIF block, and a short movie made by running ffmpeg. The camera photo is saved as a plain JPEG
 * first, then rewritten with an APP1 segment inserted right after the start marker. That segment
 * holds a little-endian TIFF structure with two directories: the main one points to the second
 * through one entry holding its offset. Values too long for an entry's four-byte field go into a
 * data area after both directories.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace BrileTor.Tests.PhotoDocument
{
    /// <summary>
    /// Makes the photos and movies the tests load.
    /// </summary>
    public static class TestMedia
    {
        /// <summary>
        /// Fills the whole bitmap with one colour and saves it as JPEG, whatever extension the path
        /// has.
        /// </summary>
        public static void SavePhoto(string path, int width, int height, Color color)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// A JPEG whose EXIF segment holds a camera's usual tags.
        /// </summary>
        public static void SaveCameraPhoto(string path, string taken, string modified)
        {
            // Fixes the size at 64 by 48, which ImageEntryTests expects back as ImageSize.
            SavePhoto(path, 64, 48, Color.SteelBlue);
            List<byte[]> ifd0 = new List<byte[]>();
            List<byte[]> exif = new List<byte[]>();
            byte[] jpeg = File.ReadAllBytes(path);

            // Tags are sorted by id; values longer than four bytes follow the two directories.
            Tag(ifd0, 0x010F, 2, Encoding.ASCII.GetBytes("Acme\0"));
            Tag(ifd0, 0x0110, 2, Encoding.ASCII.GetBytes("Snap 3000\0"));
            Tag(ifd0, 0x011A, 5, Rational(300, 1));
            Tag(ifd0, 0x011B, 5, Rational(300, 1));
            Tag(ifd0, 0x0128, 3, new byte[] { 2, 0, 0, 0 });
            Tag(ifd0, 0x0132, 2, Encoding.ASCII.GetBytes(modified + "\0"));
            // A null value gives a bare entry; the loop below writes the second directory's offset
            // into its value field instead.
            Tag(ifd0, 0x8769, 4, null);
            Tag(exif, 0x829A, 5, Rational(10, 2500));
            Tag(exif, 0x9003, 2, Encoding.ASCII.GetBytes(taken + "\0"));
            Tag(exif, 0x9202, 5, Rational(4, 1));
            Tag(exif, 0x9209, 3, new byte[] { 1, 0, 0, 0 });
            Tag(exif, 0x920A, 5, Rational(350, 10));

            // Header of 8 bytes, a 2-byte count, 12 bytes per entry and a 4-byte next-directory
            // link: with seven main entries the second directory starts at 8 + 2 + 84 + 4 = 98,
            // and with five entries the data area starts at 98 + 2 + 60 + 4 = 164.
            int exifOffset = 8 + 2 + ifd0.Count * 12 + 4;
            int dataOffset = exifOffset + 2 + exif.Count * 12 + 4;
            MemoryStream data = new MemoryStream();
            MemoryStream tiff = new MemoryStream();
            BinaryWriter w = new BinaryWriter(tiff);
            // TIFF header: "II" for little-endian byte order, the value 42, then the offset 8 of
            // the first directory, right after the header.
            w.Write(new byte[] { (byte) 'I', (byte) 'I', 42, 0, 8, 0, 0, 0 });
            foreach (List<byte[]> directory in new[] { ifd0, exif })
            {
                w.Write((short) directory.Count);
                foreach (byte[] tag in directory)
                {
                    ushort id = BitConverter.ToUInt16(tag, 0);
                    short type = BitConverter.ToInt16(tag, 2);
                    int length = tag.Length - 4;
                    // Each stored tag is 4 bytes of id and type followed by its value bytes; the
                    // count is the number of 8-byte rationals for type 5, one short for type 3,
                    // and otherwise the byte length of the ASCII text.
                    int count = type == 5 ? length / 8 : type == 3 ? 1 : length;
                    w.Write(id); w.Write(type); w.Write(id == 0x8769 ? 1 : count);
                    if (id == 0x8769)
                        w.Write(exifOffset);
                    else if (length <= 4)
                        w.Write(tag, 4, 4);
                    else
                    {
                        // Longer values, such as "Acme\0" or any rational, are appended to the
                        // data area, and the entry records where: the first goes at offset 164.
                        w.Write(dataOffset + (int) data.Length);
                        data.Write(tag, 4, length);
                    }
                }
                // A zero next-directory link ends each directory.
                w.Write(0);
            }
            w.Write(data.ToArray());

            byte[] body = tiff.ToArray();
            using (FileStream file = File.Create(path))
            {
                // Copies the JPEG start marker, then inserts the APP1 marker with a big-endian
                // length that counts its own two bytes, the six bytes of "Exif\0\0" and the TIFF
                // body; the rest of the original JPEG follows unchanged.
                file.Write(jpeg, 0, 2);
                int length = 2 + 6 + body.Length;
                file.Write(new byte[] { 0xFF, 0xE1, (byte) (length >> 8), (byte) length }, 0, 4);
                file.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
                file.Write(body, 0, body.Length);
                file.Write(jpeg, 2, jpeg.Length - 2);
            }
        }

        /// <summary>
        /// Packs an entry as a 2-byte id, a 2-byte type and the raw value bytes; the caller later
        /// works out count and placement from these.
        /// </summary>
        private static void Tag(List<byte[]> directory, int id, int type, byte[] value)
        {
            MemoryStream tag = new MemoryStream();
            tag.Write(BitConverter.GetBytes((ushort) id), 0, 2);
            tag.Write(BitConverter.GetBytes((short) type), 0, 2);
            if (value != null)
                tag.Write(value, 0, value.Length);
            directory.Add(tag.ToArray());
        }

        /// <summary>
        /// An EXIF rational: numerator then denominator, each a 4-byte unsigned integer in the
        /// machine's byte order, which must be little-endian to match the "II" header.
        /// </summary>
        private static byte[] Rational(uint numerator, uint denominator)
        {
            byte[] value = new byte[8];
            BitConverter.GetBytes(numerator).CopyTo(value, 0);
            BitConverter.GetBytes(denominator).CopyTo(value, 4);
            return value;
        }

        /// <summary>
        /// A one-second movie of the given frame size, made by ffmpeg.
        /// </summary>
        public static void SaveMovie(string path, int width, int height)
        {
            // Uses ffmpeg's generated test pattern at 5 frames per second for one second; -y
            // overwrites an existing file, and an ffmpeg executable must be found when the process
            // starts.
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg",
                "-v error -y -f lavfi -i testsrc=size=" + width + "x" + height + ":duration=1:rate=5 \"" + path + "\"");
            info.UseShellExecute = false;
            using (Process ffmpeg = Process.Start(info))
                ffmpeg.WaitForExit();
        }
    }
}
