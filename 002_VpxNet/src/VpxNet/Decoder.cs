using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace VpxNet
{
    public unsafe partial class Decoder : IDisposable
    {
        private vpx_codec_ctx* codec;

        private void* iter;

        private void Destroy() => ReleaseNative();

        /// <summary>
        /// The context is destroyed before its memory is freed. KeepAlive stops finalization during
        /// the native calls.
        /// </summary>
        private unsafe void ReleaseNative()
        {

            Module1.vpx_codec_destroy(codec);
            Module1.free(codec);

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
