using CALBEREL.GUI.Framework;

namespace CALBEREL.SoldeTor.Mvc.Dto
{
    /// <summary>
    /// Reply of api/auth/credentials: the service version ("sv-A.B.C"), the WebClientApi url and
    /// the result of the credentials check.
    /// </summary>
    public class AuthenticateResponse
    {
        #region Public Properties

        public string ServiceVersion { get; set; }

        public string WebClientApiUrl { get; set; }

        public FRWCredentialsValidationResult ValidationResult { get; set; }

        #endregion
    }
}
