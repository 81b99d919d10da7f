/*
 * Meeting operations on top of IRestManager: each call takes a meeting id and reports its outcome
 * through a success callback or an exception callback instead of a return value, so callers must
 * handle both paths.
 */
using System;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Net;

namespace CALBEREL.SoldeTor.Meetings {
	public interface IMeetingsManager : IRestManager {
	
		void GetMeeting(string id, Action<Conversation> onGetMeetingSucceeded, Action<Exception> onGetMeetingFailed);
		void GetMeetingState(string id, Action<Conversation> onGetMeetingStateSucceeded, Action<Exception> onGetMeetingStateFailed);
		void LeaveMeeting(string id, Action onLeaveMeetingSucceeded, Action<Exception> onLeaveMeetingFailed);
		void QuitMeeting(string id, Action onQuitMeetingSucceeded, Action<Exception> onQuitMeetingFailed);
	}
}
