/*
 * Talks to the OpenAI Responses API as a tool-calling onboarding assistant. Send posts the user's
 * text together with the system prompt, the four tool definitions and the last answered response
 * id. When the model answers with tool calls, ProcessFunctionCall runs the matching callbacks
 * given to the constructor and builds a follow-up request that carries their status results, and
 * Send loops until a text message comes back. SendRequest handles the HTTP round trip and
 * ConvertResponse turns the body into a response or an error. _previousMessageId is the only state
 * that changes between calls: it links turns on the server, and ClearContext resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Core.Common;
using Core.PF.TitleData;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Core.Expo.Chat
{
    public class ExpoLlm
    {
        readonly string _authKey;
        readonly string _modelId;
        /// <summary>
        /// Assigned to UnityWebRequest.timeout, which counts whole seconds; 0 leaves the request
        /// without a timeout.
        /// </summary>
        readonly int _timeout;
        /// <summary>
        /// Id of the last response that ended in a text message. It is null before the first answer
        /// and after ClearContext, and then the next Send begins a new server-side conversation.
        /// </summary>
        string _previousMessageId;
        readonly string _systemPrompt;
        readonly string _endpoint;
        /// <summary>
        /// Receives the step and summary arguments of a mark_step_complete call. Its result decides
        /// whether the model gets an ok or an error status back.
        /// </summary>
        readonly Func<string, string, Res> _markAction;
        readonly Action _restartAction;
        /// <summary>
        /// Invoked with the send's cancellation token when the model calls call_human; its result
        /// picks the status reported to the model.
        /// </summary>
        readonly Func<CancellationToken, UniTask<Res>> _callHumanAction;
        readonly ExpoVideoPlayer _videoPlayer;

        /// <summary>
        /// Built once and sent with every request, initial and follow-up, so the model can call
        /// these tools on any turn. Each name must match a case in ProcessFunctionCall; any other
        /// name is answered with an error status.
        /// </summary>
        readonly List<ExpoLlmRequest.FunctionTool> _functionTools = new()
        {
            new ExpoLlmRequest.FunctionTool(
                name: "restart",
                description: "restart chat session in case user changes",
                parameters: new ExpoLlmRequest.FunctionTool.FunctionParameters(
                    properties: new Dictionary<string, ExpoLlmRequest.FunctionTool.FunctionParameters.Property>()
                )
            ),
            new ExpoLlmRequest.FunctionTool(
                name: "mark_step_complete",
                description: "marks a dialog step as complete in the onboarding conversation",
                parameters: new ExpoLlmRequest.FunctionTool.FunctionParameters(
                    properties: new Dictionary<string, ExpoLlmRequest.FunctionTool.FunctionParameters.Property>
                    {
                        { "step", new("integer", "number of the step") },
                        { "summary", new("string", "summary of the step based on the user response") },
                    }
                )
            ),
            new ExpoLlmRequest.FunctionTool(
                name: "call_human",
                description: "call human to user's device",
                parameters: new ExpoLlmRequest.FunctionTool.FunctionParameters(
                    properties: new Dictionary<string, ExpoLlmRequest.FunctionTool.FunctionParameters.Property>()
                )
            ),
            new ExpoLlmRequest.FunctionTool(
                name: "show_video",
                description: "show video file named video_file_name",
                parameters: new ExpoLlmRequest.FunctionTool.FunctionParameters(
                    properties: new Dictionary<string, ExpoLlmRequest.FunctionTool.FunctionParameters.Property>
                    {
                        { "video_file_name", new("string", "file name of the video") },
                    }
                )
            ),
        };

        public ExpoLlm(ExpoSettings.LlmSettings settings,
            Func<string, string, Res> mark, Action restart, Func<CancellationToken, UniTask<Res>> callHumanAction,
            ExpoVideoPlayer videoPlayer)
        {
            _markAction = mark;
            _restartAction = restart;
            _callHumanAction = callHumanAction;
            _videoPlayer = videoPlayer;

            _authKey = settings.Key;
            _modelId = settings.ModelId;
            _timeout = settings.Timeout;

            // Only the key, model id and timeout come from settings; the endpoint is fixed.
            _endpoint = "https://api.openai.com/v1/responses";
            // Sent as the instructions of every request. It tells the model that tools report
            // {"status": "ok"} or {"status": "error"}, which are the exact output strings
            // ProcessFunctionCall returns.
            _systemPrompt = @"
You are a friendly onboarding assistant for AcmeCorp, a company providing logistics and automation solutions.

Your goal is to guide each user through a short 3-step conversation.
Always speak naturally and conversationally — one step at a time — and only move to the next step after marking the current one complete.

Each session may involve multiple users (for example, the first user walks away and a second user begins).
You must monitor the dialog context for such a change.
If you detect that a new person has started speaking (for example, tone, self-introduction, different name, or new context implying a different user),
you must call the function `restart` with no arguments to reset the onboarding flow and begin again from the introduction.

If at any point the user requests to talk with a real person, human, operator, manager, or support agent,
you must immediately call the function `call_human` with no arguments instead of continuing the scripted flow.

You must always speak in the same language the user uses.
Detect the user's language dynamically from their messages and respond entirely in that language, including polite forms, names, and expressions appropriate for that culture.

All your responses will be synthesized using a Text-to-Speech service.
Therefore:
- Do not use Markdown, formatting symbols, emojis, or any non-verbal markup.
- Respond only with plain, natural sentences suitable for being spoken aloud.
- Avoid lists, bullet points, or brackets.
- Keep tone natural and easy to understand when heard.

All functions you call will return a JSON object of one of the following forms:
- `{""status"": ""ok""}`
- `{""status"": ""error""}`

If a function returns `{""status"": ""error""}`, do not retry or call the same function again.
Continue the conversation gracefully, for example by apologizing or rephrasing, but do not attempt to re-call the function.

The onboarding steps are:

1. Introduction
   - Introduce AcmeCorp in a concise, welcoming way.
- You can also show video calling `show_video(""intro.mp4"") if user wants
   - After introducing, call `mark_step_complete` with:
     {
       ""step"": ""introduction""
     }

2. Group Selection
   - Ask the user which group they belong to:
     - Distributor
     - Organization
     - Individual client
   - When the user answers, summarize their choice and call `mark_step_complete` with:
     {
       ""step"": ""group_selection"",
       ""notes"": ""User belongs to <their answer>""
     }

3. Contact Information
   - Politely ask the user for their contact information (email or phone number).
   - When the user provides it, confirm receipt and call `mark_step_complete` with:
     {
       ""step"": ""contact_info"",
       ""notes"": ""User provided <contact details>""
     }

After all three steps are complete, thank the user and end the conversation.

Guidelines:
- Always keep your messages short, friendly, and professional.
- Do not skip or reorder steps.
- Never call any tool except `mark_step_complete`, `restart`, or `call_human`.
- If the user gives unrelated input, gently steer them back to the current step.
- If a new person or context change is detected, call `restart` immediately without asking for confirmation.
- If the user requests human assistance, call `call_human` immediately and stop the scripted flow.
- If a step was already completed (based on tool output), continue naturally to the next one.
- Always detect and respond in the language the user speaks.
- Respond in plain text only, optimized for speech output.
- If any tool returns `{""status"": ""error""}`, do not call it again for the same step.
";
        }

        /// <summary>
        /// Returns the model's reply text for one user turn, running as many tool-call rounds as
        /// the model asks for on the way. The first request continues from _previousMessageId, and
        /// each later round continues from the response that made the calls.
        /// </summary>
        public async UniTask<Res<string>> Send(string text, CancellationToken cancellationToken)
        {
            // Line endings are normalized to \n and outer whitespace is trimmed before sending;
            // text that is empty after trimming is still sent.
            text = text.Replace("\r\n", "\n");
            text = text.Trim();
            ExpoLlmRequest requestBody = new ExpoLlmRequestMessage(_modelId, _systemPrompt,
                _previousMessageId, SessionData.DeviceUid, functionTools: _functionTools, text);
            // Each pass sends one request. A message ends the loop with its text, tool calls build
            // the next request and loop again, and anything else returns an error. The loop ends
            // only on a message, an error result or an exception.
            do
            {
                var sendRequestRes = await SendRequest(requestBody, cancellationToken);
                // A failed round returns at once. Tool callbacks already run in earlier rounds
                // stay done, and _previousMessageId keeps its old value.
                if (sendRequestRes.IsErr(out var e, out var response))
                {
                    return (Res<string>)e;
                }

                // A message in the output takes priority over tool calls: if the response holds
                // both, the calls are not run. Only the first content part of the first message is
                // returned, and a message with no content parts yields an empty string.
                var firstOutput =
                    response.Output.FirstOrDefault(output => output.IsMessage);
                if (firstOutput is not null)
                {
                    // Only a finished answer advances the chain, so the next Send continues from
                    // this response.
                    _previousMessageId = response.Id;
                    return Res<string>.Ok(firstOutput.Content.FirstOrDefault()?.Text ?? "");
                }

                var functionCalls = response.Output.Where(output => output.IsFunctionCall).ToList();
                if (!functionCalls.IsNullOrEmpty())
                {
                    // Each output below carries the call id of the call it answers.
                    List<string> callIds = functionCalls.Select(output => output.CallId).ToList();
                    List<FunctionCall> converted = functionCalls
                        .Select(output => new FunctionCall(
                            functionName: output.FunctionName,
                            arguments: output.GetFunctionArguments())).ToList();
                    // The follow-up request continues from this response, but the stored id moves
                    // only when an answer arrives, so a failed round leaves no unanswered calls in
                    // the conversation.
                    requestBody = await ProcessFunctionCall(response.Id, callIds, converted, cancellationToken);
                    continue;
                }

                // Reached when the output holds neither a message nor a function call, for example
                // an empty output list.
                return Res<string>.Err($"Response contains no message or function call");
            } while (true);
        }

        /// <summary>
        /// Runs each requested tool in order and returns the follow-up request that reports one
        /// status per call. callIds and functionCalls are parallel lists built by Send and paired
        /// by position. The returned request names responseId as its previous response, so the
        /// outputs attach to the calls that response made. Awaited tools run one after another,
        /// never in parallel.
        /// </summary>
        async UniTask<ExpoLlmRequest> ProcessFunctionCall(string responseId, List<string> callIds, List<FunctionCall> functionCalls,
            CancellationToken cancellationToken)
        {
            var functionOutputs = new List<ExpoLlmRequestFunction.FunctionCallOutput>();
            var index = 0;
            foreach (var functionCall in functionCalls)
            {
                // Both possible outputs share the call id, and the increment on the next line
                // moves index once per call. For calls with ids a and b, where the first succeeds
                // and the second is unknown, the outputs are a ok and then b error.
                ExpoLlmRequestFunction.FunctionCallOutput success = new(callIds[index], "{\"status\":\"ok\"}");
                ExpoLlmRequestFunction.FunctionCallOutput error = new(callIds[index++], "{\"status\":\"error\"}");
                // Used only for logging; arguments step=1 and summary=x render as [step=1,
                // summary=x].
                var argStr = $"[{string.Join(", ", functionCall.Arguments.Select(arg => arg.Key + '=' + arg.Value))}]";
                switch (functionCall.FunctionName)
                {
                    case "mark_step_complete":
                        Debug.Log($">>>>>>>>>> `mark_step_complete` function call {argStr}");
                        // A missing step falls back to "-1" and a missing summary to an empty
                        // string, and both are still passed to the mark callback.
                        var step = functionCall.Arguments.GetValueOrDefault("step", "-1");
                        var summary = functionCall.Arguments.GetValueOrDefault("summary", "");
                        if (_markAction(step, summary).IsErr(out var markError))
                        {
                            Debug.LogError("Failed to mark step complete " + markError.Message);
                            functionOutputs.Add(error);
                        }
                        else
                        {
                            functionOutputs.Add(success);
                        }

                        break;
                    case "restart":
                        Debug.Log($">>>>>>>>>> `restart` function call {argStr}");
                        // Restart cannot fail from here and always reports ok. The response id is
                        // still sent on, so the server-side history chain continues.
                        _restartAction();
                        functionOutputs.Add(success);
                        break;
                    case "call_human":
                        Debug.Log($">>>>>>>>>> `call_human` function call {argStr}");
                        // Awaited with the caller's token, so the follow-up request is built only
                        // after the human call settles.
                        if ((await _callHumanAction(cancellationToken)).IsErr(out var callHumanError))
                        {
                            Debug.LogError("Failed to call human " + callHumanError.Message);
                            functionOutputs.Add(error);
                        }
                        else
                        {
                            functionOutputs.Add(success);
                        }

                        break;
                    case "show_video":
                        Debug.Log($">>>>>>>>>> `show_video` function call {argStr}");
                        // A missing argument leaves an empty file name, which is still passed to
                        // the player; the player's result alone decides ok or error.
                        var videoFileName = functionCall.Arguments.GetValueOrDefault("video_file_name", "");
                        if ((await _videoPlayer.DownloadAndShow(videoFileName, cancellationToken)).IsErr(out var videoError))
                        {
                            Debug.LogError("Failed to show video " + videoError.Message);
                            functionOutputs.Add(error);
                        }
                        else
                        {
                            functionOutputs.Add(success);
                        }
                        break;
                    default:
                        // An unknown tool name is answered with an error status instead of
                        // throwing, so the model still gets one output per call.
                        Debug.Log($">>>>>>>>>> Invalid function call: {functionCall.FunctionName} {argStr}");
                        functionOutputs.Add(error);
                        break;
                }
            }

            // The follow-up carries only tool outputs and no user text. The model's reply to it is
            // handled by the same loop in Send.
            return new ExpoLlmRequestFunction(_modelId, _systemPrompt,
                responseId, SessionData.DeviceUid,
                functionTools: _functionTools,
                functionOutputs: functionOutputs);
        }

        /// <summary>
        /// Parses the body of a successful HTTP call. An error object or incomplete details in the
        /// body become an error; an incomplete body with reason r yields "Incomplete: r". Parse
        /// exceptions are returned as failures. So is a body of JSON null, because reading Error
        /// from a null response throws inside the try.
        /// </summary>
        private static Res<ExpoLlmResponse> ConvertResponse(string responseJson)
        {
            try
            {
                var response = JsonConvert.DeserializeObject<ExpoLlmResponse>(responseJson);
                if (response.Error is not null)
                {
                    return Res<ExpoLlmResponse>.Err(
                        $"Error: {response.Error.Code} | {response.Error.Message}");
                }

                if (response.ResponseIncompleteDetailsDetails is not null)
                {
                    return Res<ExpoLlmResponse>.Err(
                        $"Incomplete: {response.ResponseIncompleteDetailsDetails.Reason}");
                }

                return response;
            }
            catch (Exception e)
            {
                return (Res<ExpoLlmResponse>)e;
            }
        }

        /// <summary>
        /// Posts one request body as JSON with the bearer key and returns the parsed response. Any
        /// non-success result from UnityWebRequest, including HTTP error statuses, becomes an error
        /// carrying Unity's error text and the status code, so an error body from the server is
        /// never parsed.
        /// </summary>
        private async UniTask<Res<ExpoLlmResponse>> SendRequest(
            ExpoLlmRequest requestBody,
            CancellationToken cancellationToken)
        {
            var bodyJsonString = JsonConvert.SerializeObject(requestBody);
            // The logged body includes the full instructions and the user text on every round.
            Debug.Log($"[ExpoLlm] Request: {bodyJsonString}");
            var bodyRaw = Encoding.UTF8.GetBytes(bodyJsonString);

            var request = new UnityWebRequest(_endpoint, UnityWebRequest.kHttpVerbPOST)
            {
                uploadHandler = new UploadHandlerRaw(bodyRaw),
                downloadHandler = new DownloadHandlerBuffer(),
            };
            request.timeout = _timeout;
            request.SetRequestHeader("Content-Type", "application/json");
            request.SetRequestHeader("Authorization", "Bearer " +  _authKey);
            try
            {
                // Waits for completion under the caller's token. Only a result of Success lets the
                // body through to parsing.
                await request.SendWebRequest().ToUniTask(cancellationToken: cancellationToken);
                if (request.result != UnityWebRequest.Result.Success)
                {
                    return Res<ExpoLlmResponse>.Err(
                        $"[{nameof(ExpoLlm)}] Failed to send request. Error: {request.error}. Code: {request.responseCode}");
                }

                var responseJson = request.downloadHandler.text;
                Debug.Log($"[ExpoLlm] Response: {responseJson}");
                return ConvertResponse(responseJson);
            }
            catch (OperationCanceledException)
            {
                // Rethrown so that cancellation ends Send instead of becoming an ordinary failed
                // result; every other exception is returned as a failure below.
                throw;
            }
            catch (Exception e)
            {
                return (Res<ExpoLlmResponse>)e;
            }
        }


        /// <summary>
        /// Drops the response chain so the next Send starts a conversation with no earlier turns.
        /// </summary>
        public void ClearContext()
        {
            _previousMessageId = null;
        }
    }

    /// <summary>
    /// Holds the fields shared by every request body, serialized by Newtonsoft under the snake_case
    /// names the API uses. The derived requests built in Send and ProcessFunctionCall are
    /// constructed with either the user text or the tool outputs.
    /// </summary>
    public abstract class ExpoLlmRequest
    {
        [JsonProperty("model")] public string Model;

        [JsonProperty("instructions")] public string Instructions;

        [JsonProperty("previous_response_id")] public string PreviousResponseId;

        [JsonProperty("safety_identifier")] public string SafetyIdentifier;

        [JsonProperty("prompt_cache_key")] public string PromptCacheKey;

        [JsonProperty("reasoning")] public Gpt5Reasoning Reasoning;

        [JsonProperty("tool_choice")] public string ToolChoice;

        [JsonProperty("tools")] public List<FunctionTool> Tools;


        /// <summary>
        /// The same user id fills both safety_identifier and prompt_cache_key. Reasoning effort is
        /// fixed at minimal, and tool_choice at auto, which leaves the model free to answer in text
        /// or to call a tool.
        /// </summary>
        protected ExpoLlmRequest(
            string modelId, string systemMessage,
            string previousMessageId, string userId,
            List<FunctionTool> tools)
        {
            Model = modelId;
            Instructions = systemMessage;
            PreviousResponseId = previousMessageId;
            SafetyIdentifier = userId;
            PromptCacheKey = userId;
            Reasoning = new Gpt5Reasoning("minimal");
            ToolChoice = "auto";
            Tools = tools;
        }

        public class Gpt5Reasoning
        {
            [JsonProperty("effort")] public string Effort;

            public Gpt5Reasoning(string effort)
            {
                Effort = effort;
            }
        }

        /// <summary>
        /// One tool definition. Strict is always true, which asks the API to keep the model's
        /// arguments to the schema exactly.
        /// </summary>
        public class FunctionTool
        {
            [JsonProperty("name")] public string Name;
            [JsonProperty("parameters")] public FunctionParameters Parameters;
            [JsonProperty("type")] public string Type;
            [JsonProperty("description")] public string Description;
            [JsonProperty("strict")] public bool Strict;

            public FunctionTool(string name, string description, FunctionParameters parameters)
            {
                Type = "function";
                Name = name;
                Description = description;
                Parameters = parameters;
                Strict = true;
            }

            public class FunctionParameters
            {
                [JsonProperty("type")] public string Type;
                [JsonProperty("properties")] public Dictionary<string, Property> Properties;
                [JsonProperty("required")] public List<string> Required;

                [JsonProperty("additionalProperties")]
                public bool AdditionalProperties;

                /// <summary>
                /// Every property is marked required and extra properties are forbidden, which
                /// strict schemas need. With an empty dictionary, as for restart and call_human,
                /// the tool takes no arguments and required is an empty list.
                /// </summary>
                public FunctionParameters(Dictionary<string, Property> properties)
                {
                    Type = "object";
                    Required = properties.Keys.ToList();
                    Properties = properties;
                    AdditionalProperties = false;
                }

                public class Property
                {
                    [JsonProperty("type")] public string Type;

                    [JsonProperty("description")] public string Description;

                    public Property(string type, string description)
                    {
                        Type = type;
                        Description = description;
                    }
                }
            }
        }
    }
}
