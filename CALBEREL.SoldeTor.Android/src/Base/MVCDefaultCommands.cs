namespace CALBEREL.SoldeTor.Base
{
    /// <summary>
    /// Names of the server commands the Android head sends through EventController.SendCommand;
    /// DataTransferUpload posts "ReleaseConversation" under the same name.
    /// </summary>
    public static class MVCDefaultCommands
    {
        public const string ReleaseConversation = "ReleaseConversation";
        public const string SetClientStatePaused = "SetClientStatePaused";
    }
}
