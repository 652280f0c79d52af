/*
 * Signals that show, add and remove main-menu modules and popups, and toggle the menu itself;
 * several have static helpers over the shared Supyrb instance. The add configs bundle an id, a
 * click callback taking a bool, and a parent Transform. The module config also keeps a requested
 * position, which GetIndex clamps against the number of modules already present.
 */
using Supyrb;
using UnityEngine;
using UnityEngine.Events;

namespace Core.Signals
{
    public class MainMenuShowModuleSignal : Signal<MainMenuModuleId>
    {
        public static MainMenuShowModuleSignal Get() => Supyrb.Signals.Get<MainMenuShowModuleSignal>();
        public static void Send(MainMenuModuleId moduleId) => Get().Dispatch(moduleId);
    }
    
    public class MainMenuAddModuleSignal : Signal<MainMenuAddModuleSignal.Config>
    {
        public static MainMenuAddModuleSignal Get() => Supyrb.Signals.Get<MainMenuAddModuleSignal>();

        public class Config
        {
            public readonly MainMenuModuleId moduleId;
            public readonly Sprite sprite;
            public readonly UnityAction<bool> call;
            public readonly Transform trans;
            /// <summary>
            /// The default of -1 resolves to count - 1 in GetIndex. The raw value stays private, so
            /// only the clamped result is visible to listeners.
            /// </summary>
            private readonly int _index;

            public Config(MainMenuModuleId id, Sprite icon, UnityAction<bool> clickCall, Transform parent, int index = -1)
            {
                moduleId = id;
                sprite = icon;
                call = clickCall;
                trans = parent;
                _index = index;
            }

            /// <summary>
            /// Negative indexes count back from the end. With 5 modules, -1 gives 4, and -7 gives
            /// -2, which is clamped to 0. Indexes at or past the count are cut to count - 1, so 9
            /// with 5 modules gives 4.
            /// </summary>
            public int GetIndex(int currentModulesCount)
            {
                var newIndex = _index;

                if (newIndex < 0)
                {
                    newIndex = currentModulesCount + newIndex;

                    if (newIndex < 0)
                    {
                        newIndex = 0;
                    }
                }

                // With zero modules every input ends here and returns -1. For example, the default
                // -1 first becomes 0, then count - 1 turns it into -1.
                if (newIndex >= currentModulesCount)
                {
                    newIndex = currentModulesCount - 1;
                }

                return newIndex;
            }
        }
    }
    
    public class MainMenuRemoveModuleSignal : Signal<MainMenuModuleId> { }

    public class MainMenuAddPopupSignal : Signal<MainMenuAddPopupSignal.Config>
    {
        public static MainMenuAddPopupSignal Get() => Supyrb.Signals.Get<MainMenuAddPopupSignal>();

        public class Config
        {
            public readonly MainMenuPopupId popupId;
            public readonly UnityAction<bool> call;
            public readonly Transform trans;

            public Config(MainMenuPopupId id, UnityAction<bool> clickCall, Transform parent)
            {
                popupId = id;
                call = clickCall;
                trans = parent;
            }
        }
    }
    
    public class MainMenuRemovePopupSignal : Signal<MainMenuPopupId>
    {
        public static MainMenuRemovePopupSignal Get() => Supyrb.Signals.Get<MainMenuRemovePopupSignal>();
    }
    
    public class MainMenuShowPopupSignal : Signal<MainMenuPopupId>
    {
        public static MainMenuShowPopupSignal Get() => Supyrb.Signals.Get<MainMenuShowPopupSignal>();
        public static void Send(MainMenuPopupId popupId) => Get().Dispatch(popupId);
    }
    
    public class MainMenuShowPopupAdjustSortingOrderSignal : Signal<MainMenuPopupId, int> { }
    
    public class MainMenuToggleSignal : Signal { }

    public class MainMenuToggleVisibilitySignal : Signal<bool>
    {
        public static MainMenuToggleVisibilitySignal Get() => Supyrb.Signals.Get<MainMenuToggleVisibilitySignal>();
        public static void Send(bool visible) => Get().Dispatch(visible);
    }
}
