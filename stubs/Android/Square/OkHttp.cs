// Stand-in for Square.OkHttp3 and Square.OkIO: HTTP calls made with .NET's HttpClient, request bodies streamed through an OkIO-style buffer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Square.OkIO
{
	public sealed class Buffer : Java.Lang.Object
	{
		internal readonly MemoryStream bytes = new MemoryStream();
		public long Size => bytes.Length;
	}

	public interface ISource : IDisposable
	{
		long Read(Buffer sink, long byteCount);
	}

	public interface IBufferedSink : IDisposable
	{
		Buffer GetBuffer();
		Buffer Buffer { get; }
		void Flush();
		IBufferedSink Write(byte[] source);
	}

	public static class OkIO
	{
		public static ISource Source(Java.IO.File file) => new FileSource(File.OpenRead(file.AbsolutePath));
		public static ISource Source(Stream stream) => new FileSource(stream);

		sealed class FileSource : Java.Lang.Object, ISource
		{
			readonly Stream stream;
			public FileSource(Stream stream) { this.stream = stream; }
			public long Read(Buffer sink, long byteCount)
			{
				var chunk = new byte[byteCount];
				var read = stream.Read(chunk, 0, chunk.Length);
				if (read <= 0) return -1;
				sink.bytes.Write(chunk, 0, read);
				return read;
			}
			protected override void Dispose(bool disposing) { if (disposing) stream.Dispose(); }
		}
	}

	internal sealed class StreamSink : Java.Lang.Object, IBufferedSink
	{
		readonly Stream target;
		public StreamSink(Stream target) { this.target = target; }
		public Buffer Buffer { get; } = new Buffer();
		public Buffer GetBuffer() => Buffer;
		public IBufferedSink Write(byte[] source) { Buffer.bytes.Write(source, 0, source.Length); return this; }
		public void Flush()
		{
			Buffer.bytes.Position = 0;
			Buffer.bytes.CopyTo(target);
			Buffer.bytes.SetLength(0);
			target.Flush();
		}
	}
}

namespace Square.OkHttp3
{
	public sealed class MediaType : Java.Lang.Object
	{
		MediaType(string text) { Text = text; }
		public string Text { get; }
		/// <summary>
		/// Accepts any non-null text unchecked, and Get accepts any text. OkHttp's parse returns
		/// null for malformed text, and its get throws on malformed text.
		/// </summary>
		public static MediaType Parse(string text) => text == null ? null : new MediaType(text);
		public static MediaType Get(string text) => new MediaType(text);
		public override string ToString() => Text;
	}

	public abstract class RequestBody : Java.Lang.Object
	{
		public abstract MediaType ContentType();
		public virtual long ContentLength() => -1;
		public abstract void WriteTo(Square.OkIO.IBufferedSink sink);

		/// <summary>
		/// Always encodes as UTF-8 and keeps the media type as given. OkHttp uses the charset named
		/// in the type, or adds charset=utf-8 when the type names none.
		/// </summary>
		public static RequestBody Create(MediaType contentType, string content) => new BytesBody(contentType, System.Text.Encoding.UTF8.GetBytes(content ?? string.Empty));
		public static RequestBody Create(MediaType contentType, byte[] content) => new BytesBody(contentType, content);
		public static RequestBody Create(string content, MediaType contentType) => Create(contentType, content);

		sealed class BytesBody : RequestBody
		{
			readonly MediaType type; readonly byte[] bytes;
			public BytesBody(MediaType type, byte[] bytes) { this.type = type; this.bytes = bytes; }
			public override MediaType ContentType() => type;
			public override long ContentLength() => bytes.Length;
			public override void WriteTo(Square.OkIO.IBufferedSink sink) { sink.Write(bytes); sink.Flush(); }
		}

		/// <summary>The body as .NET HTTP content: WriteTo streams into the request.</summary>
		internal HttpContent ToContent() => new BodyContent(this);

		sealed class BodyContent : HttpContent
		{
			readonly RequestBody body;
			public BodyContent(RequestBody body)
			{
				this.body = body;
				var type = body.ContentType();
				if (type != null) Headers.TryAddWithoutValidation("Content-Type", type.Text);
			}
			protected override Task SerializeToStreamAsync(Stream stream, TransportContext context) => Task.Run(() => body.WriteTo(new Square.OkIO.StreamSink(stream)));
			// A synchronous call (Execute) sends the body synchronously.
			protected override void SerializeToStream(Stream stream, TransportContext context, System.Threading.CancellationToken cancellationToken) => body.WriteTo(new Square.OkIO.StreamSink(stream));
			protected override bool TryComputeLength(out long length) { length = body.ContentLength(); return length >= 0; }
		}
	}

	public sealed class Request : Java.Lang.Object
	{
		Request() { }
		public string Url { get; private set; }
		public string Method { get; private set; } = "GET";
		public RequestBody Body { get; private set; }
		internal List<(string name, string value)> HeaderList { get; } = new List<(string, string)>();
		public string Header(string name) => HeaderList.LastOrDefault(h => string.Equals(h.name, name, StringComparison.OrdinalIgnoreCase)).value;

