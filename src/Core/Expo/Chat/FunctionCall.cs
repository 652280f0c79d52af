/*
 * Holds a function name together with its string arguments; both fields are readonly, but the
 * dictionary itself can still be changed by whoever holds it.
 */
using System.Collections.Generic;

namespace Core.Expo.Chat
{
    public class FunctionCall
    {
        public readonly string FunctionName;
        public readonly Dictionary<string, string> Arguments;

        public FunctionCall(string functionName, Dictionary<string, string> arguments)
        {
            this.FunctionName = functionName;
            this.Arguments = arguments;
        }
    }
}
