/*
 * Wraps the "report-debriefing" language model so report questions get spoken replies. Init
 * fetches the model and seeds it with a system prompt and voice, and then Send or SendNoCallback
 * query it. Send reports through events, while SendNoCallback returns the result to its caller.
 */
using System;
using System.Threading;
using Core.ArtificialIntelligence;
using Core.Common;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.ReportViewer
{
	public class AiDebriefingProcessor
	{
		public delegate void FailureHandler(Exception exception);
		
		public event Action<LlmTtsDialog> OnSuccess;
		public event FailureHandler OnFailure;

		private readonly LargeLanguageModelProvider _llmProvider;
		private ApiLargeLanguageModel _llm;
		private CancellationTokenSource _cts;
		private VoiceConfig _assistantVoiceConfig;
		
		public AiDebriefingProcessor(LargeLanguageModelProvider llmProvider)
		{
			_llmProvider = llmProvider;
		}

		/// <summary>
		/// This must succeed before any send, because _llm and the voice config are only assigned
		/// here; on a provider error the exception is returned and the voice and prompt are not
		/// set.
		/// </summary>
		public Res Init(string systemPrompt, VoiceConfig assistantVoiceConfig)
		{
			if (_llmProvider.GetModel("report-debriefing").IsErr(out Exception exception, out _llm)) 
				return exception;
			
			_assistantVoiceConfig = assistantVoiceConfig;
			
			Debug.Log("[T] System prompt for report debriefing");
			Debug.Log(systemPrompt);
			
			_llm.AddSystemMessage(systemPrompt);
			
			return Res.Ok();
		}
		
		public async UniTask Send(string question)
		{
			// Requests cancellation of any earlier in-flight question before the new one starts.
			_cts?.Cancel();
			_cts = new CancellationTokenSource();

			var response = await _llm.SendTts(question, _assistantVoiceConfig, _cts.Token);
			
			if (response.IsErr(out Exception exception, out var str))
				OnFailure?.Invoke(exception);
			else
				OnSuccess?.Invoke(str);
		}
		
		/// <summary>
		/// Uses the caller's token and leaves _cts untouched, so it neither cancels Send nor is
		/// cancelled by it.
		/// </summary>
		public async UniTask<Res<LlmTtsDialog>> SendNoCallback(string question, CancellationToken cancellationToken) => 
			await _llm.SendTts(question, _assistantVoiceConfig, cancellationToken);

		public ApiLargeLanguageModel GetModel() => _llm;
	}
}
