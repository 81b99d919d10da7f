/*
 * Declares a font size scale and a secure storage contract. The named aliases in GarveNixFontSize
 * reuse the eleven base values, so Normal equals XS and converts to 3. IStorageManagement pairs an
 * async save under a key with a synchronous read that takes a fallback value.
 */
using System.Threading.Tasks;

namespace CALBEREL.SoldeTor.Base
{
	public enum GarveNixFontSize
	{
		XXXXS,
		XXXS,
		XXS,
		XS,
		S,
		M,
		L,
		XL,
		XXL,
		XXXL,
		XXXXL,
		/// <summary>
		/// Aliases share values, so Tiny == XXXXS == VerySmall, and ToString on a shared value may
		/// return any of its names.
		/// </summary>
		XtraSmall = XXXXS,
		Small = XXXS,
		Medium = XXS,
		Large = XS,
		XtraLarge = S,
		Larger = M,
		Larger8 = L,
		Largest = XL,
		Largest10 = XXL,
		Largest12 = XXXL,
		Largest14 = XXXXL,
		Tiny = XXXXS,
		VerySmall = XXXXS,
		Mini = XXXS,
		Normal = XS,
		VeryLarge = S,
		GarveNixCoreViewMax = XXXXL
	}

	public interface IStorageManagement
	{
		Task SaveSecureAsync<T>(T value, string key);

		T GetValueSecure<T>(T defaultValue, string key);
	}
}
