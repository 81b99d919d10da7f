/*
 * ExceptionApi subtype offering only the parameterless constructor, with no message or inner
 * exception.
 */
namespace SoldeTor.Utility.Server.Exceptions
{
    public class ExceptionApiVersionNotSupported
        : ExceptionApi
    {
        public ExceptionApiVersionNotSupported() { }
    }
}
