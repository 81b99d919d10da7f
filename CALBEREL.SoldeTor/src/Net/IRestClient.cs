/*
 * Contract for a disposable REST client. Its Execute overloads take a URI and method, an optional
 * body, and success and failure callbacks, typed by T when the success callback receives data.
 * Overloads with a body take a retry value defaulting to 1, and those without one take
 * auto400Handling. Other flags choose client credentials, main-thread continuation and ignoring
 * 404.
 */
using System;

namespace CALBEREL.SoldeTor.Net {
	public interface IRestClient : IDisposable {
		void CancelAllRequests();
		void Execute(string apiUri, string apiMethod);
		void Execute(string apiUri, string apiMethod, object body);
		void Execute(string apiUri, string apiMethod, Action onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, bool auto400Handling = true);
		void Execute(string apiUri, string apiMethod, object body, Action onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, int retry = 1);
		void Execute<T>(string apiUri, string apiMethod, Action<T> onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, bool continueInMainThread = true, bool auto400Handling = true, bool ignore404 = false);
		void Execute<T>(string apiUri, string apiMethod, object body, Action<T> onExecuteSucceeded, Action<Exception> onExecuteFailed, bool includeClientCredentials = false, int retry = 1, bool continueInMainThread = true, bool ignore404 = false);
		void Init();
	}
}
