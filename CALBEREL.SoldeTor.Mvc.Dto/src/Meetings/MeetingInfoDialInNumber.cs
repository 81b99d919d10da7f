using System.Runtime.Serialization;

namespace CALBEREL.SoldeTor.Mvc.Dto.Meetings
{
	/// <summary>
	/// One dial-in number of a meeting and the language it is announced in.
	/// </summary>
	[DataContract]
	public class MeetingInfoDialInNumber
	{
		[DataMember]
		public string DialInNumber { get; set; }

		[DataMember]
		public string Language { get; set; }
	}
}
