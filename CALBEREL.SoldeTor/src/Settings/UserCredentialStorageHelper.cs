/*
 * Adapts UserService to this app's Settings store. Each override either reads a value from
 * Settings and hands it to the base class (token, user info, session id) or writes a value back
 * through an async Settings setter. GUIDs are stored as strings and parsed with TryParse, so a
 * missing or malformed value becomes Guid.Empty rather than an exception.
 */
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Logging;
using SoldeTor.Utility.Server;
using System;

namespace CALBEREL.SoldeTor.Settings
{
    public class UserCredentialStorageHelper : UserService
	{

        public UserCredentialStorageHelper(ILogWithLevel log) : base( log ) { }

        #region Token

        protected override void FetchTokenFromStorage()
		{
            // A null stored token is replaced by an empty token, so the base class always receives
            // a token object.
            SetToken(Settings.SoftphoneUserToken ?? global::SoldeTor.Utility.Token.CreateEmpty());
		}

        protected override Task SaveTokenInLocalStorage(Guid userGuid, global::SoldeTor.Utility.Token token)
		{
            return Settings.SetSoftPhoneCredential(userGuid.ToString(), token);
        }

		#endregion

		#region UserInfo

		protected override void FetchUserInfoFromStorage()
		{
		    _log.Info2(  
		    );
		    // The TryParse result is ignored; on failure userGuid is Guid.Empty and is still
		    // passed to InitCredential.
		    Guid.TryParse( Settings.SoftphoneUserGuid, out var userGuid); 
            InitCredential(Settings.WebAppCredentialUserName, Settings.WebAppCredentialPassword, userGuid);   
		}
		#endregion

        #region SessionId

        protected override Task SaveSessionIdInLocalStorage(Guid sessionId)
        {
            return Settings.SetSoftPhoneSessionId(sessionId.ToString());
        }

		protected override void FetchSessionIdFromLocalStorage()
		{
		    _log.Info2(  
		    );

			Guid.TryParse( Settings.SoftPhoneSessionId, out var resultAsGuid );
		    SetSessionId(resultAsGuid);
		}

        #endregion
        
		#region UserCredential

		protected override async Task SaveUserCredentialInLocalStorage( string userName, string password )
		{
			_log.Info2(  
            );
			// The password is saved before the user name, each awaited in turn; a failure in the
			// first leaves the user name unwritten.
			await Settings.SetWebAppCredentialPassword( password );
			await Settings.SetWebAppCredentialUserName( userName );
		}

		#endregion
	}
}
