using FFmpeg.AutoGen;
using System.Runtime.CompilerServices;

namespace Streams
{
    unsafe class PacketStreamState
    {
        public AVFormatContext* DemuxerPtr;
        public AVStream* StreamPtr;
        public AVPacket* PacketPtr;
        public AVCodecContext* CodecPtr;
        public AVCodec* ParserPtr;
        public AVBitStreamFilterContext* ExtraDataPtr;
        public int StreamIndex;

        public PacketStreamState()
        {
            DemuxerPtr = null;
            StreamPtr = null;
            PacketPtr = null;
            CodecPtr = null;
            ParserPtr = null;
            ExtraDataPtr = null;
            // Zero is itself a valid stream index, so this does not mark an unset stream.
            StreamIndex = 0;
        }
    }
}
