using System;
using System.Runtime.InteropServices;

/// <summary>
/// The native calls that Decoder and Encoder make: Debian's libvpx (libvpx-dev), libyuv
/// (libyuv-dev) for the colour conversion, and the C library's malloc and free.
/// </summary>
internal partial class Module1
{
    // ABI versions of the installed libvpx 1.12 headers (vpx_image.h, vpx_codec.h,
    // vpx_decoder.h, vpx_encoder.h, vpx_ext_ratectrl.h).
    internal const int VPX_DECODER_ABI_VERSION = 3 + 4 + 5;
    internal const int VPX_ENCODER_ABI_VERSION = 15 + 4 + 5 + 1;
    internal const int VPX_IMG_FMT_I420 = 0x100 | 2;
    internal const int VPX_CODEC_CX_FRAME_PKT = 0;
    internal const ulong VPX_DL_REALTIME = 1;

    [DllImport("libc")]
    internal static extern unsafe void* malloc(UIntPtr size);

    [DllImport("libc")]
    internal static extern unsafe void free(void* ptr);

    [DllImport("vpx")]
    internal static extern IntPtr vpx_codec_vp8_dx();

    [DllImport("vpx")]
    internal static extern IntPtr vpx_codec_vp8_cx();

    [DllImport("vpx")]
    internal static extern unsafe int vpx_codec_dec_init_ver(vpx_codec_ctx* ctx, IntPtr iface, void* cfg, IntPtr flags, int ver);

    [DllImport("vpx")]
    internal static extern unsafe int vpx_codec_decode(vpx_codec_ctx* ctx, byte* data, uint data_sz, void* user_priv, long deadline);

    [DllImport("vpx")]
    internal static extern unsafe vpx_image* vpx_codec_get_frame(vpx_codec_ctx* ctx, void** iter);

    [DllImport("vpx")]
    internal static extern unsafe int vpx_codec_enc_config_default(IntPtr iface, vpx_codec_enc_cfg* cfg, uint usage);

    [DllImport("vpx")]
    internal static extern unsafe int vpx_codec_enc_init_ver(vpx_codec_ctx* ctx, IntPtr iface, vpx_codec_enc_cfg* cfg, IntPtr flags, int ver);

    [DllImport("vpx")]
    internal static extern unsafe int vpx_codec_encode(vpx_codec_ctx* ctx, vpx_image* img, long pts, UIntPtr duration, IntPtr flags, UIntPtr deadline);

    [DllImport("vpx")]
    internal static extern unsafe vpx_codec_cx_pkt* vpx_codec_get_cx_data(vpx_codec_ctx* ctx, void** iter);

    [DllImport("vpx")]
    internal static extern unsafe vpx_image* vpx_img_alloc(vpx_image* img, int fmt, uint d_w, uint d_h, uint align);

    [DllImport("vpx")]
    internal static extern unsafe void vpx_img_free(vpx_image* img);

    [DllImport("vpx")]
    internal static extern unsafe int vpx_codec_destroy(vpx_codec_ctx* ctx);

    [DllImport("yuv")]
    internal static extern unsafe int I420ToARGB(byte* src_y, int src_stride_y, byte* src_u, int src_stride_u, byte* src_v, int src_stride_v, byte* dst_argb, int dst_stride_argb, int width, int height);

    [DllImport("yuv")]
    internal static extern unsafe int ARGBToI420(byte* src_argb, int src_stride_argb, byte* dst_y, int dst_stride_y, byte* dst_u, int dst_stride_u, byte* dst_v, int dst_stride_v, int width, int height);
}

[StructLayout(LayoutKind.Sequential)]
internal struct vpx_codec_ctx
{
    public IntPtr name;
    public IntPtr iface;
    public int err;
    public IntPtr err_detail;
    public IntPtr init_flags;
    public IntPtr config;
    public IntPtr priv;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct vpx_image
{
    public int fmt;
    public int cs;
    public int range;
    public uint w;
    public uint h;
    public uint bit_depth;
    public uint d_w;
    public uint d_h;
    public uint r_w;
    public uint r_h;
    public uint x_chroma_shift;
    public uint y_chroma_shift;
    public byte* plane_y;
    public byte* plane_u;
    public byte* plane_v;
    public byte* plane_alpha;
    public fixed int stride[4];
    public int bps;
    public IntPtr user_priv;
    public IntPtr img_data;
    public int img_data_owner;
    public int self_allocd;
    public IntPtr fb_priv;
}

/// <summary>
/// The leading members of vpx_codec_enc_cfg that the encoder sets; the rest of the native struct
/// (504 bytes with libvpx 1.12) stays as vpx_codec_enc_config_default fills it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1024)]
internal struct vpx_codec_enc_cfg
{
    public uint g_usage;
    public uint g_threads;
    public uint g_profile;
    public uint g_w;
    public uint g_h;
}

/// <summary>
/// The kind of a packet and, for a frame packet, its buffer and size.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct vpx_codec_cx_pkt
{
    public int kind;
    public byte* buf;
    public UIntPtr sz;
}
