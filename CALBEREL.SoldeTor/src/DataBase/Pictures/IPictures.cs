using System;
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.DataBase.Pictures
{
	/// <summary>
	/// Specifies the behaviour of contact pictures database access.
	/// </summary>
	public interface IPictures : IAsyncDisposable
	{
		/// <summary>
		/// Gets the picture for the given id.
		/// </summary>
		/// <param name="id">Specifies the picture id.</param>
		/// <returns>Returns the found picture or <see langword="null"/>.</returns>
		Task<Picture> GetPictureAsync(string id);

		/// <summary>
		/// Adds the picture or updates it if an entry with the given id already exists.
		/// </summary>
		/// <param name="id">Specifies the picture id.</param>
		/// <param name="picture">Specifies the picture data.</param>
		/// <returns>Returns <see langword="true"/> on success.</returns>
		Task<bool> InsertOrUpdatePictureAsync(string id, string picture);

		/// <summary>
		/// Confirms the picture with the given id.
		/// </summary>
		/// <param name="id">Specifies the picture id.</param>
		/// <returns>Returns <see langword="true"/> on success.</returns>
		Task<bool> ConfirmPictureAsync(string id);

		/// <summary>
		/// Invalidates all pictures.
		/// </summary>
		/// <returns>Returns <see langword="true"/> on success.</returns>
		Task<bool> InvalidateAllPicturesAsync();

		/// <summary>
		/// Invalidates the user's own picture.
		/// </summary>
		/// <returns>Returns <see langword="true"/> on success.</returns>
		Task<bool> InvalidateSelfPictureAsync();

		/// <summary>
		/// Deletes the picture with the given id.
		/// </summary>
		/// <param name="id">Specifies the picture id.</param>
		/// <returns>Returns <see langword="true"/> on success.</returns>
		Task<bool> DeletePictureAsync(string id);
	}
}
