/*
 * Sends text requests to the "report-scroll" language model after Init seeds it with a system
 * prompt, and delivers plain-text replies through events. Only the latest request counts: each
 * Send cancels the one before it and discards that request's reply.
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
    public class AiDebriefingReportScroller
    {
	    public delegate void SuccessHandler(string response);
	    public delegate void FailureHandler(Exception exception);
	    
	    public event SuccessHandler OnSuccess;
	    public event FailureHandler OnFailure;
	    
	    private readonly LargeLanguageModelProvider _llmProvider;
	    private ApiLargeLanguageModel _llm;
	    private CancellationTokenSource _cts;
	    
	    public AiDebriefingReportScroller(LargeLanguageModelProvider llmProvider) => _llmProvider = llmProvider;

	    /// <summary>
	    /// Returns the provider's exception if the model can't be obtained; Send relies on this
	    /// having succeeded, since _llm is only assigned here.
	    /// </summary>
	    public Res Init(string systemPrompt)
	    {
		    if (_llmProvider.GetModel("report-scroll").IsErr(out Exception exception, out _llm)) 
			    return exception;

		    Debug.Log("[T] System prompt for report scroller");
		    Debug.Log(systemPrompt);
		    
		    _llm.AddSystemMessage(systemPrompt);
		    
		    return Res.Ok();
	    }

	    public async UniTask Send(string request)
	    {
		    _cts?.Cancel();
		    _cts = new CancellationTokenSource();
		    var token = _cts.Token;

		    // Results come back through OnSuccess or OnFailure rather than as a return value, and
		    // exactly one of them fires per call unless a newer call supersedes it.
		    var response = await _llm.Send(request, token);
		    
		    // A newer Send cancels this call's source, so a reply that arrives afterwards is
		    // dropped here; without this check a stale answer could reach the handlers after a
		    // newer one.
		    if (token.IsCancellationRequested)
			    return;
		    
		    if (response.IsErr(out Exception exception, out string str))
			    OnFailure?.Invoke(exception);
		    else
			    OnSuccess?.Invoke(str);
	    }
	    
	    public ApiLargeLanguageModel GetModel() => _llm;
    }
}
