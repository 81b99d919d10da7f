/*
 * Base for disposable managers that hold a settable IRestClient, with Init and CancelAllRequests.
 */
using System;
using CALBEREL.SoldeTor.Logging;

namespace CALBEREL.SoldeTor.Net {
	public interface IRestManager : IDisposable {
		IRestClient RestClient { get; set; }
		void CancelAllRequests();
		void Init();
	}
}
