/*
 * Data-contract transfer object describing one chat conversation, with its identifiers,
 * participants, messages, meeting data, state and type flags. The Id, JournalId and Subject
 * setters turn null into an empty string and trim whitespace. Unread is computed from Messages
 * instead of being stored. ToString builds a one-line summary that lists each contact's SourceId.
 */
using CALBEREL.SoldeTor.Mvc.Dto.Contacts;
using CALBEREL.SoldeTor.Mvc.Dto.Meetings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations {

	[DataContract()]
	public class Conversation {

		public Conversation() {
			// DataContractSerializer skips constructors, so this Unknown default applies only to
			// instances created in code.
			Type = ConversationTypes.Unknown;
		}

		#region properties

		[DataMember()]
		public string ChatId { get; set; }

		[DataMember()]
		public Int64 XPConversationId { get; set; }

		[DataMember()]
		public string ConferenceDbGuid { get; set; }

		[DataMember()]
		public IEnumerable<Contact> Contacts { get; set; }

		[DataMember()]
		public Int32? CountParticipants { get; set; }

		[DataMember()]
		public Int32 Flags { get; set; }

		[DataMember()]
		public string Id {
			get { return this.id; }
			// For example, " 42 " is stored as "42" and null as "". A property that was never
			// assigned still returns null.
			set { this.id = (value ?? string.Empty).Trim(); }
		}
		string id;

		[DataMember()]
		public Boolean IsActiveModerator { get; set; }

		[DataMember()]
		public Boolean IsMeeting { get; set; }

		[DataMember()]
		public Boolean IsMUC { get; set; }

		[DataMember()]
		public string JournalId {
			get { return this.journalId; }
			set { this.journalId = (value ?? string.Empty).Trim(); }
		}
		string journalId;

		[DataMember()]
		public Meeting Meeting { get; set; }

		[DataMember()]
		public MeetingInfo MeetingInfo { get; set; }

		[DataMember()]
		public IEnumerable<ConversationMessageBase> Messages { get; set; }

		[DataMember()]
		/// <summary>
		/// Flag, indicating this conversation was newly added to the conversations list
		/// </summary>
		public Boolean New { get; set; }

		[DataMember()]
		/// <summary>
		/// The number of Active Moderators there are in the conversation.
		/// </summary>
		public Int32 NumberOfActiveModerators { get; set; }

		[DataMember()]
		public ConversationStates State { get; set; }

		[DataMember()]
		public string Subject {
			get { return this.subject; }
			set { this.subject = (value ?? string.Empty).Trim(); }
		}
		string subject;

		[DataMember()]
		public ConversationTypes Type { get; set; }

		[DataMember()]
		public Boolean Unread {
			get {
				if (this.Messages != null) {
					// True as soon as any message is marked unread. A null Messages list gives
					// false.
					return this.Messages.FirstOrDefault(m => m.Unread) != null;
				}
				return false;
			}
			// DataMember properties need a setter. Any value assigned here is dropped, so Unread
			// always reflects Messages.
			private set {}
		}

		[DataMember()]
		public Boolean IsAudioConference { get; set; }

		#endregion

		public override string ToString() {
			// A null Contacts list gives "[]". Contacts with SourceIds a and b end up as
			// "conversation.Contacts = [[a, b]]", because the format string adds a second pair of
			// brackets.
			var participants = "[" + string.Join(", ", this.Contacts?.Select(c => c.SourceId) ?? new string[0]) + "]";
			return " conversation.Id = [" + this.Id + "], conversation.Subject = [" + this.Subject + "]."
						   + ", conversation.Contacts = [" + participants + "]";
		}
	}
}
