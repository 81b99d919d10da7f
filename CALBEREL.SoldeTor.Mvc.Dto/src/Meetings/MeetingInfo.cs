/*
 * Serializable data contract for meeting information, with no members.
 */
using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Meetings
{
	[DataContract]
	public class MeetingInfo
	{
	}
}
