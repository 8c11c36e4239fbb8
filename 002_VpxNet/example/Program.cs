using System;
using System.Collections.Generic;
using System.Drawing;
using VpxNet;

namespace VpxNetExample
{
    /// <summary>
    /// Encodes the picture file given on the command line with VP8, decodes the packets, and prints
    /// the decoded size and a few pixels beside the original's.
    /// </summary>
    internal static unsafe class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: VpxNetExample.exe <picture file>");
                return 2;
            }
            using (var original = new Bitmap(args[0]))
            {
                var packets = new List<byte[]>();
                using (var encoder = new Encoder(original.Width, original.Height, (data, length) => packets.Add(data)))
                {
                    encoder.Encode(original);
                }
                Console.WriteLine($"Original: {original.Width}x{original.Height}, {packets.Count} packet(s), {packets[0].Length} bytes");

                using (var decoder = new Decoder())
                {
                    Bitmap decoded;
                    fixed (byte* packet = packets[0])
                    {
                        decoded = decoder.Decode(packet, packets[0].Length);
                    }
                    Console.WriteLine($"Decoded: {decoded.Width}x{decoded.Height}");
                    foreach (var point in new[] { new Point(0, 0), new Point(original.Width / 2, original.Height / 2), new Point(original.Width - 1, original.Height - 1) })
                    {
                        Console.WriteLine($"Pixel {point.X},{point.Y}: original {original.GetPixel(point.X, point.Y)}, decoded {decoded.GetPixel(point.X, point.Y)}");
                    }
                }
            }
            return 0;
        }
    }
}
