using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace VpxNet
{
    public unsafe class Encoder : IDisposable
    {
        public delegate void OnEncodeCallback(byte[] data, int length);

        private uint framesencoded = 0u;

        private vpx_codec_ctx* codec;

        private vpx_image* vpximage;

        private OnEncodeCallback OnEncodeFunc;

        private void Destroy() => ReleaseNative();

        /// <summary>
        /// Sets up a VP8 encoder for frames of the given size, and the I420 image that Encode fills.
        /// </summary>
        public Encoder(int width, int height, OnEncodeCallback onEncode)
        {
            OnEncodeFunc = onEncode;
            IntPtr iface = Module1.vpx_codec_vp8_cx();
            vpx_codec_enc_cfg cfg;
            if (Module1.vpx_codec_enc_config_default(iface, &cfg, 0) != 0)
            {
                throw new InvalidOperationException("Cannot get the VP8 encoder configuration");
            }
            cfg.g_w = (uint)width;
            cfg.g_h = (uint)height;

            codec = (vpx_codec_ctx*)Module1.malloc((UIntPtr)sizeof(vpx_codec_ctx));
            if (Module1.vpx_codec_enc_init_ver(codec, iface, &cfg, IntPtr.Zero, Module1.VPX_ENCODER_ABI_VERSION) != 0)
            {
                Module1.free(codec);
                throw new InvalidOperationException("Cannot initialize the VP8 encoder");
            }
            vpximage = Module1.vpx_img_alloc(null, Module1.VPX_IMG_FMT_I420, (uint)width, (uint)height, 1);
        }

        /// <summary>
        /// Converts the bitmap into the I420 image, encodes it with framesencoded as its time stamp,
        /// and hands the bytes of each packet that comes out to the callback.
        /// </summary>
        public void Encode(Bitmap bitmap)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, (int)vpximage->d_w, (int)vpximage->d_h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            Module1.ARGBToI420((byte*)data.Scan0, data.Stride, vpximage->plane_y, vpximage->stride[0], vpximage->plane_u, vpximage->stride[1],
                vpximage->plane_v, vpximage->stride[2], (int)vpximage->d_w, (int)vpximage->d_h);
            bitmap.UnlockBits(data);

            if (Module1.vpx_codec_encode(codec, vpximage, framesencoded++, (UIntPtr)1, IntPtr.Zero, (UIntPtr)Module1.VPX_DL_REALTIME) != 0)
            {
                throw new InvalidOperationException("Cannot encode the frame");
            }

            void* iter = null;
            vpx_codec_cx_pkt* packet;
            while ((packet = Module1.vpx_codec_get_cx_data(codec, &iter)) != null)
            {
                if (packet->kind == Module1.VPX_CODEC_CX_FRAME_PKT)
                {
                    int length = (int)packet->sz;
                    byte[] bytes = new byte[length];
                    Marshal.Copy((IntPtr)packet->buf, bytes, 0, length);
                    OnEncodeFunc(bytes, length);
                }
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Frees the image buffer, then destroys the codec context before freeing its memory.
        /// KeepAlive stops finalization during these native calls. The pointers are cleared so
        /// that a second Dispose frees nothing.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            if (codec == null) return;
            Module1.vpx_img_free(vpximage);
            Module1.vpx_codec_destroy(codec);
            Module1.free(codec);
            codec = null;
            vpximage = null;

            GC.KeepAlive(this);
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
