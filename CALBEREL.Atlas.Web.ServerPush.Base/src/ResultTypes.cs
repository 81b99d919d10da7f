/*
 * Lists the broad result categories, spaced by thousands, which Result maps onto its category
 * codes.
 */
namespace CALBEREL.Atlas.Web.ServerPush.Base
{
  public enum ResultTypes
  {
    Success = 0,
    CredentialsMissing = 1000,
    Error = 2000,
    EventList = 3000,
    Info = 4000,
    KeepAlive = 5000,
    NoPermit = 6000,
    Unknown = 9999,

    // Older names of the same values.
    Ok = Success,
    NoError = Success,
    Failure = Error,
    ActionFailed = Error,
    Exception = Error
  }
}
