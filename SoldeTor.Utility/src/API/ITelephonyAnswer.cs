/*
 * Declares a single Refit POST to /answer; unlike ITelephonyRestService2, it declares no
 * Authorization header.
 */
using Refit;
using System.Threading.Tasks;
using SoldeTor.Utility.ClientApiDtos;

namespace SoldeTor.Utility.API
{
    public interface ITelephonyAnswer
    {
        [Post("/answer")]
        Task Answer(AnswerRequest request);
    }
}
