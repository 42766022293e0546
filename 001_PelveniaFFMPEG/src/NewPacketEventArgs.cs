/*
 * Carries one packet's unmanaged buffer address and its format values from an event raiser to its
 * handlers. All values are set once in the constructor and exposed only through read-only
 * properties, so handlers cannot change what other subscribers see. Subscribers attach through the
 * NewPacketEventHandler delegate.
 */
using System;
namespace Pelvenia.FFMPEG
{
    public class NewPacketEventArgs : EventArgs
    {
        /// <summary>
        /// Holds only the address, not a copy of the bytes, so the memory behind it must stay valid
        /// while handlers read it.
        /// </summary>
        private IntPtr packetBuffer;
        private int bufferSize;
        private int frame_size;
        private int sample_fmt;
        private int channels;
        private int channel_layout;
        private int sample_rate;
        public NewPacketEventArgs(IntPtr packetBuffer, int bufferSize, int frame_size, int sample_fmt, int channels, int channel_layout, int sample_rate)
        {
            this.packetBuffer = packetBuffer;
            this.bufferSize = bufferSize;
            this.frame_size = frame_size;
            this.sample_fmt = sample_fmt;
            this.channels = channels;
            this.channel_layout = channel_layout;
            this.sample_rate = sample_rate;
        }
        public IntPtr PacketBuffer { get { return packetBuffer; } }
        public int BufferSize { get { return bufferSize; } }
        public int FrameSize { get { return frame_size; } }
        public int SampleFmt { get { return sample_fmt; } }
        public int Channels { get { return channels; } }
        public int ChannelLayout { get { return channel_layout; } }
        public int SampleRate { get { return sample_rate; } }
    }
    /// <summary>
    /// Handlers get the raiser as sender and the packet details as eventArgs.
    /// </summary>
    public delegate void NewPacketEventHandler(object sender, NewPacketEventArgs eventArgs);
}
