using CALBEREL.SoldeTor.Config;
using System;

namespace CALBEREL.SoldeTor.Contacts
{
	/// <summary>
	/// Deserializes picture data from protocol format to memory format.
	/// </summary>
	public interface IPictureSerializer
	{
		/// <summary>
		/// Deserialize picture from protocol format to memory format.
		/// </summary>
		/// <param name="imgData">Base64 encoded picture data.</param>
		/// <param name="format">Picture format type found in data.</param>
		/// <returns>Byte array representing the picture data.</returns>
		byte[] Deserialize(string imgData, out ImageFormat format);

		/// <summary>
		/// Serializes a picture by converting byte array data to base64 encoded string 
		/// format data and returns it.
		/// </summary>
		/// <param name="data">Byte array data to be serialized.</param>
		/// <param name="format">Picture format type to apply.</param>
		/// <returns>Base64 encoded string data of picture with applied format.</returns>
		string Serialize(byte[] data, ImageFormat format);

		/// <summary>
		/// Computes the hash to the given savefile of a picture.
		/// </summary>
		/// <param name="data">Picture data to the computed hash.</param>
		/// <returns>Computed hash number to given picture data.</returns>
		string ComputeHash(byte[] data);

		/// <summary>
		/// Computes the hash to the given base64 savefile of a picture.
		/// </summary>
		/// <param name="imgData">Base64 picture data to the computed hash.</param>
		/// <returns>Computed hash number to given base64 encoded picture data.</returns>
		string ComputeHash(string imgData);
	}

	/// <summary>
	/// Supported picture data format type.
	/// </summary>
	public enum ImageFormat
	{
		/// <summary>
		/// none is explicitly 0, so a default or uninitialized ImageFormat reads as none; gif, jpeg
		/// and png follow as 1, 2 and 3.
		/// </summary>
		none = 0,
		gif,
		jpeg,
		png,
		Bytes
	}
}
