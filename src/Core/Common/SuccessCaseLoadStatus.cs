/*
 * A load status for a case that loaded, with fixed display text.
 */
namespace Core.Common
{
    public class SuccessCaseLoadStatus : ICaseLoadStatus
    {
        public override string ToString() => "Case loaded";
    }
}
