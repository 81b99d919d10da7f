/*
 * Declares a contract with two parameterless methods, Start and Stop.
 */
using SoldeTor.Base.Softphone;

namespace SoldeTor.Softphone.Shared.Softphone2
{
    interface IConnectionQualityLogger
    {
        void Start();
        void Stop();
    }
}
