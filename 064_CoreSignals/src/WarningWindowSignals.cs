using Supyrb;
using UnityEngine;
using UnityEngine.Events;

namespace Core.Signals
{
    public class WarningTextConfig
    {
        public readonly string Text;
        /// <summary>
        /// -1 is the default and marks that no font size was given.
        /// </summary>
        public readonly float FontSize;
        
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
        /// A null Text marks a button that has no caption of its own.
        /// </summary>
        public WarningButtonConfig(UnityAction call)
        {
            Text = null;
            Call = call;
        }
        
        /// <summary>
        /// A button with both Text and Call null; Warning1Config's text-only constructors use it.
        /// </summary>
        public WarningButtonConfig()
        {
            Text = null;
            Call = null;
        }
    }

    /// <summary>
    /// Listeners must type-check the concrete config (1, 2 or 3 buttons) to pick a layout.
    /// </summary>
    public abstract class WarningConfig
    {
        public readonly WarningTextConfig TextConfig;

        public WarningConfig(WarningTextConfig textConfig)
        {
            TextConfig = textConfig;
        }

        /// <summary>Shows this warning.</summary>
        public void Dispatch() => ShowWarningSignal.Send(this);
    }
    
    public class Warning1Config : WarningConfig
    {
        public readonly WarningButtonConfig ButtonConfig;

        public Warning1Config(WarningTextConfig textConfig, WarningButtonConfig buttonConfig) : base(textConfig)
        {
            ButtonConfig = buttonConfig;
        }
        
        /// <summary>
        /// The button is created with neither text nor callback.
        /// </summary>
        public Warning1Config(string text) : base(new WarningTextConfig(text))
        {
            ButtonConfig = new WarningButtonConfig();
        }
        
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

        public Warning2Config(
            WarningTextConfig textConfig,
            WarningButtonConfig button1Config,
            WarningButtonConfig button2Config
        ) : base(textConfig)
        {
            ImageSprite = null;
            // Opaque white, so the sprite shows in its own colors.
            SpriteColor = new Color(1f, 1f, 1f, 1f);
            SubheaderText = null;
            Button1Config = button1Config;
            Button2Config = button2Config;
        }
        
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
        /// This constructor leaves ImageSprite null, SubheaderText null and SpriteColor at
        /// default(Color), which is fully transparent black, unlike the opaque white set elsewhere.
        /// </summary>
        public Warning2Config(
            string text,
            UnityAction yes,
            UnityAction no = null
        ) : base(new WarningTextConfig(text))
        {
            // Null text leaves button captions to the listener; yes maps to button 1 and no to
            // button 2.
            Button1Config = new WarningButtonConfig(null, yes);
            Button2Config = new WarningButtonConfig(null, no);
        }
    }
    
    public class Warning3Config : WarningConfig
    {
        public readonly WarningButtonConfig Button1Config;
        public readonly WarningButtonConfig Button2Config;
        public readonly WarningButtonConfig Button3Config;

        /// <summary>
        /// Every button config is stored as passed, with no null check.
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
    /// Carries a base WarningConfig; the concrete subtype decides how the dialog is built.
    /// </summary>
    public class ShowWarningSignal : Signal<WarningConfig>
    {
        public static ShowWarningSignal Get() => Supyrb.Signals.Get<ShowWarningSignal>();
        public static void Send(WarningConfig config) => Get().Dispatch(config);
    }
    
    public class HideWarningSignal : Signal { }
}
