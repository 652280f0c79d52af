/*
 * Builds an LLM request whose input is one plain text string, passing the shared model, system
 * message, previous message id, user id and tool list to the base request.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using static Core.Expo.Chat.ExpoLlmRequest;

namespace Core.Expo.Chat
{
    public class ExpoLlmRequestMessage : ExpoLlmRequest
    {
        [JsonProperty("input")]
        public string Input;

        public ExpoLlmRequestMessage(string modelId, string systemMessage, string previousMessageId, string userId, List<FunctionTool> functionTools, string input) 
            : base(modelId, systemMessage, previousMessageId, userId, functionTools)
        {
            this.Input = input;
        }
    }
}
