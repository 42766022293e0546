// Stand-in: FFmpeg.AutoGen 7.1.1 no longer has this struct, which PacketStreamState points to.
// Empty, as nothing reads through that pointer.
namespace FFmpeg.AutoGen
{
    public struct AVBitStreamFilterContext
    {
    }
}
