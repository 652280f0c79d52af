/*
 * Builds the payloads for the warning window. These are a text config with an optional font size,
 * button configs pairing a caption with a UnityAction, and WarningConfig subclasses holding one,
 * two or three button configs. A config dispatches itself through ShowWarningSignal by default, or
 * through any other signal typed on WarningConfig. Every field is readonly, so a config is fixed
 * once built.
 */
using Supyrb;
using UnityEngine;
using UnityEngine.Events;

namespace Core.Signals
{
    public class WarningTextConfig
    {
        public readonly string Text;
        public readonly float FontSize;
        
        /// <summary>
        /// A fontSize of -1, the default, is stored unchanged; this class does not interpret it.
        /// </summary>
        public WarningTextConfig(string text, float fontSize = -1)
        {
            Text = text;
            FontSize = fontSize;
        }
    }
    
    public class WarningButtonConfig
    {
        public readonly string Text;
        public readonly UnityAction Call;
        
        public WarningButtonConfig(string text, UnityAction call)
        {
            Text = text;
            Call = call;
        }

        /// <summary>
        /// Callback only; Text stays null, so the caption is left to whatever shows the button.
        /// </summary>
        public WarningButtonConfig(UnityAction action)
        {
            Text = null;
            Call = action;
        }
        
        /// <summary>
        /// An empty button with neither caption nor callback. Several warning constructors fall
        /// back to it instead of null.
        /// </summary>
        public WarningButtonConfig()
        {
            Text = null;
            Call = null;
        }
    }

    /// <summary>
    /// Abstract base holding the shared text config. Listeners receive it as WarningConfig, so
    /// subclass fields are reachable only after a type check or cast.
    /// </summary>
    public abstract class WarningConfig
    {
        public readonly WarningTextConfig TextConfig;

        public WarningConfig(WarningTextConfig textConfig)
        {
            TextConfig = textConfig;
        }

        /// <summary>Shows this warning (through the given warning signal).</summary>
        public void Dispatch() => Dispatch<ShowWarningSignal>();

        /// <summary>
        /// Looks up the shared instance of TSignal and dispatches this config to it. Any
        /// Signal&lt;WarningConfig&gt; subclass with a parameterless constructor works.
        /// </summary>
        public void Dispatch<TSignal>() where TSignal : Signal<WarningConfig>, new() => Supyrb.Signals.Get<TSignal>().Dispatch(this);
    }
    
    public class Warning1Config : WarningConfig
    {
        public readonly WarningButtonConfig ButtonConfig;
        /// <summary>When set, the warning closes by itself after this many seconds.</summary>
        public readonly float? DurationOfWarningInSec;

        /// <summary>
        /// The only Warning1Config constructor taking an explicit button. A null button1 is stored
        /// as null, and DurationOfWarningInSec stays null here.
        /// </summary>
        public Warning1Config(WarningTextConfig text, WarningButtonConfig button1) : base(text)
        {
            ButtonConfig = button1;
        }

        /// <summary>
        /// Chains through the text-only constructor, then sets the duration. For example, ("Saved",
        /// 3f) gives font size -1, an empty button and a 3-second duration.
        /// </summary>
        public Warning1Config(string text, float? durationOfWarningInSec) : this(text)
        {
            DurationOfWarningInSec = durationOfWarningInSec;
        }
        
        /// <summary>
        /// Text-only form: font size -1 and an empty button config rather than null.
        /// </summary>
        public Warning1Config(string text) : base(new WarningTextConfig(text))
        {
            ButtonConfig = new WarningButtonConfig();
        }
        
        /// <summary>
        /// Same as the text-only form, but passes an explicit font size through to
        /// WarningTextConfig.
        /// </summary>
        public Warning1Config(string text, float textFontSize) : base(new WarningTextConfig(text, textFontSize))
        {
            ButtonConfig = new WarningButtonConfig();
        }
    }
    
    public class Warning2Config : WarningConfig
    {
        public readonly Sprite ImageSprite;
        public readonly Color SpriteColor;
        public readonly string SubheaderText;
        public readonly WarningButtonConfig Button1Config;
        public readonly WarningButtonConfig Button2Config;

        /// <summary>
        /// Sets the image fields explicitly: no sprite, opaque white tint and no subheader.
        /// </summary>
        public Warning2Config(
            WarningTextConfig text1,
            WarningButtonConfig button1,
            WarningButtonConfig button2 = null
        ) : base(text1)
        {
            ImageSprite = null;
            SpriteColor = new Color(1f, 1f, 1f, 1f);
            SubheaderText = null;
            Button1Config = button1;
            // A missing second button is one with neither caption nor callback.
            Button2Config = button2 ?? new WarningButtonConfig();
        }

        /// <summary>
        /// Wraps the string in a WarningTextConfig with font size -1 and defers to the first
        /// constructor, so a missing button2 also becomes an empty button.
        /// </summary>
        public Warning2Config(string text, WarningButtonConfig button1, WarningButtonConfig button2 = null)
            : this(new WarningTextConfig(text), button1, button2)
        {
        }
        
        /// <summary>
        /// Full form with image, tint and subheader. Both buttons are stored as given, so unlike
        /// the shorter forms, a null button2Config stays null.
        /// </summary>
        public Warning2Config(
            WarningTextConfig textConfig,
            Sprite imageSprite,
            Color spriteColor,
            string subheaderText,
            WarningButtonConfig button1Config,
            WarningButtonConfig button2Config
        ) : base(textConfig)
        {
            ImageSprite = imageSprite;
            SpriteColor = spriteColor;
            SubheaderText = subheaderText;
            Button1Config = button1Config;
            Button2Config = button2Config;
        }
        
        /// <summary>
        /// ImageSprite and SubheaderText stay null, and SpriteColor keeps default(Color) with all
        /// four components zero, unlike the opaque white set by the first constructor.
        /// </summary>
        public Warning2Config(
            string text,
            UnityAction positiveCallback,
            UnityAction negativeCallback = null
        ) : base(new WarningTextConfig(text))
        {
            // Null text leaves button captions to the listener; the positive callback maps to
            // button 1 and the negative one to button 2.
            Button1Config = new WarningButtonConfig(null, positiveCallback);
            // A null negativeCallback yields a button with neither caption nor callback, the same
            // as the empty default.
            Button2Config = new WarningButtonConfig(null, negativeCallback);
        }
    }
    
    public class Warning3Config : WarningConfig
    {
        public readonly WarningButtonConfig Button1Config;
        public readonly WarningButtonConfig Button2Config;
        public readonly WarningButtonConfig Button3Config;

        /// <summary>
        /// Every button is taken as given with no fallback, so a null argument leaves that button
        /// config null.
        /// </summary>
        public Warning3Config(
            WarningTextConfig textConfig,
            WarningButtonConfig button1Config,
            WarningButtonConfig button2Config,
            WarningButtonConfig button3Config
        ) : base(textConfig)
        {
            Button1Config = button1Config;
            Button2Config = button2Config;
            Button3Config = button3Config;
        }
    }

    /// <summary>
    /// Send and WarningConfig.Dispatch() both resolve this same shared instance, so they reach the
    /// same listeners.
    /// </summary>
    public class ShowWarningSignal : Signal<WarningConfig>
    {
        public static ShowWarningSignal Get() => Supyrb.Signals.Get<ShowWarningSignal>();
        public static void Send(WarningConfig config) => Get().Dispatch(config);
    }
    
    /// <summary>
    /// Carries no payload, so it cannot name which warning to hide.
    /// </summary>
    public class HideWarningSignal : Signal { }
}
