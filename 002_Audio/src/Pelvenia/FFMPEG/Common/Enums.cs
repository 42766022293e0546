/*
 * Lists the audio and video codec choices as two enums, each starting with a -1 member ahead of
 * the codecs.
 */
namespace Pelvenia.FFMPEG.Common
{
    public enum AudioCodec
    {
        /// <summary>
        /// Because this is -1, MP3 gets 0 and each later codec is one higher, so reordering members
        /// changes their numeric values.
        /// </summary>
        NoAudio = -1,

        MP3,

        FLAC,

        OPUS,

        AAC,

        VORBIS,

        PCM_16LE,

        PCM_24LE,

        G711_ULAW,
        G711_ALAW,

        G726_24,
        G726_32,

        AC3
    }

    public enum VideoCodec
    {
        /// <summary>
        /// Likewise, MPEG4 gets 0.
        /// </summary>
        Default = -1,

        MPEG4,
        WMV1,
        WMV2,
        WMV3,
        MSMPEG4v2,
        MSMPEG4v3,
        H263P,
        H264,
        FLV1,
        MPEG2,
        THEORA,
        Raw,
        VP8,
        VP9,
        H265,
    }
}
