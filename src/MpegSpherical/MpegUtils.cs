/*
 * Reads and rewrites the box structure of an ISO base media (MP4) file. It reads a TAGS box under
 * moov/udta, the movie duration from mvhd and the video track's tkhd size, and it can write a copy
 * with an extra box appended to the video trak. Each public operation opens filePath through
 * fileOpen, which sets the shared fileStream and fileSize, walks boxes with getBoxPosition and
 * read, and closes the stream before returning, so calls on one instance must not overlap. Box
 * sizes and fields are big-endian, so each integer read is byte-reversed before BitConverter.
 * parseTags builds on getTags and decodes a fixed layout of fields, stitch parameters and a
 * thumbnail bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;

namespace MpegSpherical
{
    class MpegUtils
    {
        /// <summary>
        /// Set by the constructor; every operation reopens this path.
        /// </summary>
        public string filePath;
        /// <summary>
        /// Open only during a public call; replaced by fileOpen and closed before the public
        /// methods return.
        /// </summary>
        private FileStream fileStream;
        /// <summary>
        /// Length captured at open; box walks use it as their end bound.
        /// </summary>
        private long fileSize;


        public MpegUtils(string Path)
        {
            filePath = Path;
        }

        /// <summary>
        /// Follows moov from offset 0, then udta, then TAGS; each search starts 8 bytes past its
        /// parent's start, skipping the size and type header. Any missing level yields a default
        /// MpegBox whose data is null.
        /// </summary>
        public MpegBox getTags() {
            fileOpen();
            if (fileStream == null)
            {
                return new MpegBox();
            }

            int moovPosition = getBoxPosition("moov", 0);
            if (moovPosition < 0) {
                fileStream.Close();
                return new MpegBox();
            }

            int udtaPosition = getBoxPosition("udta", moovPosition + 8);
            if (udtaPosition < 0) {
                fileStream.Close();
                return new MpegBox();
            }

            int tagsPosition = getBoxPosition("TAGS", udtaPosition + 8);
            if (tagsPosition < 0) {
                fileStream.Close();
                return new MpegBox();
            }

            // getBoxData returns the whole box with its header, so parseTags sees the TAGS size in
            // the first 4 bytes.
            MpegBox box = getBoxData(tagsPosition);
            fileStream.Close();

            return box;
        }

        /// <summary>
        /// Returns the movie duration in milliseconds from mvhd, or 0 when the file, moov or mvhd
        /// is missing or the timescale is 0.
        /// </summary>
        public long getDuration()
        {
            fileOpen();
            if (fileStream == null) return 0;

            int moovPosition = getBoxPosition("moov", 0);
            if (moovPosition < 0)
            {
                fileStream.Close();
                return 0;
            }

            int mvhdPosition = getBoxPosition("mvhd", moovPosition + 8);
            if (mvhdPosition < 0)
            {
                fileStream.Close();
                return 0;
            }

            // In a version 0 mvhd the timescale sits 20 bytes from the box start (8 header, 4
            // version/flags, 4 creation, 4 modification), and the duration follows at 24.
            long timescale = BitConverter.ToInt32(read(mvhdPosition + 20, 4).Reverse().ToArray(), 0);
            if (timescale == 0)
            {
                fileStream.Close();
                return 0;
            }

            long duration = BitConverter.ToInt32(read(mvhdPosition + 24, 4).Reverse().ToArray(), 0);
            fileStream.Close();

            // The cast truncates; for example, duration 270000 at timescale 90000 gives 3.0
            // seconds, returned as 3000.
            return (long)((double)duration / timescale * 1000);
        }

        /// <summary>
        /// Locates the video trak through getMovieTrakPos and reads its tkhd; the value returned is
        /// the height in whole pixels, or 0 when any step is missing.
        /// </summary>
        public int GetFrameSize()
        {
            if (filePath == null) return 0;

            fileOpen();
            if (fileStream == null)
            {
                return 0;
            }

            int moovPosition = getBoxPosition("moov", 0);
            if (moovPosition < 0)
            {
                fileStream.Close();
                return 0;
            }

            int mvhdPosition = getBoxPosition("mvhd", moovPosition + 8);
            if (mvhdPosition < 0)
            {
                fileStream.Close();
                return 0;
            }

            int trakPos = getMovieTrakPos(moovPosition + 8);
            if (trakPos < 0) { 
                fileStream.Close();
                return 0;
            }

            int tkhdPosition = getBoxPosition("tkhd", trakPos + 8);
            if (tkhdPosition < 0)
            {
                fileStream.Close();
                return 0;
            }

            // In a version 0 tkhd, width and height are 16.16 fixed-point values at 84 and 88
            // bytes from the box start, after the header, times, IDs, duration, layer, volume and
            // the 36-byte matrix.
            int width = BitConverter.ToInt32(read(tkhdPosition + 4 + 80, 4).Reverse().ToArray(), 0);
            // Shifting by 16 drops the fractional part, e.g. 0x07800000 becomes 1920.
            int height =  BitConverter.ToInt32(read(tkhdPosition + 4 + 80 + 4, 4).Reverse().ToArray(), 0) >> 16;
            fileStream.Close();

            return height;
        }

        /// <summary>
        /// Writes the file to outputPath with box appended to the end of the video track's trak.
        /// The trak and moov sizes grow by the box's length, and when mdat comes after moov every
        /// stco / co64 chunk offset grows by the same amount. False when the file has no moov or
        /// no video track.
        /// </summary>
        public bool insertVideoTrakBox(byte[] box, string outputPath)
        {
            fileOpen();
            if (fileStream == null) return false;

            try
            {
                int moovPosition = getBoxPosition("moov", 0);
                if (moovPosition < 0)
                {
                    return false;
                }

                // getMovieTrakPos gives -1 when no video track is found, and a trak can never
                // start at 0.
                int trakPos = getMovieTrakPos(moovPosition + 8);
                // Reaching here with a trak position means a video track was found.
                if (trakPos <= 0)
                {
                    return false;
                }

                // The whole moov is read into memory and rebuilt around the grown trak.
                byte[] moov = getBoxData(moovPosition).data;
                if (moov == null)
                {
                    return false;
                }

                // trakOffset is the trak's position inside the moov bytes, and its size field is
                // read from that copy.
                int trakOffset = trakPos - moovPosition;
                int trakSize = BitConverter.ToInt32(getBytes(moov, trakOffset, 4).Reverse().ToArray(), 0);
                // addBoxData rewrites the trak's leading size to include the appended box, e.g. a
                // 400-byte trak plus a 50-byte box becomes 450.
                byte[] trak = addBoxData(getBytes(moov, trakOffset, trakSize), box);

                byte[] newMoov = getBytes(moov, 0, trakOffset)
                    .Concat(trak)
                    .Concat(getBytes(moov, trakOffset + trakSize, moov.Length - trakOffset - trakSize))
                    .ToArray();
                // The moov's leading size is set the same way, so with a 1000-byte moov it becomes
                // 1050 and both parents stay consistent.
                BitConverter.GetBytes(newMoov.Length).Reverse().ToArray().CopyTo(newMoov, 0);

                // The media data moves only when it lies behind the grown moov.
                int mdatPosition = getBoxPosition("mdat", 0);
                if (mdatPosition > moovPosition)
                {
                    // The walk starts 8 bytes in, after the moov header, and shifts every offset
                    // by the inserted length.
                    shiftChunkOffsets(newMoov, 8, newMoov.Length, box.Length);
                }

                // The output is the bytes before moov, the new moov, then the input after the old
                // moov. outputPath has to name another file, since the input stream stays open
                // while the output is created.
                using (var output = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    copy(output, 0, moovPosition);
                    output.Write(newMoov, 0, newMoov.Length);
                    // The old moov length marks where the untouched remainder of the input begins.
                    copy(output, moovPosition + moov.Length, fileSize - moovPosition - moov.Length);
                }
                return true;
            }
            finally
            {
                fileStream.Close();
            }
        }

        /// <summary>
        /// Adds delta to every chunk offset of the stco and co64 boxes between start and end,
        /// going down through the boxes that hold a sample table.
        /// </summary>
        private void shiftChunkOffsets(byte[] data, int start, int end, int delta)
        {
            int location = start;
            while (location + 8 <= end)
            {
                // A size below 8 or one running past end stops the walk at this level, which also
                // ends walks over malformed data.
                int boxSize = BitConverter.ToInt32(getBytes(data, location, 4).Reverse().ToArray(), 0);
                string boxType = Encoding.ASCII.GetString(data, location + 4, 4);
                if (boxSize < 8 || boxSize > end - location)
                {
                    return;
                }

                // Only these containers are entered; every other box is stepped over by its size.
                if (boxType == "trak" || boxType == "mdia" || boxType == "minf" || boxType == "stbl")
                {
                    shiftChunkOffsets(data, location + 8, location + boxSize, delta);
                }
                else if (boxType == "stco" || boxType == "co64")
                {
                    // version/flags, entry count, then 4-byte (stco) or 8-byte (co64) offsets.
                    int entrySize = boxType == "stco" ? 4 : 8;
                    // The entry count sits at +12, after size, type and version/flags, and entries
                    // start at +16.
                    int count = BitConverter.ToInt32(getBytes(data, location + 12, 4).Reverse().ToArray(), 0);
                    for (int i = 0; i < count; i++)
                    {
                        int entry = location + 16 + i * entrySize;
                        byte[] offset = getBytes(data, entry, entrySize).Reverse().ToArray();
                        // For stco the sum is cut back to 32 bits by the cast, so offset 1000 with
                        // delta 50 becomes 1050; co64 entries are added as 64-bit values.
                        byte[] shifted = entrySize == 4
                            ? BitConverter.GetBytes((uint)(BitConverter.ToUInt32(offset, 0) + delta))
                            : BitConverter.GetBytes(BitConverter.ToInt64(offset, 0) + delta);
                        shifted.Reverse().ToArray().CopyTo(data, entry);
                    }
                }
                location += boxSize;
            }
        }

        /// <summary>
        /// Copies length bytes of the input from offset to output.
        /// </summary>
        private void copy(Stream output, int offset, long length)
        {
            // Stops early if the input ends before length bytes have been copied.
            fileStream.Seek(offset, SeekOrigin.Begin);
            byte[] buffer = new byte[81920];
            while (length > 0)
            {
                int chunk = fileStream.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                if (chunk <= 0)
                {
                    break;
                }
                output.Write(buffer, 0, chunk);
                length -= chunk;
            }
        }

        /// <summary>
        /// 動画(ビデオ)のトラック位置を返す
        /// </summary>
        /// <param name="origin">検索開始位置</param>
        private int getMovieTrakPos(int origin) {
            // Each pass checks one trak: mdia inside it, hdlr inside mdia, then the handler type.
            // A trak without mdia or hdlr ends the search rather than moving on.
            while (origin < fileSize) {
                // trakボックスの位置取得
                int trakPos = getBoxPosition("trak", origin);
                if (trakPos < 0)
                {
                    break;
                }

                // mdiaボックスの位置取得
                int mdiaPos = getBoxPosition("mdia", trakPos + 8);
                if (mdiaPos < 0) {
                    break;
                }

                // hdlrボックスの位置取得
                int hdlrPos = getBoxPosition("hdlr", mdiaPos + 8);
                if (hdlrPos < 0) {
                    break;
                }

                // hdlrボックスの+16の位置にあるハンドラタイプが"vide"(動画(ビデオ))ならtrakの位置を返す
                byte[] type = read(hdlrPos + 16, 4);
                if (Encoding.ASCII.GetString(type) == "vide") {
                    return trakPos;
                }

                // 次のtrakボックスへ
                int trakSize = BitConverter.ToInt32(read(trakPos, 4).Reverse().ToArray(), 0);
                if (trakSize <= 0 || trakSize > fileSize - trakPos) {
                    break;
                }
                // The next search starts right after this trak.
                origin = trakPos + trakSize;
            }

            return -1;
        }

        /// <summary>
        /// Decodes fixed offsets within the TAGS bytes from getTags. recKind stays -1 when there is
        /// no path or no TAGS box. A read past the data end throws inside the try, which keeps the
        /// fields set so far and leaves the rest at their defaults.
        /// </summary>
        public TAGSData parseTags() {
            TAGSData result = new TAGSData();
            result.recKind = -1;

            if (filePath == null) return result;
            byte[] data = getTags().data;
            if (data == null) return result;

            try
            {
                // read box
                int location = 0; int length;
                int boxSize = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);

                // read tags
                location += length;
                // Fields begin at offset 8, so startTime is read at 8, recKind at 12 and the
                // firmware text from 16 to 27.
                location += 4; // TAG, box size なし
                long startTime = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                result.startTime = startTime;

                location += length;
                long recKind = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                result.recKind = recKind;

                location += length;
                byte[] fwBytes = getBytes(data, location, length = 12);
                string fwStr = Encoding.ASCII.GetString(fwBytes);
                // Trailing NUL padding is dropped, so a 12-byte field holding five characters
                // yields a five-character string.
                result.fwVersion = fwStr.TrimEnd('\0');

                // cla, reserve, model skip
                location += length;
                location += 12 + 4; // reserve, model

                // skip 64size tag
                long tagSet = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                location += length;
                // For example, tagSet 3 moves location from 48 to 60.
                location += (int)tagSet * 4;

                // reserve, distance skip
                location += 4;
                location += 4;
                location += 4 * 2;

                // camera mode
                long recordMode = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                result.cameraMode = recordMode;
                location += length;

                // reserve を飛ばす
                location += 4;

                // rotate type
                long rotateType = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                result.rotateType = rotateType;
                location += 4;

                // skip fake tags
                long fakeTag = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                location += length;

                // stitch parameters
                float[] stitchParameters = new float[20];
                for (int i = 0; i < 20; i++)
                {
                    // Twenty big-endian 32-bit floats, 80 bytes in all.
                    float param = BitConverter.ToSingle(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                    stitchParameters[i] = param;
                    location += length;
                }
                result.stitchParameters = stitchParameters;

                // skip offset
                if (fakeTag == 324508639)
                {
                    // location is reset to an absolute offset within the TAGS box, so the
                    // thumbnail's position does not depend on tagSet.
                    location = 520;
                }
                else
                {
                    location = 148;
                }

                // read thumbnail
                // thumbnail resolution
                short hResolution = BitConverter.ToInt16(getBytes(data, location, length = 2).Reverse().ToArray(), 0);
                result.hResolution = hResolution;
                location += length;

                short vResolution = BitConverter.ToInt16(getBytes(data, location, length = 2).Reverse().ToArray(), 0);
                result.vResolution = vResolution;
                location += length;

                // thumbnail length
                long thumbnailSize = BitConverter.ToInt32(getBytes(data, location, length = 4).Reverse().ToArray(), 0);
                location += length;
                byte[] thumbnailBytes = getBytes(data, location, (int)thumbnailSize);
                location += (int)thumbnailSize;
                // A zero length gives a null bitmap. Bytes that do not decode make Bitmap throw
                // into the catch, which leaves thumbnail and thumbnailSize unset.
                Bitmap thumbnail = ConvertBytesToImage(thumbnailBytes);

                result.thumbnailSize = thumbnailSize;
                result.thumbnail = thumbnail;
            }
            catch { }

            return result;
        }

        /// <summary>
        /// A default value has null data, which callers test to detect failure.
        /// </summary>
        public struct MpegBox
        {
            public int size;
            public string type;
            public byte[] data;
        }

        public struct TAGSData
        {
            public long startTime;
            public long recKind;
            public long cameraMode;
            public long rotateType;
            public string fwVersion;
            public short hResolution;
            public short vResolution;
            public long thumbnailSize;
            public Bitmap thumbnail;
            public float[] stitchParameters;
        }

        /// <summary>
        /// Bounds are checked by comparing length with what remains after location, so location +
        /// length is never computed. The ArgumentOutOfRangeException is absorbed by parseTags'
        /// catch, while insertVideoTrakBox lets it propagate after closing the stream.
        /// </summary>
        private byte[] getBytes(byte[] src, int location, int length)
        {
            if (location < 0 || length < 0 || location > src.Length || length > src.Length - location)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            byte[] result = new byte[length];
            Buffer.BlockCopy(src, location, result, 0, length);
            return result;
        }

        private Bitmap ConvertBytesToImage(byte[] Image_Bytes)
        {
            Bitmap image;
            // A null or empty array yields no bitmap.
            if (Image_Bytes == null || Image_Bytes.Length == 0) return null;

            // GDI+ reads the stream for the bitmap's whole life, so the stream stays open.
            MemoryStream ms = new MemoryStream(Image_Bytes);
            image = new Bitmap(ms);
            return image;
        }

        /// <summary>
        /// On failure fileStream is set to null, which the public methods check before reading.
        /// </summary>
        private bool fileOpen()
        {
            try
            {
                fileStream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read);
                fileSize = fileStream.Length;
            }
            catch
            {
                fileStream = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks sibling boxes from origin by their size fields and returns the offset of the first
        /// whose type equals tag, or -1. The walk is bounded by fileSize, not by a parent's end.
        /// Example: from 0, a 32-byte ftyp followed by moov is checked at 0, then at 32, which is
        /// returned.
        /// </summary>
        private int getBoxPosition(string tag, int origin)
        {
            int location = origin;

            while (location < fileSize)
            {
                byte[] boxSizeBytes = read(location, 4);
                byte[] boxTypeBytes = read(location + 4, 4);
                int boxSize = BitConverter.ToInt32(boxSizeBytes.Reverse().ToArray(), 0);
                string boxType = Encoding.ASCII.GetString(boxTypeBytes);

                if (boxType.Equals(tag))
                {
                    return location;
                }

                // A non-positive size or one past the file end stops the walk, keeping location
                // from stalling or leaving the file.
                if (boxSize <= 0 || boxSize > fileSize - location)
                {
                    return -1;
                }

                location += boxSize;
            }

            return -1;
        }

        /// <summary>
        /// Reads the whole box with its header; a size under 8 or one running past the file end
        /// gives a default box.
        /// </summary>
        private MpegBox getBoxData(int position)
        {
            MpegBox box = new MpegBox();
            byte[] boxSizeBytes = read(position, 4);
            byte[] boxTypeBytes = read(position + 4, 4);
            int boxSize = BitConverter.ToInt32(boxSizeBytes.Reverse().ToArray(), 0);
            string boxType = Encoding.ASCII.GetString(boxTypeBytes);
            if (boxSize < 8 || boxSize > fileSize - position)
            {
                return box;
            }
            byte[] boxData = read(position, boxSize);

            box.size = boxSize;
            box.type = boxType;
            box.data = boxData;

            return box;
        }

        /// <summary>
        /// Appends boxData to source and overwrites the first 4 bytes with the new total in
        /// big-endian, so source must be a box that starts with its size field.
        /// </summary>
        private byte[] addBoxData(byte[] source, byte[] boxData)
        {
            byte[] mergedArray = new byte[source.Length + boxData.Length];
            source.CopyTo(mergedArray, 0);
            boxData.CopyTo(mergedArray, source.Length);
            BitConverter.GetBytes(mergedArray.Length).Reverse().ToArray().CopyTo(mergedArray, 0);

            return mergedArray;
        }

        /// <summary>
        /// Reads in 1024-byte slices; if the file ends early, the unread tail of the array stays
        /// zero. Returns null when seeking or reading throws.
        /// </summary>
        private byte[] read(int offset, int length)
        {
            try
            {
                fileStream.Seek(offset, System.IO.SeekOrigin.Begin);
                byte[] data = new byte[length];
                int chunk = 0;
                int len = length;
                int toReadLength = 0;

                while (len > 0)
                {
                    chunk = fileStream.Read(data, toReadLength, Math.Min(1024, len));
                    if (chunk <= 0)
                    {
                        break;
                    }
                    toReadLength += chunk;
                    len -= chunk;
                }

                return data;
            }
            catch
            {
                return null;
            }
        }
    }
}
