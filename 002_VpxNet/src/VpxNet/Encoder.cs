using System;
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
        /// Frees the image buffer, then destroys the codec context before freeing its memory.
        /// KeepAlive stops finalization during these native calls.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            Module1.vpx_img_free(vpximage);
            Module1.vpx_codec_destroy(codec);
            Module1.free(codec);

            GC.KeepAlive(this);
        }
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
            else
            {
                ReleaseNative();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }
    }
}
