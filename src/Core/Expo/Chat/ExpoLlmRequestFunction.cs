/*
 * Builds an LLM request whose input is a list of function-call results rather than text. It passes
 * model, system message, previous message id, user id and tools to the base request, and each
 * FunctionCallOutput pairs a call id with its JSON result.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using static Core.Expo.Chat.ExpoLlmRequest;

namespace Core.Expo.Chat
{
    public class ExpoLlmRequestFunction : ExpoLlmRequest
    {
        [JsonProperty("input")]
        public List<FunctionCallOutput> Input;

        public ExpoLlmRequestFunction(string modelId, string systemMessage, string previousMessageId, string userId, List<FunctionTool> functionTools, List<FunctionCallOutput> functionOutputs)
            : base(modelId, systemMessage, previousMessageId, userId, functionTools)
        {
            this.Input = functionOutputs;
        }

        public class FunctionCallOutput
        {
            [JsonProperty("call_id")]
            public string FunctionCallId;

            [JsonProperty("output")]
            public string FunctionCallJsonOutput;

            [JsonProperty("type")]
            public string Type;

            public FunctionCallOutput(string functionCallId, string functionCallJsonOutput)
            {
                this.FunctionCallId = functionCallId;
                this.FunctionCallJsonOutput = functionCallJsonOutput;
                // The type tag is set here, so every output serializes with the same fixed type
                // and callers supply only the id and the output.
                this.Type = "function_call_output";
            }
        }
    }
}
