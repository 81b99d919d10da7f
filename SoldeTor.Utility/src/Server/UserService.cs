/*
 * Base class that holds one user's credentials, token, user Guid and session Guid, and gets a
 * valid access token on demand. Derived classes supply persistence: the constructor loads state
 * through three abstract fetch methods, and changes are written back through the abstract save
 * methods. AuthenticateAsync returns the cached token while it is usable; otherwise it renews the
 * token under a semaphore, first with the refresh token, then with user name and password. A
 * wrong-credentials flag blocks password attempts until the credentials change. InitAsync adds a
 * server session Guid on top of a valid token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CALBEREL.SoldeTor.Base;
using CALBEREL.SoldeTor.Logging;
using WebClientApi.Dto.User;
using SoldeTor.Utility.Server.Exceptions;

namespace SoldeTor.Utility.Server
{
    public abstract class UserService : IUserService
    {
        /// <summary>
        /// Empty until loaded from storage, set by a derived class, or fetched by InitAsync.
        /// </summary>
        public Guid SessionId { get; private set; } = Guid.Empty;

        public Guid UserId => _userGuid;

        private string _userName;

        public string UserName => _userName;

        private string _userPassword;

        protected readonly ILogWithLevel _log;

        /// <summary>
        /// Starts empty; replaced by FetchToken, SetToken and credential changes.
        /// </summary>
        private Token _token = Token.CreateEmpty();

        /// <summary>
        /// Allows one renewal at a time, whether it runs in the background or for a waiting caller.
        /// </summary>
        private readonly SemaphoreSlim _startingSemaphore = new SemaphoreSlim(1, 1);

        private Guid _userGuid = Guid.Empty;

        /// <summary>
        /// Set when password login was rejected or the user name is empty; RenewToken then skips
        /// password login.
        /// </summary>
        private bool _wrongCredentials;

        /// <summary>
        /// The derived class's fetch overrides run here, before the derived constructor body has
        /// run.
        /// </summary>
        protected UserService(ILogWithLevel log)
        {
            _log = log;
            FetchSessionIdFromLocalStorage();
            FetchTokenFromStorage();
            FetchUserInfoFromStorage();
            if (string.IsNullOrEmpty(_userName))
                _log.Warn("_userName is Empty");
        }

        protected abstract Task SaveTokenInLocalStorage(Guid userGuid, Token token);

        protected abstract Task SaveUserCredentialInLocalStorage(string userName, string password);

        protected abstract Task SaveSessionIdInLocalStorage(Guid sessionId);

        protected abstract void FetchSessionIdFromLocalStorage();
        protected abstract void FetchTokenFromStorage();
        protected abstract void FetchUserInfoFromStorage();

        /// <summary>
        /// With no user name, returns an empty token. Fast path: when unforced and still valid, the
        /// cached token is returned at once. If renewal is only recommended and no renewal holds
        /// the semaphore, one starts in the background while the caller still gets the current
        /// token. The slow path waits for the semaphore and rechecks, so callers queued behind a
        /// renewal reuse its token unless forced.
        /// </summary>
        private async Task<Token> AuthenticateAsync(bool forceToRenew, string deviceId)
        {
            try
            {
                if (string.IsNullOrEmpty(_userName))
                {
                    _log.Error(new Exception("_userName is Empty"));
                    return Token.CreateEmpty();
                }

                if (!forceToRenew && !ShouldRenewToken())
                {
                    // Wait(0) takes the permit only if it is free, so at most one background
                    // renewal runs and the caller never blocks.
                    if (_token.RecommendedToRenew && _startingSemaphore.Wait(0))
                    {
                        Task.Factory.StartNew(async () =>
                        {
                            try
                            {
                                // Rechecks after taking the permit in case another renewal already
                                // refreshed the token.
                                if (_token.RecommendedToRenew)
                                    await RenewToken(deviceId);
                            }
                            finally
                            {
                                _startingSemaphore.Release();
                            }
                        });
                    }

                    return _token;
                }
            }
            catch(Exception ex)
            {
                _log.Error(ex);
                return Token.CreateEmpty();
            }

            try
            {
                await _startingSemaphore.WaitAsync();

                if (forceToRenew || ShouldRenewToken())
                    await RenewToken(deviceId);

                // Returns the field, not RenewToken's result, so a failed renewal can hand back
                // the previous token; InitAsync checks validity afterwards.
                return _token;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                _startingSemaphore.Release();
            }

            return Token.CreateEmpty();
        }

        /// <summary>
        /// True when the user Guid is unknown, the token is null, or its access token is not valid.
        /// </summary>
        private bool ShouldRenewToken()
        {
            return _userGuid.Equals(Guid.Empty) || _token?.IsAccessTokenValid != true;
        }

        /// <summary>
        /// Tries the refresh token first when it is valid and the user Guid is known; any error
        /// there falls through to password login. Password login is skipped while the
        /// wrong-credentials flag is set, and a rejection sets the flag. Start and End entries
        /// sharing a new Guid go to the app-starting log collection; End is written only on
        /// success.
        /// </summary>
        private async Task<Token> RenewToken(string deviceId)
        {
            try
            {
                Guid uniqueGuid = Guid.NewGuid();
                LogEntriesCollector.Instance.AddLogEntry(
                    LogEntriesCollector.AppStarting_Collection_Key, $"Start {uniqueGuid}");
                AuthenticateResponseDto authRes = null;
                if ((_token?.IsRefreshTokenValid ?? false) && !_userGuid.Equals(Guid.Empty))
                {
                    try
                    {
                        _log.Info($"Get new token with refresh token");
                        authRes = await ServerCommunicationManagement.Instance.ApiClient.AuthenticateByRefreshToken(
                            _token.AccessToken, _token.RefreshToken, deviceId,
                            _userGuid);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }
                }

                if (authRes == null)
                {
                    if (_wrongCredentials)
                    {
                        _log.Info("Authentication with username and password failed. New Credentials not provided");
                        return Token.CreateEmpty();
                    }

                    _log.Info($"Get new token with username");
                    try
                    {
                        authRes =
                            await ServerCommunicationManagement.Instance.ApiClient.ApiAuthenticate(_userName,
                                _userPassword, deviceId);
                    }
                    catch (ExceptionWrongUserOrPassword e)
                    {
                        _log.Error(e, "Authentication with username and password failed");
                        _wrongCredentials = true;
                        return Token.CreateEmpty();
                    }
                }

                FetchToken(authRes);
                _log.Info($"Authenticate success:{_token?.IsAccessTokenValid}");

                LogEntriesCollector.Instance.AddLogEntry(LogEntriesCollector.AppStarting_Collection_Key,
                    $"End {uniqueGuid}");

                return _token;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return Token.CreateEmpty();
        }

        /// <summary>
        /// Replaces the token and user Guid from the response even when the token is invalid, but
        /// persists only a valid token, without awaiting the save.
        /// </summary>
        private void FetchToken(AuthenticateResponseDto authRes)
        {
            _token = new Token(authRes.AccessToken, authRes.RefreshToken,
                FromUnixTime(authRes.AccessTokenExpiresAt), FromUnixTime(authRes.RefreshTokenExpiresAt));
            _userGuid = authRes.UserGuid;
            if (_token?.IsAccessTokenValid ?? false)
            {
                SaveTokenInLocalStorage(authRes.UserGuid, _token);
            }
        }

        /// <summary>
        /// The value is read as milliseconds since 1970-01-01, with unspecified kind: 86400000
        /// gives 1970-01-02 00:00.
        /// </summary>
        public static DateTime FromUnixTime(long unixTimestamp)
        {
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0);
            return epoch.AddMilliseconds(unixTimestamp);
        }

        /// <summary>
        /// Ignores an invalid token and replaces the current one only when that one is invalid or
        /// marked for renewal, so a valid, fresh token is kept.
        /// </summary>
        protected void SetToken(Token token)
        {
            if (token?.IsAccessTokenValid != true)
                return;

            if (_token?.IsAccessTokenValid != true || (_token?.RecommendedToRenew ?? false))
            {
                _token = token;
            }
        }

        /// <summary>
        /// Credentials go through UpdateCredentials, so the wrong-credentials flag follows the same
        /// rules, then the user Guid is set.
        /// </summary>
        protected void InitCredential(string userName, string userPassword, Guid userGuid)
        {
            UpdateCredentials(userName, userPassword);
            _userGuid = userGuid;
        }

        protected void SetSessionId(Guid sessionId)
        {
            SessionId = sessionId;
        }

        /// <summary>
        /// Gets a token, renewing as needed, and fails unless both the access token and the user
        /// Guid are valid. It then fetches a session Guid from the server only if none is known,
        /// and persists it. An empty session or any exception returns false.
        /// </summary>
        public async Task<bool> InitAsync(bool forceToRenewToken, string deviceId)
        {
            try
            {
                _log.Info($"Init User service");
                await GetAccessToken(forceToRenewToken, deviceId);
                if (!_token.IsAccessTokenValid || _userGuid.Equals(Guid.Empty))
                {
                    _log.Error(new Exception("Authentication failed"));
                    return false;
                }

                if (SessionId == Guid.Empty)
                {
                    SessionId = await ServerCommunicationManagement.Instance.ApiClient.ApiGetSessionGuid();

                    if (SessionId == Guid.Empty)
                    {
                        _log.Error(new Exception("SessionGuid is invalid"));
                        return false;
                    }

                    await SaveSessionIdInLocalStorage(SessionId);
                }

                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return false;
        }

        public async Task<string> GetAccessToken(bool forceToRenew, string deviceId)
        {
            return (await AuthenticateAsync(forceToRenew, deviceId)).AccessToken;
        }

        /// <summary>
        /// Forgets the user Guid and session and blanks the password while keeping the user name;
        /// the session save is not awaited.
        /// </summary>
        public void CleanUp()
        {
            _userGuid = Guid.Empty;
            SessionId = Guid.Empty;
            ChangeUserCredential(_userName, string.Empty);
            SaveSessionIdInLocalStorage(SessionId);
        }

        /// <summary>
        /// Also drops the token so the next AuthenticateAsync has no cached token to return, then
        /// persists the credentials followed by the token. As async void, callers cannot await the
        /// saves.
        /// </summary>
        public async void ChangeUserCredential(string userName, string password)
        {
            UpdateCredentials(userName, password);
            _token = Token.CreateEmpty();
            await SaveUserCredentialInLocalStorage(userName, password);
            await SaveTokenInLocalStorage(_userGuid, _token);
        }

        /// <summary>
        /// An empty user name sets the wrong-credentials flag, a changed name or password clears
        /// it, and resending the same pair keeps it. Example: after a rejected password, calling
        /// again with that same password still blocks password login.
        /// </summary>
        private void UpdateCredentials(string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
            {
                _wrongCredentials = true;
            }
            else if (_userName != userName || _userPassword != password)
            {
                _wrongCredentials = false;
            }

            _userName = userName;
            _userPassword = password;
        }
    }
}
