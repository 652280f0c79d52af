using Core.Common;
using Core.License;
using JetBrains.Annotations;

namespace Platform.Web
{
    /// <summary>
    /// The web build's licensed packs: the same licence server answers for this device, with no
    /// key entry on the page.
    /// </summary>
    [UsedImplicitly]
    public class WebCallarixPackProvider : ActivationService
    {
        public WebCallarixPackProvider(IApiAccessProvider apiAccessProvider) : base(apiAccessProvider)
        {
        }
    }
}
