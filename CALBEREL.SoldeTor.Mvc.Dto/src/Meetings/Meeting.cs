/*
 * Serializable data contract that carries a moderator flag and a moderator count for a meeting.
 */
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Meetings
{
	[DataContract]
	public class Meeting
	{
		[DataMember]
		public bool IsActiveModerator { get; set; }

		[DataMember]
		public int NumberOfActiveModerators { get; set; }
	}
}
