/*
 * Base for REST managers: it holds a settable IRestClient and forwards initialization,
 * cancellation and disposal to it. It also defines two exception types for event subscription
 * outcomes.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace CALBEREL.SoldeTor.Net
{
    public class RestManager : IRestManager

    {

        #region Properties


        /// <summary>
        /// Nothing here assigns it; each forwarding method throws NullReferenceException while it
        /// is still null.
        /// </summary>
        public IRestClient RestClient { get; set; }


        #endregion

        #region Public Methods


        public void CancelAllRequests()
        {
            RestClient.CancelAllRequests();
        }

        public void Dispose()
        {
            RestClient.Dispose();
        }

        public void Init()
        {
            this.RestClient.Init();
        }


        #endregion
    }

    public class SubscribeEventsFailedException : Exception
    {
        public SubscribeEventsFailedException(string message)
            : base(message)
        {
        }
    }

    public class SubscribeEventsSucceededWithWrongResultException : Exception
    {
        public SubscribeEventsSucceededWithWrongResultException(string message)
            : base(message)
        {
        }
    }
}
