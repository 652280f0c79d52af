/*
 * Exposes a loaded S3Config together with the LoadSource it came from.
 */
using Core.Common;

namespace Core.PF.TitleData
{
    public interface IS3ConfigProvider
    {
        S3Config S3Config { get; }
        LoadSource Source { get; }
    }
}
