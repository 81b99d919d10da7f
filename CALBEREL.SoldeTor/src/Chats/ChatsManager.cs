using CALBEREL.Atlas.Web.ServerPush.Base;
using CALBEREL.SoldeTor.Base.ExtensionMethods;
using CALBEREL.SoldeTor.Localization;
using CALBEREL.SoldeTor.Logging;
using CALBEREL.SoldeTor.Mvc.Dto.Chats;
using CALBEREL.SoldeTor.Mvc.Dto.Conversations;
using CALBEREL.SoldeTor.Net;
using CALBEREL.SoldeTor.UI.Navigation;
using System;
using Xamarin.Forms;
using Conversation = CALBEREL.SoldeTor.Mvc.Dto.Conversations.Conversation;

namespace CALBEREL.SoldeTor.Chats
{
	/// <summary>
	/// Manager for accessing chat <see cref="Conversation"/>s.
	/// </summary>
	public class ChatsManager : RestManager, IChatsManager
	{
		/// <summary>
		/// Chat flag that marks a meeting.
		/// </summary>
		private const int MeetingFlag = 2;

		/// <summary>
		/// Created once by the static constructor and never replaced, so every caller of Instance
		/// shares the same manager and its RestClient.
		/// </summary>
		private static readonly IChatsManager instance;

		/// <summary>
		/// A static constructor makes the runtime build the instance exactly once, on first use of
		/// the type, without an explicit lock.
		/// </summary>
		static ChatsManager()
		{
			instance = new ChatsManager();
		}

		/// <summary>
		/// Private so that the singleton in Instance stays the only ChatsManager.
		/// </summary>
		private ChatsManager()
		{
		}

		/// <summary>
		/// Gets the singleton.
		/// </summary>
		public static IChatsManager Instance
		{
			get
			{
				return instance;
			}
		}

		#region IChatsManager members

		/// <see cref="IChatsManager.ChatExists"/>
		public void ChatExists(string id, Action<ChatExistsResponse> onChatExistsSucceeded, Action<Exception> onChatExistsFailed)
		{
			// The id is Base64-encoded before it is appended, so callers pass the raw chat id and
			// must not encode it themselves; a null id throws before any request is sent.
			RestClient.Execute(
				"api/chats/exists/" + id.ConvertToBase64(),
				"GET",
				(ChatExistsResponse chatExistsResponse) => onChatExistsSucceeded?.Invoke(chatExistsResponse),
				(exception) => onChatExistsFailed?.Invoke(exception),
				false,
				true);
		}

		/// <see cref="IChatsManager.ChatSessionId"/>
		public void ChatSessionId(string id, Action<ChatSessionIdResponse> onChatSessionIdSucceeded, Action<Exception> onChatSessionIdFailed)
		{
			// Same request pattern as ChatExists; only the route segment and the response type
			// differ.
			RestClient.Execute(
				"api/chats/sessionid/" + id.ConvertToBase64(),
				"GET",
				(ChatSessionIdResponse chatSessionIdResponse) => onChatSessionIdSucceeded?.Invoke(chatSessionIdResponse),
				(exception) => onChatSessionIdFailed?.Invoke(exception),
				false,
				true);
		}

		/// <see cref="IChatsManager.GetChatState"/>
		public void GetChatState(string id, Action<Conversation> onChatStateSucceeded, Action<Exception> onChatStateFailed)
		{
			// The response is deserialized as a Conversation, so a change of the server's state
			// payload must keep that shape.
			RestClient.Execute(
				"api/chats/getstate/" + id.ConvertToBase64(),
				"GET",
				(Conversation chatStateResponse) => onChatStateSucceeded?.Invoke(chatStateResponse),
				(exception) => onChatStateFailed?.Invoke(exception),
				false,
				true);
		}

