using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;

namespace VpxNet
{
    public unsafe partial class Decoder : IDisposable
    {
        private vpx_codec_ctx* codec;

        private void* iter;

        private void Destroy() => ReleaseNative();

        /// <summary>
        /// Sets up a VP8 decoder in a context allocated with malloc; ReleaseNative frees it.
        /// </summary>
        public Decoder()
        {
            codec = (vpx_codec_ctx*)Module1.malloc((UIntPtr)sizeof(vpx_codec_ctx));
            if (Module1.vpx_codec_dec_init_ver(codec, Module1.vpx_codec_vp8_dx(), null, IntPtr.Zero, Module1.VPX_DECODER_ABI_VERSION) != 0)
            {
                Module1.free(codec);
                throw new InvalidOperationException("Cannot initialize the VP8 decoder");
            }
        }

        /// <summary>
        /// Takes the next frame of the last decoded packet and converts it from I420 to a Bitmap of
        /// the frame's size, or returns null when there is none.
        /// </summary>
        public Bitmap DecodeNext()
        {
            vpx_image* image;
            fixed (void** iterator = &iter)
            {
                image = Module1.vpx_codec_get_frame(codec, iterator);
            }
            if (image == null)
            {
                return null;
            }

            var bitmap = new Bitmap((int)image->d_w, (int)image->d_h, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Module1.I420ToARGB(image->plane_y, image->stride[0], image->plane_u, image->stride[1], image->plane_v, image->stride[2],
                (byte*)data.Scan0, data.Stride, bitmap.Width, bitmap.Height);
            bitmap.UnlockBits(data);

            GC.KeepAlive(this);
            return bitmap;
        }

        /// <summary>
        /// The context is destroyed before its memory is freed. KeepAlive stops finalization during
        /// the native calls. The pointer is cleared so that a second Dispose frees nothing.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            if (codec == null) return;
            Module1.vpx_codec_destroy(codec);
            Module1.free(codec);
            codec = null;

            GC.KeepAlive(this);
        }

        public Bitmap Decode(byte* frame, int length)
        {
            // Resets the frame iterator so frames are read from the start of this packet's output.
            iter = default;

            // A nonzero status means the packet was rejected; this returns null rather than
            // throwing.
            if (Module1.vpx_codec_decode(codec, frame, (uint)length, default, 1) != 0)
            {
                GC.KeepAlive(this);

                return null;
            }

            return DecodeNext();
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            ReleaseNative();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }
    }
}
