using FFmpeg.AutoGen;
using System.Collections.Concurrent;

namespace NativeHandles
{
    /// <summary>
    /// Output format and packet handles plus stream index; all start null or zero.
    /// </summary>
    unsafe class NativeContext
    {
        public AVOutputFormat* FormatHandle;
        public AVPacket* StreamHandle;
        public int ActiveStreamIndex;

        public NativeContext()
        {
            FormatHandle = null;
            StreamHandle = null;
            ActiveStreamIndex = 0;
        }
    }
}