		/// <see cref="IChatsManager.QuitGroupChat(string, int)"/>
		public void QuitGroupChat(string id, int flags)
		{
			// Create asynchronous code block that deactivates a chat group.
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Ask user if he really wants to deactivate the chat group.
				if (await NavigationManager.Instance.DisplayAlert(
					Texts.App,
					(flags & MeetingFlag) == MeetingFlag
						? Texts.QuitMeeting
						: Texts.QuitGroupChat,
					Texts.Quit,
					Texts.Cancel
					))
				{
					// Runs only after the user confirmed. The result alerts are dispatched to the
					// main thread again because the REST callbacks may arrive on another thread.
					QuitGroupChat(id, () => Device.BeginInvokeOnMainThread(async () =>
					{
						// Display an alert window to inform the user about a successfull deactivation of a chat group.
						await NavigationManager.Instance.DisplayAlert(
							Texts.App,
							(flags & MeetingFlag) == MeetingFlag
								? Texts.QuitMeetingSucceeded
								: Texts.QuitGroupChatSucceeded,
							Texts.OK);
					}),
					(exception) =>
					{
						// Log exception.
						LogUncategorized.Instance.Write(
							() => $"{nameof(ChatsManager)}.{nameof(QuitGroupChat)}: QuitGroupChat failed. id = [{id}]",
							exception);

						// Display an alert window to inform the user about a failed deactivation of the chat group.
						Device.BeginInvokeOnMainThread(async () =>
						{
							// The MeetingFlag bit picks meeting or group-chat wording, for example
							// flags 3 gives the meeting texts and flags 1 the group-chat texts.
							await NavigationManager.Instance.DisplayAlert(
								Texts.App,
								(flags & MeetingFlag) == MeetingFlag
									? Texts.QuitMeetingFailed
									: Texts.QuitGroupChatFailed,
								Texts.OK);
						});
					}); // Call. Quit chat group.
				} // If. Ask user if he really wants to deactivate the chat group.
			});
		}

		/// <summary>
		/// Quits the specified chat group.
		/// </summary>
		/// <param name="id">The chat group id.</param>
		/// <param name="onQuitGroupChatSucceeded">The callback function, which will be called when the quit has been successful.</param>
		/// <param name="onQuitGroupChatFailed">The callback function, which will be called when the quit has not been successful.</param>
		private void QuitGroupChat(string id, Action onQuitGroupChatSucceeded, Action<Exception> onQuitGroupChatFailed)
		{
			// Unlike the queries above this call omits the last argument, so it runs with the
			// RestClient default for that option.
			RestClient.Execute(
				$"api/chats/quitgroupchat/{id.ConvertToBase64()}",
				"GET",
				() => onQuitGroupChatSucceeded?.Invoke(),
				(exception) => onQuitGroupChatFailed?.Invoke(exception),
				false);
		}

		/// <see cref="IChatsManager.SetupMeeting"/>
		public void SetupMeeting(string id)
		{
			// Create asynchronous code block that sets up a meeting.
			Device.BeginInvokeOnMainThread(async () =>
			{
				// Ask user whether the he really wants to set up the meeting.
				if (await NavigationManager.Instance.DisplayAlert(
					Texts.App,
					Texts.SetupMeeting,
					Texts.SetupMeetingAccept,
					Texts.Cancel
					))
				{
					// A null result is treated as an error and falls through to the generic
					// failure text, because the early return needs a non-null NoError result.
					EventController.Instance.SendCommand(
						"SetupMeeting",
						id,
						(result) =>
						{
							// Exit callback function if the result reports no error.
							if (result != null && result.ResultType == ResultTypes.NoError)
							{
								return;
							}

							// Declare message.
							string message = null;

							// Specify message.
							switch (result?.ResultMessage)
							{
								// Only these two server messages get specific texts; any other
								// message, or a null result, shows SetupMeetingFailed.
								case "NoConference":
									message = Texts.SetupMeetingFailedNoConference;

									break;

								case "NoMeeting":
									message = Texts.SetupMeetingFailedNoMeeting;

									break;

								default:
									message = Texts.SetupMeetingFailed;

									break;
							}

							// Display an alert window to inform the user about a setup error.
							Device.BeginInvokeOnMainThread(async () =>
								await NavigationManager.Instance.DisplayAlert(
									Texts.App,
									message,
									Texts.OK));
						},
						(exception) =>
						{
							// Log exception.
							LogUncategorized.Instance.Write(
								() => $"{nameof(ChatsManager)}.{nameof(SetupMeeting)}: SetupMeeting failed. id = [{id}]",
								exception);

							// Display an alert window to inform the user about a setup error.
							Device.BeginInvokeOnMainThread(async () =>
								await NavigationManager.Instance.DisplayAlert(
									Texts.App,
									Texts.SetupMeetingFailed,
									Texts.OK));
						}); // Call. Send server command "SetupMeeting".
				} // If. Ask user whether the he really wants to set up the meeting.
			});
		}

		#endregion
	}
}
