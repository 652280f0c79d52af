// Stand-in for UniTask's UnityWebRequestException: a plain stand-in written from this program's
// callers. Thrown when an awaited web request ends with a result other than Success.
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public class UnityWebRequestException : Exception
    {
        private string _message;

        public UnityWebRequestException(UnityWebRequest unityWebRequest)
        {
            UnityWebRequest = unityWebRequest;
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
            Result = unityWebRequest.result;
            try
            {
                Text = unityWebRequest.downloadHandler?.text;
            }
            catch (Exception)
            {
                Text = null;
            }
            ResponseHeaders = unityWebRequest.GetResponseHeaders();
        }

        public UnityWebRequest UnityWebRequest { get; }

        public UnityWebRequest.Result Result { get; }

        public string Error { get; }

        public string Text { get; }

        public long ResponseCode { get; }

        public Dictionary<string, string> ResponseHeaders { get; }

        // The error, followed by the response body when there is one.
        public override string Message =>
            _message ??= string.IsNullOrEmpty(Text) ? Error : Error + Environment.NewLine + Text;
    }
}
