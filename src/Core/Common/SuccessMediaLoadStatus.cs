/*
 * A load status for media that loaded, with fixed display text.
 */
namespace Core.Common
{
    public class SuccessMediaLoadStatus : IMediaLoadStatus
    {
        public override string ToString() => "Media loaded";
    }
}
