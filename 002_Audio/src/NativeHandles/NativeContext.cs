/*
 * Bundles an FFmpeg output format pointer, a packet pointer and a stream index, which start at
 * null and 0.
 */
using FFmpeg.AutoGen;
using System.Collections.Concurrent;

namespace NativeHandles
{
    unsafe class NativeContext
    {
        public AVOutputFormat* FormatHandle;
        public AVPacket* PacketHandle;
        public int ActiveStreamIndex;

        public NativeContext()
        {
            FormatHandle = null;
            PacketHandle = null;
            ActiveStreamIndex = 0;
        }
    }
}
