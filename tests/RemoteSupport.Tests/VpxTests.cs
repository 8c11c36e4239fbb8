using System;
using System.Collections.Generic;
using System.Drawing;
using VpxNet;
using Xunit;

namespace RemoteSupport.Tests
{
    public unsafe class VpxTests
    {
        private static readonly Color[] Quarters = { Color.Red, Color.Lime, Color.Blue, Color.White };

        private static Bitmap Picture()
        {
            var bitmap = new Bitmap(64, 48);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                for (int i = 0; i < 4; i++)
                {
                    using (var brush = new SolidBrush(Quarters[i]))
                    {
                        graphics.FillRectangle(brush, i % 2 * 32, i / 2 * 24, 32, 24);
                    }
                }
            }
            return bitmap;
        }

        private static Bitmap Decode(Decoder decoder, byte[] packet)
        {
            fixed (byte* frame = packet)
            {
                return decoder.Decode(frame, packet.Length);
            }
        }

        [Fact]
        public void AnEncodedBitmapIsDecodedWithItsSizeAndColours()
        {
            var packets = new List<byte[]>();
            using (Bitmap original = Picture())
            using (var encoder = new Encoder(original.Width, original.Height, (data, length) => packets.Add(data)))
            using (var decoder = new Decoder())
            {
                encoder.Encode(original);
                Assert.NotEmpty(packets);
                Bitmap decoded = Decode(decoder, packets[0]);
                Assert.Equal(original.Size, decoded.Size);
                for (int i = 0; i < 4; i++)
                {
                    Color color = decoded.GetPixel(i % 2 * 32 + 16, i / 2 * 24 + 12);
                    Assert.InRange(Math.Abs(color.R - Quarters[i].R) + Math.Abs(color.G - Quarters[i].G) + Math.Abs(color.B - Quarters[i].B), 0, 60);
                }
            }
        }

        [Fact]
        public void ARejectedPacketGivesNull()
        {
            using (var decoder = new Decoder())
            {
                Assert.Null(Decode(decoder, new byte[32]));
            }
        }

        [Fact]
        public void UnusedCodecsAreDisposedEvenTwice()
        {
            var decoder = new Decoder();
            var encoder = new Encoder(32, 32, (data, length) => { });
            decoder.Dispose();
            encoder.Dispose();
            decoder.Dispose();
            encoder.Dispose();
        }
    }
}
