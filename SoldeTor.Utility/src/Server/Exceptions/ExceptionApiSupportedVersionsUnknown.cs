/*
 * ExceptionApi subtype with only a parameterless constructor, so it always carries the default
 * message.
 */
namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionApiSupportedVersionsUnknown
        : ExceptionApi
    {
        public ExceptionApiSupportedVersionsUnknown() { }
    }
}
