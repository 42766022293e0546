/*
 * Holds the native FFmpeg pointers and numeric audio settings for one audio stream as public
 * fields with no methods, so nothing in it allocates or frees those native objects. The
 * constructor sets every pointer to null and the codec id to NoAudio.
 */
using FFmpeg.AutoGen;

namespace Audio
{
    unsafe class AudioStreamState
    {
        public AVFormatContext* FormatContextPtr;
        public AVStream* FrameBufferPtr;
        /// <summary>
        /// A pointer to a dictionary pointer, the form FFmpeg functions take when they may replace
        /// or free the dictionary itself.
        /// </summary>
        public AVDictionary** OptionsPtr;
        public AVCodecContext* ResamplerPtr;
        public AVCodec* CodecPtr;
        public byte* DataBytePtr;
        public int ChannelCount;
        public int SampleRate;
        public int BitDepth;
        public AVStream* PacketBufferPtr;
        public AVCodecContext* SwrContextPtr;
        public Pelvenia.FFMPEG.Common.AudioCodec AudioCodecId;
        public AVFrame* FrameHandle;
        /// <summary>
        /// sbyte* matches a C char*, so text read through it is a null-terminated byte string.
        /// </summary>
        public sbyte* ErrorTextPtr;
        public int BlockAlign;
        public int Bitrate;
        public int FrameSize;

        public AudioStreamState()
        {
            FormatContextPtr = null;
            FrameBufferPtr = null;
            OptionsPtr = null;
            ResamplerPtr = null;
            CodecPtr = null;
            DataBytePtr = null;
            // Bitrate is not listed here; as a field it still starts at 0.
            ChannelCount = 0;
            FrameHandle = null;
            ErrorTextPtr = null;
            BlockAlign = 0;
            AudioCodecId = Pelvenia.FFMPEG.Common.AudioCodec.NoAudio;
            BitDepth = 0;
            SampleRate = 0;
            PacketBufferPtr = null;
            SwrContextPtr = null;
            FrameSize = 0;
        }
    }
}
