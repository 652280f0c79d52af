/*
 * Signals drive the loading screen's visibility, progress and log lines. ShowLoadingLogSignal.Send
 * wraps a message in a LogItem stamped with the current local time. Format then turns that item
 * into a coloured rich-text line.
 */
using System;
using Supyrb;

namespace Core.Signals
{
    public class LoadingChangedVisibilitySignal : Signal<bool> { }

    public class ShowLoadingLogSignal : Signal<LogItem>
    {
        public static void Send(string message)
        {
            Supyrb.Signals.Get<ShowLoadingLogSignal>().Dispatch(new LogItem(message));
        }
    }

    public class ShowLoadingProgressSignal : Signal<float> { }
    
    public class HideLoadingProgressSignal : Signal { }

    public class LogItem
    {
        private readonly DateTime _dateTime;
        private readonly string _message;
        
        private const int MaxMessageSize = 25;
        
        public LogItem(string message)
        {
            _dateTime = DateTime.Now;
            _message = message;
        }

        public static LogItem Empty()
        {
            return new LogItem(string.Empty);
        }

        public string Format(string color, float? monospaceWidth = null)
        {
            // Null or empty messages, including LogItem.Empty(), format to an empty string with no
            // timestamp or colour tags.
            if (string.IsNullOrEmpty(_message))
            {
                return string.Empty;
            }

            // Messages over 25 characters are cut to 22 characters plus three dots, so they come
            // out exactly 25 long. For example, a 30-character message becomes its first 22
            // characters followed by "...".
            var trimmedMessage = _message.Length > MaxMessageSize ? _message.Substring(0, 22) + "..." : _message;
            
            var log = $"[{_dateTime:HH:mm:ss}] " + trimmedMessage;
            log = $"<color={color}>" + log + "</color>";

            if (monospaceWidth.HasValue)
            {
                log = $"<mspace={monospaceWidth.Value}em>{log}</mspace>";
            }
            
            return log;
        }
    }
}
