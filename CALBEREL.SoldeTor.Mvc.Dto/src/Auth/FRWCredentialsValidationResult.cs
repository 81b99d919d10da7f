namespace CALBEREL.GUI.Framework
{
    /// <summary>
    /// Result of a credentials check. Only Authorized means the login succeeded.
    /// </summary>
    public enum FRWCredentialsValidationResult
    {
        Unknown,
        Empty,
        OK,
        Authorized,
        AuthFailed,
        CredentialsEmpty,
        SrvNotAvailable,
        ConnectionError,
        UserExceptionDlock,

        Ok = OK
    }
}
