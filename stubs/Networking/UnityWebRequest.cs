// Stand-in for Unity's web requests (UnityEngine.Networking: UnityWebRequest, its async operation, upload and download
// handlers) on the BCL's HttpClient, for http(s) and file:// URLs. The request runs on a background task; isDone flips
// when it is complete (coroutines waiting on the async operation poll isDone). Errors read as Unity's: a failed DNS
// look-up "Cannot resolve destination host", a refused connection "Cannot connect to destination host" (both
// isNetworkError), an HTTP status >= 400 "HTTP/1.1 400 Bad Request" (isHttpError, the body kept in downloadHandler).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _done;
        private long _received;
        private long _expected = -1;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        public string url { get; set; }
        public string method { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get { return _done; } }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public float downloadProgress
        {
            get
            {
                if (_done)
                    return 1f;
                long expected = Interlocked.Read(ref _expected);
                return expected > 0 ? (float)Interlocked.Read(ref _received) / expected : 0f;
            }
        }

        public void SetRequestHeader(string name, string value)
        {
            // Accepts any name and value at any time. Unity refuses headers that it sets itself,
            // such as Content-Length, Host or Transfer-Encoding, and throws
            // InvalidOperationException when a header is set after the request has been sent.
            _headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its parameters cannot be changed");
            _operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Run);
            return _operation;
        }

        public void Dispose()
        {
            _cancel.Cancel();
            uploadHandler?.Dispose();
            downloadHandler?.Dispose();
        }

        private async Task Run()
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                    await ReadFile(uri.LocalPath);
                else
                    await Send(uri);
            }
            catch (HttpRequestException e)
            {
                Fail(e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host"
                    : e.HttpRequestError == HttpRequestError.ConnectionError ? "Cannot connect to destination host"
                    : e.HttpRequestError == HttpRequestError.SecureConnectionError ? "Unable to complete SSL connection"
                    : "Unknown Error");
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException || e is UnauthorizedAccessException)
            {
                Fail("Cannot connect to destination host");
            }
            catch (OperationCanceledException)
            {
                Fail("Request aborted");
            }
            catch (UriFormatException)
            {
                Fail("Malformed URL");
            }
            finally
            {
                _done = true;
            }
        }

        private async Task ReadFile(string path)
        {
            byte[] bytes = await File.ReadAllBytesAsync(path, _cancel.Token);
            downloadHandler?.Receive(bytes);
            responseCode = 200;
        }

        private async Task Send(Uri uri)
        {
            using (var request = new HttpRequestMessage(new HttpMethod(method), uri))
            {
                if (uploadHandler != null && uploadHandler.data != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data);
                    string contentType;
                    if (!_headers.TryGetValue("Content-Type", out contentType))
                        contentType = uploadHandler.contentType;
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                }
                foreach (var header in _headers)
                {
                    if (!header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                using (var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, _cancel.Token))
                {
                    Interlocked.Exchange(ref _expected, response.Content.Headers.ContentLength ?? -1);
                    var body = new MemoryStream();
                    using (var stream = await response.Content.ReadAsStreamAsync(_cancel.Token))
                    {
                        var buffer = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
                        {
                            body.Write(buffer, 0, n);
                            Interlocked.Add(ref _received, n);
                        }
                    }
                    downloadHandler?.Receive(body.ToArray());
                    responseCode = (long)response.StatusCode;
                    if (responseCode >= 400)
                    {
                        isHttpError = true;
                        error = string.Format("HTTP/1.1 {0} {1}", responseCode, response.ReasonPhrase);
                    }
                }
            }
        }

        private void Fail(string message)
        {
            isNetworkError = true;
            error = message;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }

        public override bool isDone { get { return webRequest.isDone; } }

        public override float progress { get { return webRequest.downloadProgress; } }
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; } = "application/octet-stream";

        public void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }

        public string text { get { return data == null ? string.Empty : Encoding.UTF8.GetString(data); } }

        internal void Receive(byte[] bytes)
        {
            data = bytes;
        }

        public void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
