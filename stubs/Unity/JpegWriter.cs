// Stands in for the JPEG encoding of UnityEngine's Texture2D.EncodeToJPG: nothing is drawn here, so the
// image is black; this writes a baseline greyscale JPEG of the texture's size (DC-only blocks).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    static class JpegWriter
    {
        static readonly byte[] dcCounts = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
        static readonly string[] dcCodes = { "00", "010", "011", "100", "101", "110", "1110", "11110", "111110", "1111110", "11111110", "111111110" };

        /// <summary>
        /// Unity's EncodeToJPG encodes the texture's pixels at a chosen quality; here the result
        /// depends only on width and height.
        /// </summary>
        internal static byte[] Black(int width, int height)
        {
            var o = new MemoryStream();
            void Segment(byte marker, params byte[] body) { o.Write(new byte[] { 0xFF, marker, (byte)((body.Length + 2) >> 8), (byte)(body.Length + 2) }); o.Write(body); }
            o.Write(new byte[] { 0xFF, 0xD8 });
            var dqt = new byte[65]; for (int i = 1; i < 65; i++) dqt[i] = 1;
            Segment(0xDB, dqt);
            Segment(0xC0, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0);
            var dht = new List<byte> { 0x00 }; dht.AddRange(dcCounts); for (byte v = 0; v < 12; v++) dht.Add(v);
            Segment(0xC4, dht.ToArray());
            var ac = new byte[18]; ac[0] = 0x10; ac[1] = 1; ac[17] = 0x00;
            Segment(0xC4, ac);
            Segment(0xDA, 1, 1, 0x00, 0, 63, 0);
            var bits = new System.Text.StringBuilder();
            int blocks = ((width + 7) / 8) * ((height + 7) / 8);
            for (int b = 0; b < blocks; b++)
                bits.Append(b == 0 ? dcCodes[11] + "01111111111" : dcCodes[0]).Append('0');
            while (bits.Length % 8 != 0) bits.Append('1');
            for (int i = 0; i < bits.Length; i += 8)
            {
                var value = System.Convert.ToByte(bits.ToString(i, 8), 2);
                o.WriteByte(value);
                if (value == 0xFF) o.WriteByte(0);
            }
            o.Write(new byte[] { 0xFF, 0xD9 });
            return o.ToArray();
        }
    }
}
