/*
 * Builds a Spherical Video V1 uuid box that describes an equirectangular, stitched video with the
 * chosen stereo layout. MpegUtils then writes a copy of the file at filePath, with the box added
 * to its video track, to the output path.
 */
using System;
using System.Linq;
using System.Text;
using MpegSpherical;

namespace QuaroTia.Utils
{
    /// <summary>
    /// MP4に360度動画のメタデータ(Spherical Video V1)を追加する
    /// </summary>
    class MovieTagInjection
    {
        public enum StereoMode
        {
            Mono,
            TopBottom,
            LeftRight
        }

        /// <summary>
        /// Spherical Video V1のuuid (ffcc8263-f855-4a93-8814-587a02521fdd)
        /// </summary>
        private static readonly byte[] SphericalUuid = {
            0xff, 0xcc, 0x82, 0x63, 0xf8, 0x55, 0x4a, 0x93,
            0x88, 0x14, 0x58, 0x7a, 0x02, 0x52, 0x1f, 0xdd
        };

        /// <summary>
        /// {0} is the only placeholder, and Injection fills it with mono, top-bottom or left-right.
        /// </summary>
        private static string SphericalXml =
            "<?xml version=\"1.0\"?>" +
            "<rdf:SphericalVideo xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:GSpherical=\"http://ns.google.com/videos/1.0/spherical/\">" +
            "<GSpherical:Spherical>true</GSpherical:Spherical>" +
            "<GSpherical:Stitched>true</GSpherical:Stitched>" +
            "<GSpherical:StitchingSoftware>QuaroTia</GSpherical:StitchingSoftware>" +
            "<GSpherical:ProjectionType>equirectangular</GSpherical:ProjectionType>" +
            "<GSpherical:StereoMode>{0}</GSpherical:StereoMode>" +
            "</rdf:SphericalVideo>";

        /// <summary>
        /// Must be set before Injection is called, which reads it as the input file.
        /// </summary>
        public string filePath;

        /// <summary>
        /// filePathの動画をメタデータ付きでoutputPathに書き出す。False when the input has no moov
        /// or no video track.
        /// </summary>
        public bool Injection(StereoMode stereoMode, string outputPath)
        {
            // "mono" is the fallback value, so StereoMode.Mono and any value not handled below
            // produce it.
            string mode = "mono";
            if (stereoMode == StereoMode.TopBottom)
            {
                mode = "top-bottom";
            }
            else if (stereoMode == StereoMode.LeftRight)
            {
                mode = "left-right";
            }
            byte[] xml = Encoding.UTF8.GetBytes(String.Format(SphericalXml, mode));

            // uuid box: size, 'uuid', the 16-byte uuid, then the XML.
            byte[] box = new byte[8 + SphericalUuid.Length + xml.Length];
            // BitConverter writes the int in machine byte order, and the box size must be
            // big-endian. On a little-endian machine the reversal produces it: a 524-byte box
            // gives 0C 02 00 00, which becomes 00 00 02 0C.
            BitConverter.GetBytes(box.Length).Reverse().ToArray().CopyTo(box, 0);
            Encoding.ASCII.GetBytes("uuid").CopyTo(box, 4);
            SphericalUuid.CopyTo(box, 8);
            xml.CopyTo(box, 8 + SphericalUuid.Length);

            return new MpegUtils(filePath).insertVideoTrakBox(box, outputPath);
        }
    }
}
