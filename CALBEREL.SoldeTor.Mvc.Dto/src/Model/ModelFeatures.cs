/*
 * Numbers feature switches. The values run from 0 to 5, then 7 to 9, then 11 to 17, and no member
 * has the value 6 or 10. The aliases reuse existing values, so FeatureChat, StartChat and Chat are
 * all 5.
 */
namespace CALBEREL.SoldeTor.Mvc.Dto.Model
{
    public enum ModelFeatures
    {
        Unknown,
        
        /// <summary>
        /// Communication Channels
        /// </summary>
        
        Fax,
        VoiceMail,
        Sms,

        CtiAndTeamPanel,
        Chat,

        UcClientContactIntegration = 7,

        Conference,

        AnyDevice,

        Presence = 11,

        FeatureChat_IM = 12,
        FeatureChat_Rooms = 13,
        FeatureChat_Folders = 14,
        CallCenterAgentMode = 15,
        EmailAccess = 16,
        CallJournal = 17,

        // Older names of the same values.
        FeatureChat = Chat,
        FeatureChat_SMS = Sms,
        StartChat = Chat,
        FaxAccess = Fax,
        VoiceboxAccess = VoiceMail,
        MeetAccess = Conference,
        Meetings = Conference
    }
}
