// Stand-in for UnityEngine.Networking.UnityWebRequest: a plain stand-in written from this program's callers.
// The request is made for real (HttpClient for http/https, the disk for file:// and rooted paths) on a
// worker task; its outcome is applied and the operation completed on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        /// <summary>
        /// This stub always follows up to 32 redirects, whatever redirectLimit says; Unity halts
        /// once redirectLimit is passed, and 0 turns redirects off.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true, MaxAutomaticRedirections = 32 })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> _responseHeaders;
        private string _url;
        private CancellationTokenSource _cts;
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _aborted;
        private long _received, _expected = -1;
        private bool _disposed;

        public UnityWebRequest() : this((string)null, kHttpVerbGET) { }
        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }
        public UnityWebRequest(Uri uri) : this(uri?.OriginalString, kHttpVerbGET) { }
        public UnityWebRequest(Uri uri, string method) : this(uri?.OriginalString, method) { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method ?? kHttpVerbGET;
            timeout = 0;
            redirectLimit = 32;
            disposeDownloadHandlerOnDispose = true;
            disposeUploadHandlerOnDispose = true;
            disposeCertificateHandlerOnDispose = true;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url
        {
            get { return _url; }
            set { _url = MakeUrl(value); }
        }

        public string method { get; set; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; }
        /// <summary>
        /// useHttpContinue starts false in this stub; in Unity it defaults to true and adds an
        /// Expect: 100-Continue header.
        /// </summary>
        public bool useHttpContinue { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        /// <summary>
        /// In this stub certificateHandler is only kept for disposal and is never asked to
        /// validate; Unity calls its ValidateCertificate for https requests.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; }
        public bool disposeUploadHandlerOnDispose { get; set; }
        public bool disposeCertificateHandlerOnDispose { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isModifiable { get { return _operation == null; } }
        public ulong uploadedBytes { get; private set; }

        public float downloadProgress
        {
            get
            {
                if (isDone) return 1f;
                if (_operation == null) return -1f;
                long expected = Interlocked.Read(ref _expected);
                return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref _received) / expected) : 0f;
            }
        }

        /// <summary>
        /// In this stub upload progress stays 0 until the response arrives and then jumps to 1;
        /// Unity reports it as the body is sent.
        /// </summary>
        public float uploadProgress { get { return isDone || uploadedBytes > 0 ? 1f : _operation == null ? -1f : 0f; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            if (!isModifiable) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            _requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) { return _requestHeaders.TryGetValue(name, out var v) ? v : null; }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return _responseHeaders == null ? null : new Dictionary<string, string>(_responseHeaders, StringComparer.OrdinalIgnoreCase);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            _operation = new UnityWebRequestAsyncOperation(this);
            _cts = new CancellationTokenSource();
            var context = PlayerLoopRunner.MainThreadContext;
            var token = _cts.Token;
            Task.Run(() => Perform(token)).ContinueWith(t =>
            {
                var outcome = t.IsFaulted ? Outcome.Fail(Result.ConnectionError, "Generic/unknown HTTP error") : t.Result;
                if (context != null) context.Post(_ => Finish(outcome), null);
                else Finish(outcome);
            }, TaskScheduler.Default);
            return _operation;
        }

        public void Abort()
        {
            if (_operation == null || isDone) return;
            _aborted = true;
            try { _cts?.Cancel(); } catch (ObjectDisposedException) { }
        }

        public void Dispose()
        {
            if (_disposed) return;
            Abort();
            _disposed = true;
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        private sealed class Outcome
        {
            public Result Result = Result.Success;
            public string Error;
            public long Code;
            public Dictionary<string, string> Headers;

            public static Outcome Fail(Result result, string error, long code = 0)
            {
                return new Outcome { Result = result, Error = error, Code = code };
            }
        }

        private void Finish(Outcome outcome)
        {
            if (isDone) return;
            responseCode = outcome.Code;
            _responseHeaders = outcome.Headers;
            result = outcome.Result;
            error = outcome.Error;
            if (_aborted)
            {
                result = Result.ConnectionError;
                error = "Request aborted";
                (downloadHandler as DownloadHandlerFile)?.Abort();
            }
            else if (downloadHandler != null && result != Result.ConnectionError)
            {
                try
                {
                    downloadHandler.Complete();
                }
                catch (Exception e)
                {
                    downloadHandler.error = e.Message;
                    if (result == Result.Success)
                    {
                        result = Result.DataProcessingError;
                        error = e.Message;
                    }
                }
            }
            isDone = true;
            _cts?.Dispose();
            _cts = null;
            _operation.Complete();
        }

        private async Task<Outcome> Perform(CancellationToken token)
        {
            if (string.IsNullOrEmpty(_url) || !Uri.TryCreate(_url, UriKind.Absolute, out var target)) return Outcome.Fail(Result.ConnectionError, "Malformed URL");
            if (target.IsFile) return ReadFile(target);
            if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps) return Outcome.Fail(Result.ConnectionError, "Unsupported Protocol");
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(token);
            if (timeout > 0) timeoutCts.CancelAfter(TimeSpan.FromSeconds(timeout));
            try
            {
                var response = await Client.SendAsync(BuildMessage(target), HttpCompletionOption.ResponseHeadersRead, timeoutCts.Token);
                using (response)
                {
                    uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
                    var outcome = new Outcome { Code = (int)response.StatusCode, Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) outcome.Headers[h.Key] = string.Join(", ", h.Value);
                    if (outcome.Code >= 400)
                    {
                        outcome.Result = Result.ProtocolError;
                        outcome.Error = "HTTP/1.1 " + outcome.Code + " " + ReasonPhrase((int)outcome.Code, response.ReasonPhrase);
                    }
                    if (response.Content.Headers.ContentLength is long length)
                    {
                        Interlocked.Exchange(ref _expected, length);
                        downloadHandler?.ReceiveLength((ulong)length);
                    }
                    if (method != kHttpVerbHEAD)
                    {
                        using var body = await response.Content.ReadAsStreamAsync(timeoutCts.Token);
                        if (!await Pump(body, timeoutCts.Token)) return Outcome.Fail(Result.DataProcessingError, "Unable to write data", outcome.Code);
                    }
                    return outcome;
                }
            }
            catch (OperationCanceledException)
            {
                return token.IsCancellationRequested ? Outcome.Fail(Result.ConnectionError, "Request aborted") : Outcome.Fail(Result.ConnectionError, "Request timeout");
            }
            catch (HttpRequestException e)
            {
                var inner = e.InnerException as System.Net.Sockets.SocketException;
                if (inner != null && (inner.SocketErrorCode == System.Net.Sockets.SocketError.HostNotFound || inner.SocketErrorCode == System.Net.Sockets.SocketError.TryAgain || inner.SocketErrorCode == System.Net.Sockets.SocketError.NoData))
                    return Outcome.Fail(Result.ConnectionError, "Cannot resolve destination host");
                if (e.InnerException is System.Security.Authentication.AuthenticationException) return Outcome.Fail(Result.ConnectionError, "Unable to complete SSL connection");
                return Outcome.Fail(Result.ConnectionError, "Cannot connect to destination host");
            }
            catch (IOException)
            {
                return Outcome.Fail(Result.ConnectionError, "Unable to read data");
            }
        }

        private HttpRequestMessage BuildMessage(Uri target)
        {
            var message = new HttpRequestMessage(new HttpMethod(method), target);
            var body = uploadHandler?.data;
            if (body != null)
            {
                message.Content = new ByteArrayContent(body);
                var type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
            }
            foreach (var h in _requestHeaders)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            if (useHttpContinue) message.Headers.ExpectContinue = true;
            return message;
        }

        private async Task<bool> Pump(Stream body, CancellationToken token)
        {
            var buffer = new byte[81920];
            int n;
            while ((n = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                Interlocked.Add(ref _received, n);
                long expected = Interlocked.Read(ref _expected);
                if (expected > 0) _operation.progress = Math.Min(1f, (float)Interlocked.Read(ref _received) / expected);
                if (downloadHandler != null && !downloadHandler.Receive(buffer, n)) return false;
            }
            return true;
        }

        private Outcome ReadFile(Uri target)
        {
            var path = target.LocalPath;
            if (!File.Exists(path)) return Outcome.Fail(Result.ConnectionError, "Cannot connect to destination host");
            try
            {
                var bytes = File.ReadAllBytes(path);
                Interlocked.Exchange(ref _expected, bytes.Length);
                Interlocked.Exchange(ref _received, bytes.Length);
                if (downloadHandler != null && method != kHttpVerbHEAD)
                {
                    downloadHandler.ReceiveLength((ulong)bytes.Length);
                    if (bytes.Length > 0 && !downloadHandler.Receive(bytes, bytes.Length)) return Outcome.Fail(Result.DataProcessingError, "Unable to write data");
                }
                return new Outcome();
            }
            catch (IOException)
            {
                return Outcome.Fail(Result.ConnectionError, "Unable to read data");
            }
            catch (UnauthorizedAccessException)
            {
                return Outcome.Fail(Result.ConnectionError, "Access denied");
            }
        }

        // A rooted local path becomes a file URI; a URL with no scheme is taken as http.
        private static string MakeUrl(string value)
        {
            if (string.IsNullOrEmpty(value)) return value;
            if (value.StartsWith("//")) return "http:" + value;
            if (Path.IsPathRooted(value) && !value.Contains("://")) return new Uri(Path.GetFullPath(value)).AbsoluteUri;
            if (!value.Contains("://") && !value.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) return "http://" + value;
            return value;
        }

        private static string ReasonPhrase(int code, string fallback)
        {
            return code switch
            {
                400 => "Bad Request", 401 => "Unauthorized", 403 => "Forbidden", 404 => "Not Found", 405 => "Method Not Allowed",
                408 => "Request Timeout", 409 => "Conflict", 422 => "Unprocessable Entity", 429 => "Too Many Requests",
                500 => "Internal Server Error", 502 => "Bad Gateway", 503 => "Service Unavailable", 504 => "Gateway Timeout",
                _ => string.IsNullOrEmpty(fallback) ? "Unknown Error" : fallback,
            };
        }
    }
}
