// Stand-in for Unity's UnityWebRequest (the engine is not served by any registry): sends real HTTP requests with HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPOST = "POST";
		public const string kHttpVerbPUT = "PUT";
		public const string kHttpVerbDELETE = "DELETE";

		private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<string, string> _responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private UnityWebRequestAsyncOperation _operation;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = method;
		}

		public string url { get; set; }
		public Uri uri => string.IsNullOrEmpty(url) ? null : new Uri(url);
		public string method { get; set; }
		/// <summary>Seconds; 0 waits without limit.</summary>
		public int timeout { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError => responseCode >= 400;
		public bool isDone => _operation != null && _operation.isDone;
		/// <summary>
		/// Jumps from 0 to 1 on completion; Unity reports fractions as body data arrives.
		/// </summary>
		public float downloadProgress => isDone ? 1f : 0f;
		public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);

		public static UnityWebRequest Post(string uri, string postData)
		{
			return new UnityWebRequest(uri, kHttpVerbPOST)
			{
				uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData ?? string.Empty)) { contentType = "application/x-www-form-urlencoded" },
				downloadHandler = new DownloadHandlerBuffer()
			};
		}

		public static UnityWebRequest Put(string uri, string bodyData)
		{
			return new UnityWebRequest(uri, kHttpVerbPUT)
			{
				uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(bodyData ?? string.Empty)),
				downloadHandler = new DownloadHandlerBuffer()
			};
		}

		public void SetRequestHeader(string name, string value) => _requestHeaders[name] = value;

		public string GetResponseHeader(string name) => _responseHeaders.TryGetValue(name, out string value) ? value : null;

		/// <summary>Starts the request off the main thread; the operation is done when the answer (or the failure) is in.</summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// A second send is not refused here; Unity throws InvalidOperationException.
			_operation = new UnityWebRequestAsyncOperation(this);
			var message = new HttpRequestMessage(new HttpMethod(method), url);
			string contentType = null;
			_requestHeaders.TryGetValue("Content-Type", out contentType);
			if (uploadHandler != null && uploadHandler.data != null)
			{
				message.Content = new ByteArrayContent(uploadHandler.data);
				string type = contentType ?? uploadHandler.contentType;
				if (type != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
			}
			foreach (KeyValuePair<string, string> header in _requestHeaders)
			{
				if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
				message.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}

			var cancellation = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
			// Runs on a thread-pool thread, so the results are set off the main thread, unlike
			// Unity.
			Client.SendAsync(message, cancellation.Token).ContinueWith(task =>
			{
				try
				{
					HttpResponseMessage response = task.Result;
					responseCode = (long)response.StatusCode;
					foreach (var header in response.Headers) _responseHeaders[header.Key] = string.Join(",", header.Value);
					foreach (var header in response.Content.Headers) _responseHeaders[header.Key] = string.Join(",", header.Value);
					byte[] bytes = response.Content.ReadAsByteArrayAsync().Result;
					downloadHandler?.ReceiveData(bytes);
					if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
				}
				catch (Exception exception)
				{
					Exception cause = exception is AggregateException aggregate && aggregate.InnerException != null ? aggregate.InnerException : exception;
					isNetworkError = true;
					responseCode = 0;
					error = cause is System.Threading.Tasks.TaskCanceledException || cause is OperationCanceledException ? "Request timeout" : cause.Message;
				}
				finally
				{
					cancellation.Dispose();
					message.Dispose();
					_operation.Complete();
				}
			});
			return _operation;
		}

		/// <summary>
		/// Empty: the request runs on to completion, where Unity's Abort stops it.
		/// </summary>
		public void Abort() { }

		public void Dispose()
		{
			// Only drops the handlers; Unity also disposes them by default.
			uploadHandler = null;
			downloadHandler = null;
		}
	}
}
