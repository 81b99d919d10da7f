/*
 * Connection-quality logging that is started and stopped on request.
 */
namespace SoldeTor.Softphone.Shared.Softphone2.ConnectionQualityAssessment
{
    internal interface IConnectionQualityLogger
    {
        void Start();

        void Stop();
    }
}
