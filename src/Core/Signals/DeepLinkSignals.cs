/*
 * Models deep-link targets as config objects that share a readonly Id, where the concrete subclass
 * names the kind of content and whether it is shown or launched. DeepLinkContentSignal carries one
 * of these configs to listeners. OpenDeepLinkInternalSignal carries a raw string instead.
 */
using Supyrb;
using UnityEngine;

namespace Core.Signals
{
    /// <summary>
    /// An abstract class, so each subclass supplies only a constructor. Id is set once through the
    /// protected constructor and is read-only afterwards.
    /// </summary>
    public abstract class IDeepLinkConfig
    {
        public readonly string Id;

        protected IDeepLinkConfig(string id)
        {
            Id = id;
        }
    }

    public class DeepLinkCaseShowConfig : IDeepLinkConfig
    {
        public DeepLinkCaseShowConfig(string id) : base(id) { }
    }
    
    public class DeepLinkCaseLaunchConfig : IDeepLinkConfig
    {
        public enum CaseMode
        {
            Learning,
            Selfcheck,
            Exam
        }
        
        /// <summary>
        /// Only the case launch config carries a mode; every other config holds just the Id.
        /// </summary>
        public readonly CaseMode Mode;
        
        public DeepLinkCaseLaunchConfig(string id, CaseMode mode) : base(id)
        {
            Mode = mode;
        }
    }
    
    public class DeepLinkLessonShowConfig : IDeepLinkConfig
    {
        public DeepLinkLessonShowConfig(string id) : base(id) { }
    }
    
    public class DeepLinkCardsShowConfig : IDeepLinkConfig
    {
        public DeepLinkCardsShowConfig(string id) : base(id) { }
    }
    
    public class DeepLinkCardsLaunchConfig : IDeepLinkConfig
    {
        public DeepLinkCardsLaunchConfig(string id) : base(id) { }
    }
    
    public class DeepLinkLessonLaunchConfig : IDeepLinkConfig
    {
        public DeepLinkLessonLaunchConfig(string id) : base(id) { }
    }

    public class DeepLinkContentSignal : Signal<IDeepLinkConfig> { }
    
    public class OpenDeepLinkInternalSignal : Signal<string> { }
}
