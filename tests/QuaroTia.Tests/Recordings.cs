using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace QuaroTia.Tests
{
    /// <summary>
    /// A temporary folder with the files the camera writes (MOV with its TAGS box, front MOV, LOG,
    /// JPG with EXIF), built byte by byte. Disposing deletes the folder.
    /// </summary>
    internal sealed class Recordings : IDisposable
    {
        public const int FakeTag = 324508639;

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "quarotia-" + Guid.NewGuid().ToString("N"));

        public Recordings() { Directory.CreateDirectory(Folder); }

        public void Dispose() { Directory.Delete(Folder, true); }

        public string Write(string name, byte[] bytes)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        public string Write(string name, string text) => Write(name, Encoding.ASCII.GetBytes(text));

        // ---- MP4 / MOV boxes (big-endian) ----

        public static byte[] BE(int value) => BitConverter.GetBytes(value).Reverse().ToArray();
        public static byte[] BE64(long value) => BitConverter.GetBytes(value).Reverse().ToArray();
        public static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);
        public static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

        public static byte[] Box(string type, params byte[][] parts)
        {
            var body = Cat(parts);
            return Cat(BE(8 + body.Length), Ascii(type), body);
        }

        public static byte[] Ftyp() => Box("ftyp", Ascii("qt  "), new byte[4], Ascii("qt  "));

        /// <summary>mvhd version 0: timescale at +20, duration at +24.</summary>
        public static byte[] Mvhd(int timescale, int duration) => Box("mvhd", new byte[12], BE(timescale), BE(duration), new byte[80]);

        /// <summary>trak with tkhd version 0 (16.16 width at +84, height at +88) and mdia/hdlr
        /// (handler type at +16), plus minf/stbl holding the given chunk offset box.</summary>
        public static byte[] Trak(string handler, int width, int height, byte[] chunkOffsets)
        {
            var tkhd = Box("tkhd", new byte[76], BE(width << 16), BE(height << 16));
            var hdlr = Box("hdlr", new byte[8], Ascii(handler), new byte[13]);
            return Box("trak", tkhd, Box("mdia", hdlr, Box("minf", Box("stbl", chunkOffsets ?? new byte[0]))));
        }

        public static byte[] Stco(int offset) => Box("stco", new byte[4], BE(1), BE(offset));
        public static byte[] Co64(long offset) => Box("co64", new byte[4], BE(1), BE64(offset));

        /// <summary>A 5760x2880 movie of 7200 units at timescale 600 (12 s); udta/TAGS when tags is set.</summary>
        public static byte[] Mov(byte[] tags)
        {
            var moov = Box("moov", Mvhd(600, 7200), Trak("vide", 5760, 2880, null), tags == null ? new byte[0] : Box("udta", tags));
            return Cat(Ftyp(), moov, Box("mdat", new byte[16]));
        }

        /// <summary>
        /// The TAGS box in the layout MpegUtils.parseTags reads. With the fake tag the thumbnail
        /// block sits at 520, otherwise at 148 (where it overlaps the last stitch parameters).
        /// </summary>
        public static byte[] Tags(int startTime, int recKind, int cameraMode, int rotateType, bool fakeTag, float[] stitch, byte[] thumbnail)
        {
            int thumbAt = fakeTag ? 520 : 148;
            var data = new byte[thumbAt + 8 + thumbnail.Length];
            int tagSet = fakeTag ? 2 : 0;
            int at = 48 + tagSet * 4 + 16;
            Put(data, 0, BE(data.Length), Ascii("TAGS"), BE(startTime), BE(recKind), Ascii("FW1.02"));
            Put(data, 44, BE(tagSet));
            for (int i = 0; i < tagSet; i++) Put(data, 48 + i * 4, BE(0x7F7F7F7F));
            Put(data, at, BE(cameraMode), BE(0x7F), BE(rotateType), BE(fakeTag ? FakeTag : 0));
            for (int i = 0; i < 20; i++) Put(data, at + 16 + i * 4, BitConverter.GetBytes(stitch[i]).Reverse().ToArray());
            Put(data, thumbAt, BE(320 << 16 | 160), BE(thumbnail.Length), thumbnail);
            return data;
        }

        static void Put(byte[] target, int at, params byte[][] parts) => Cat(parts).CopyTo(target, at);

        /// <summary>A JPEG whose left half is red and right half blue.</summary>
        public static byte[] Jpeg(int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
                    g.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
                }
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        // ---- LOG ----

        /// <summary>RNO 123; RMC fixes south/west, void, north/east; one GGA line to be skipped.</summary>
        public const string Log =
            "RNO=123\r\n" +
            "UTC=2017.07.14 02:40:00\r\n" +
            "$GPGGA,024000.00,3530.600,S,13945.000,W,1,08,0.9,10.0,M,0.0,M,,\r\n" +
            "$GPRMC,024000.00,A,3530.600,S,13945.000,W,12.5,0.0,140717,,,A*00\r\n" +
            "$GPRMC,024001.00,V,3530.600,S,13945.000,W,0.0,0.0,140717,,,N*00\r\n" +
            "$GPRMC,024002.50,A,3530.600,N,13945.000,E,13.0,0.0,140717,,,A*00\r\n";

        // ---- JPG with EXIF (little-endian TIFF) ----

        /// <summary>A 64x32 JPEG with ImageDescription "Trip", the maker note (in the Exif IFD) when
        /// given, and GPS 35 30' 36" N, 139 45' 0" W, 40 speed, 2017:07:14 02:40:30 UTC.</summary>
        public static byte[] ExifJpeg(byte[] makerNote)
        {
            var ifd0 = new List<(int tag, int type, int count, byte[] value)> { (0x010E, 2, 5, Ascii("Trip\0")), (0x8825, 4, 1, LE(0)) };
            var exifIfd = new List<(int, int, int, byte[])> { (0x927C, 7, makerNote?.Length ?? 0, makerNote) };
            if (makerNote != null) ifd0.Add((0x8769, 4, 1, LE(0)));
            int exifAt = 8 + Ifd(8, ifd0).Length;
            int gpsAt = makerNote != null ? exifAt + Ifd(exifAt, exifIfd).Length : exifAt;
            ifd0[1] = (0x8825, 4, 1, LE(gpsAt));
            if (makerNote != null) ifd0[2] = (0x8769, 4, 1, LE(exifAt));
            var gps = Ifd(gpsAt, new List<(int, int, int, byte[])> {
                (0x0001, 2, 2, Ascii("N\0")), (0x0002, 5, 3, Rationals(35, 30, 36)),
                (0x0003, 2, 2, Ascii("W\0")), (0x0004, 5, 3, Rationals(139, 45, 0)),
                (0x0007, 5, 3, Rationals(2, 40, 30)), (0x000D, 5, 1, Rationals(40)),
                (0x001D, 2, 11, Ascii("2017:07:14\0")) });
            var exif = Cat(Ascii("Exif\0\0II"), LE(42).Take(2).ToArray(), LE(8), Ifd(8, ifd0),
                makerNote != null ? Ifd(exifAt, exifIfd) : new byte[0], gps);
            var jpeg = Jpeg(64, 32);
            var app1 = Cat(new byte[] { 0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2) }, exif);
            return Cat(jpeg.Take(2).ToArray(), app1, jpeg.Skip(2).ToArray());
        }

        /// <summary>256 bytes of filler with rec type 0 at 22, rotate type at 58, camera mode at 70
        /// and 20 stitch floats at 174, all little-endian.</summary>
        public static byte[] MakerNote(int rotateType, int cameraMode, float[] stitch)
        {
            var note = Enumerable.Repeat((byte)0x11, 256).ToArray();
            Put(note, 22, LE(0));
            Put(note, 58, LE(rotateType));
            Put(note, 70, LE(cameraMode));
            for (int i = 0; i < 20; i++) Put(note, 174 + i * 4, BitConverter.GetBytes(stitch[i]));
            return note;
        }

        static byte[] LE(int value) => BitConverter.GetBytes(value);

        static byte[] Rationals(params int[] values) => Cat(values.Select(v => Cat(LE(v), LE(1))).ToArray());

        /// <summary>An IFD placed at offset start of the TIFF, its out-of-line values right after it.</summary>
        static byte[] Ifd(int start, List<(int tag, int type, int count, byte[] value)> entries)
        {
            var head = new List<byte>(BitConverter.GetBytes((short)entries.Count));
            var data = new List<byte>();
            int dataAt = start + 2 + entries.Count * 12 + 4;
            foreach (var e in entries)
            {
                head.AddRange(BitConverter.GetBytes((short)e.tag));
                head.AddRange(BitConverter.GetBytes((short)e.type));
                head.AddRange(LE(e.count));
                if (e.value.Length <= 4)
                {
                    head.AddRange(e.value.Concat(new byte[4 - e.value.Length]));
                }
                else
                {
                    head.AddRange(LE(dataAt + data.Count));
                    data.AddRange(e.value);
                    if (data.Count % 2 == 1) data.Add(0);
                }
            }
            head.AddRange(LE(0));
            return head.Concat(data).ToArray();
        }
    }
}