		public sealed class Builder : Java.Lang.Object
		{
			readonly Request request = new Request();
			/// <summary>
			/// Stores the text without parsing it. OkHttp's builder throws on a malformed URL here.
			/// </summary>
			public Builder Url(string url) { request.Url = url; return this; }
			public Builder Header(string name, string value) { request.HeaderList.RemoveAll(h => string.Equals(h.name, name, StringComparison.OrdinalIgnoreCase)); request.HeaderList.Add((name, value)); return this; }
			public Builder AddHeader(string name, string value) { request.HeaderList.Add((name, value)); return this; }
			public Builder Get() { request.Method = "GET"; request.Body = null; return this; }
			public Builder Post(RequestBody body) { request.Method = "POST"; request.Body = body; return this; }
			public Builder Put(RequestBody body) { request.Method = "PUT"; request.Body = body; return this; }
			public Builder Delete() { request.Method = "DELETE"; return this; }
			public Request Build() => request.Url == null ? throw new Java.Lang.IllegalStateException("url == null") : request;
		}
	}

	public sealed class ResponseBody : Java.Lang.Object
	{
		readonly byte[] bytes;
		internal ResponseBody(byte[] bytes) { this.bytes = bytes; }
		/// <summary>
		/// Always decodes as UTF-8 and can be read any number of times. OkHttp's body uses the
		/// response charset and can be consumed only once.
		/// </summary>
		public string String() => System.Text.Encoding.UTF8.GetString(bytes);
		public byte[] Bytes() => bytes;
		public Stream ByteStream() => new MemoryStream(bytes);
	}

	public sealed class Response : Java.Lang.Object
	{
		readonly int code; readonly string message; readonly Dictionary<string, List<string>> headers; readonly ResponseBody body;
		internal Response(Request request, int code, string message, Dictionary<string, List<string>> headers, byte[] body) { Request = request; this.code = code; this.message = message; this.headers = headers; this.body = new ResponseBody(body); }
		public Request Request { get; }
		public int Code() => code;
		public string Message() => message;
		public bool IsSuccessful => code >= 200 && code < 300;
		public ResponseBody Body() => body;
		public IList<string> Headers(string name) => headers.TryGetValue(name, out var v) ? v : new List<string>();
		public string Header(string name) => headers.TryGetValue(name, out var v) ? v.LastOrDefault() : null;
	}

	public interface ICall
	{
		Request Request();
		Response Execute();
		void Enqueue(ICallback responseCallback);
		void Cancel();
		bool IsCanceled { get; }
	}

	public interface ICallback
	{
		void OnFailure(ICall call, Java.IO.IOException e);
		void OnResponse(ICall call, Response response);
	}

	public static class CallExtensions
	{
		public static Task<Response> ExecuteAsync(this ICall call) => Task.Run(call.Execute);

		public static void Enqueue(this ICall call, Action<ICall, Response> onResponse, Action<ICall, Java.IO.IOException> onFailure) => call.Enqueue(new ActionCallback(onResponse, onFailure));

		sealed class ActionCallback : Java.Lang.Object, ICallback
		{
			readonly Action<ICall, Response> onResponse; readonly Action<ICall, Java.IO.IOException> onFailure;
			public ActionCallback(Action<ICall, Response> onResponse, Action<ICall, Java.IO.IOException> onFailure) { this.onResponse = onResponse; this.onFailure = onFailure; }
			public void OnFailure(ICall call, Java.IO.IOException e) => onFailure?.Invoke(call, e);
			public void OnResponse(ICall call, Response response) => onResponse?.Invoke(call, response);
		}
	}

	public class OkHttpClient : Java.Lang.Object
	{
		static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true });
		public ICall NewCall(Request request) => new Call(request);

		sealed class Call : Java.Lang.Object, ICall
		{
			readonly Request request;
			readonly System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource();
			public Call(Request request) { this.request = request; }
			public bool IsCanceled => cancel.IsCancellationRequested;
			public void Cancel() => cancel.Cancel();
			Request ICall.Request() => request;

			/// <summary>
			/// Each call sends the request again. OkHttp throws IllegalStateException when a call
			/// is executed a second time.
			/// </summary>
			public Response Execute()
			{
				try
				{
					using var message = new HttpRequestMessage(new HttpMethod(request.Method), request.Url);
					if (request.Body != null) message.Content = request.Body.ToContent();
					foreach (var (name, value) in request.HeaderList)
						if (!message.Headers.TryAddWithoutValidation(name, value) && message.Content != null)
						{
							message.Content.Headers.Remove(name);
							message.Content.Headers.TryAddWithoutValidation(name, value);
						}
					using var response = http.Send(message, cancel.Token);
					var headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
					foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = h.Value.ToList();
					using var ms = new MemoryStream();
					response.Content.ReadAsStream().CopyTo(ms);
					return new Response(request, (int)response.StatusCode, response.ReasonPhrase, headers, ms.ToArray());
				}
				catch (Exception e) when (!(e is Java.IO.IOException))
				{
					throw new Java.IO.IOException(e.Message);
				}
			}

			public void Enqueue(ICallback responseCallback)
			{
				Task.Run(() =>
				{
					Response response;
					try { response = Execute(); }
					catch (Java.IO.IOException e) { responseCallback.OnFailure(this, e); return; }
					responseCallback.OnResponse(this, response);
				});
			}
		}
	}
}
