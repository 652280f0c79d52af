// Stands in for the PlayFab SDK's error object: a plain stand-in written from this program's callers.
using System.Collections.Generic;
using System.Text;

namespace PlayFab
{
    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        public Dictionary<string, List<string>> ErrorDetails;
        public object CustomData;

        public string GenerateErrorReport()
        {
            var report = new StringBuilder();
            if (!string.IsNullOrEmpty(ApiEndpoint))
                report.Append(ApiEndpoint).Append(": ");
            // With no message this gives just the error code; the SDK's report then adds the HTTP
            // code and status.
            report.Append(string.IsNullOrEmpty(ErrorMessage) ? Error.ToString() : ErrorMessage);
            if (ErrorDetails != null)
            {
                foreach (var pair in ErrorDetails)
                    report.Append('\n').Append(pair.Key).Append(": ").Append(string.Join(", ", pair.Value));
            }
            return report.ToString();
        }

        public override string ToString() => $"{Error} ({HttpCode}) {GenerateErrorReport()}";
    }
}
