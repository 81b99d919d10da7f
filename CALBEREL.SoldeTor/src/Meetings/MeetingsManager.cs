/*
 * Client for the meeting REST endpoints, used through the single Instance. Each call
 * base64-encodes the meeting id into the URL path, issues a GET through the inherited RestClient,
 * and hands the result or exception to the caller's callbacks. Either callback may be null, in
 * which case that outcome is dropped. Nothing is returned directly; results arrive only through
 * the callbacks.
 */
using System;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Net;
using Conversation = CALBEREL.SoldeTor.Mvc.Dto.Conversations.Conversation;

namespace CALBEREL.SoldeTor.Meetings
{
    public class MeetingsManager : RestManager, IMeetingsManager
    {
        private static readonly IMeetingsManager instance;

        static MeetingsManager()
        {
            instance = new MeetingsManager();
        }

        private MeetingsManager()
        {
        }

        /// <summary>
        /// The constructor leaves RestClient unset, so it must be assigned before any request,
        /// since every method dereferences it.
        /// </summary>
        public static IMeetingsManager Instance => instance;



        public void GetMeeting(string id, Action<Conversation> onGetMeetingSucceeded, Action<Exception> onGetMeetingFailed)
        {
            // Passes ignore404: true, unlike the leave and quit calls, and auto400Handling: false
            // like all four methods; what these flags change is decided inside RestClient.
            RestClient.Execute<Conversation>(
                $"api/meetings/get/{id.ConvertToBase64()}", "GET",
                (getMeetingResponse) =>
                {
                    onGetMeetingSucceeded?.Invoke(getMeetingResponse);
                },
                (exception) =>
                {
                    onGetMeetingFailed?.Invoke(exception);
                }, auto400Handling: false, ignore404: true);
        }
        public void GetMeetingState(string id, Action<Conversation> onGetMeetingStateSucceeded, Action<Exception> onGetMeetingStateFailed)
        {
            // Same shape as GetMeeting, but it calls the getstate endpoint and expects the same
            // Conversation result type.
            RestClient.Execute<Conversation>(
                $"api/meetings/getstate/{id.ConvertToBase64()}", "GET",
                (getMeetingResponse) =>
                {
                    onGetMeetingStateSucceeded?.Invoke(getMeetingResponse);
                },
                (exception) =>
                {
                    onGetMeetingStateFailed?.Invoke(exception);
                }, auto400Handling: false, ignore404: true);
        }

        public void LeaveMeeting(string id, Action onLeaveMeetingSucceeded, Action<Exception> onLeaveMeetingFailed)
        {
            // Uses the non-generic Execute, so success carries no body, only a completion signal.
            RestClient.Execute(
                $"api/meetings/leave/{id.ConvertToBase64()}", "GET",
                () =>
                {
                    onLeaveMeetingSucceeded?.Invoke();
                },
                (exception) =>
                {
                    onLeaveMeetingFailed?.Invoke(exception);
                }, auto400Handling: false
            );
        }
        public void QuitMeeting(string id, Action onQuitMeetingSucceeded, Action<Exception> onQuitMeetingFailed)
        {
            RestClient.Execute(
                $"api/meetings/quit/{id.ConvertToBase64()}", "GET",
                () =>
                {
                    onQuitMeetingSucceeded?.Invoke();
                },
                (exception) =>
                {
                    onQuitMeetingFailed?.Invoke(exception);
                }, auto400Handling: false
            );
        }
    }
}
