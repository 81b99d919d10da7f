using CALBEREL.SoldeTor.Mvc.Dto.Chats;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Net;
using System;

namespace CALBEREL.SoldeTor.Chats
{
	/// <summary>
	/// Extends IDisposable, so implementations inherit a Dispose obligation alongside the REST
	/// behaviour.
	/// </summary>
	public interface IChatsManager : IRestManager, IDisposable
	{
		/// <summary>
		/// Checks whether the chat with the given id exists.
		/// </summary>
		/// <param name="id">Specifies id to check for.</param>
		/// <param name="onChatExistsSucceeded">The callback action, which will be called when the query has been successful.</param>
		/// <param name="onChatExistsFailed">The callback action, which will be called when the query has not been successful.</param>
		void ChatExists(string id, Action<ChatExistsResponse> onChatExistsSucceeded, Action<Exception> onChatExistsFailed);

		/// <summary>
		/// Requests the session id of the chat with the given id.
		/// </summary>
		/// <param name="id">Specifies id to get data for.</param>
		/// <param name="onChatSessionIdSucceeded">The callback action, which will be called when the query has been successful.</param>
		/// <param name="onChatSessionIdFailed">The callback action, which will be called when the query has not been successful.</param>
		void ChatSessionId(string id, Action<ChatSessionIdResponse> onChatSessionIdSucceeded, Action<Exception> onChatSessionIdFailed);

		/// <summary>
		/// Requests the state of the chat with the given id.
		/// </summary>
		/// <param name="id">Specifies the id to get a state for.</param>
		/// <param name="onChatStateSucceeded">The callback action, which will be called when the query has been successful.</param>
		/// <param name="onChatStateFailed">The callback action, which will be called when the query has not been successful.</param>
		void GetChatState(string id, Action<Conversation> onChatStateSucceeded, Action<Exception> onChatStateFailed);

		/// <summary>
		/// Quits the specified chat group.
		/// </summary>
		/// <param name="id">The chat group id.</param>
		/// <param name="flags">The chat flags.</param>
		void QuitGroupChat(string id, int flags);

		/// <summary>
		/// Sets up a meeting.
		/// </summary>
		/// <param name="id">Specifies the id of the meeting to set up.</param>
		void SetupMeeting(string id);
	}
}
