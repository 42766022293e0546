/*
 * Holds FFmpeg pointers for one stream's packets (format context, stream, packet, codec context,
 * codec, bitstream filter) plus its index, all starting null or 0.
 */
using FFmpeg.AutoGen;
using System.Runtime.CompilerServices;

namespace Streams
{
    unsafe class PacketStreamState
    {
        public AVFormatContext* DemuxerPtr;
        public AVStream* StreamPtr;
        public AVPacket* PacketPtr;
        public AVCodecContext* CodecContextPtr;
        public AVCodec* CodecPtr;
        public AVBitStreamFilterContext* BitStreamFilterPtr;
        /// <summary>
        /// 0 is also a valid stream index, so its starting value does not mean "no stream".
        /// </summary>
        public int StreamIndex;

        public PacketStreamState()
        {
            DemuxerPtr = null;
            StreamPtr = null;
            PacketPtr = null;
            CodecContextPtr = null;
            CodecPtr = null;
            BitStreamFilterPtr = null;
            StreamIndex = 0;
        }
    }
}
