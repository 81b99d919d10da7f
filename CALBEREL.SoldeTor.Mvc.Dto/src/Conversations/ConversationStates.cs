/*
 * Numbers call-journal states with explicit values grouped by range, so adding a member does not
 * shift any existing value. Unknown is 0, which is also what an unset field holds.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Conversations
{
    public enum ConversationStates
    {
        /// <summary>
        /// Incalls
        /// </summary>

        Unknown = 0,

        /// <summary>
        /// Incoming call codes sit in the range 1 to 26. Plain calls use 1 and 2, the From variants
        /// use 10 to 16, and the To variants use 20 to 26.
        /// </summary>
        Incall_Connect = 1,
        Incall_NoConnect = 2,

        Incall_RedirectFrom_Connect = 10,
        Incall_RedirectFrom_NoConnect = 11,

        Incall_PickupFrom_Connect = 12,

        Incall_TransferFrom_Connect = 13,
        Incall_TransferFrom_NoConnect = 14,
        Incall_ForwardFrom_Connect = 15,
        Incall_ForwardFrom_NoConnect = 16,

        Incall_NoConnect_RedirectTo = 20,
        Incall_NoConnect_RedirectTo_Missed = 21,

        Incall_NoConnect_PickupTo = 22,

        Incall_Connect_TransferTo = 23,
        Incall_Connect_TransferTo_Missed = 24,

        Incall_NoConnect_ForwardTo = 25,
        Incall_NoConnect_ForwardTo_Missed = 26,

        /// <summary>
        /// Outcalls
        /// </summary>

        Outcall_Connect = 81,
        /// <summary>
        /// Outgoing call codes are 81 to 83. The call-center incoming codes 84 to 86 continue this
        /// same range instead of the 1 to 26 block.
        /// </summary>
        Outcall_NoConnect = 82,
        Outcall_NoConnect_Callback = 83,

        Incall_CallCenter_NoConnect = 84,
        Incall_CallCenter_Connect_Self = 85,
        Incall_CallCenter_Connect_Others = 86,

        /// <summary>
        /// Voicemail
        /// </summary>

        InVM_Success = 100,
        /// <summary>
        /// Later blocks each keep their own base: voicemail uses the 100s, conference 150s, Cti
        /// conference 160s, SMS 180s, fax 200s, chat 300s and follow-up 900s.
        /// </summary>
        InVM_RepresentativeConnected = 101,

        /// <summary>
        /// Conference
        /// </summary>

        Conference_Success = 150,
        Conference_Member = 151,
        Conference_NoConnect = 152,

        CtiConference_Success = 160,
        CtiConference_Member = 161,

        /// <summary>
        /// SMS
        /// </summary>

        OutSms_Success = 180,
        OutSms_Sending = 181,
        OutSms_Error = 182,

        /// <summary>
        /// Fax
        /// </summary>

        InFax_Success = 200,

        OutFax_Success = 201,
        OutFax_Sending = 202,
        OutFax_Error = 203,

        /// <summary>
        /// Chat
        /// </summary>

        InChat_Single = 300,
        InChat_Group = 301,

        OutChat_Single = 310,
        OutChat_Single_Error = 311,
        OutChat_Group = 312,
        OutChat_Group_Error = 313,

        Chat_Group_Member = 320,

        /// <summary>
        /// Followup
        /// </summary>

        Incall_Followup_CalledAgain = 900,
        Incall_Followup_CalledBack = 901
    }
}
