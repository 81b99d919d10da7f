/*
 * Immutable avatar lookup result combining a status code with optional image bytes; the
 * constructor rejects a Success status that lacks image data.
 */
namespace SoldeTor.Utility.Server.Models
{
    public class GetAvatarResult
    {
        public enum Result_t
        {
            Success,
            NotFound,
            IsUpToDate,
            HasNoPhoto,
        }

        public Result_t Result { get; }
        public byte[] ImageData { get; }

        public GetAvatarResult(GetAvatarResult.Result_t result, byte[] imageData = null)
        {
            // For example, new GetAvatarResult(Success) throws ArgumentException, while new
            // GetAvatarResult(NotFound) succeeds with null ImageData; non-success codes accept any
            // data.
            if (result == GetAvatarResult.Result_t.Success && (imageData == null || imageData.Length == 0))
            {
                throw new System.ArgumentException($"If {nameof(result)} is {GetAvatarResult.Result_t.Success}, {nameof(imageData)} must not be null or empty", nameof(imageData));
            }

            Result = result;
            ImageData = imageData;
        }
    }
}
