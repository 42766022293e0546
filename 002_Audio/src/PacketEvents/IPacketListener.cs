/*
 * Implementers handle a packet event passed as NewPacketEventArgs and return an int.
 */
namespace PacketEvents
{
    public interface IPacketListener
    {
        int AVPacketReceived(Pelvenia.FFMPEG.NewPacketEventArgs e);
    }
}
