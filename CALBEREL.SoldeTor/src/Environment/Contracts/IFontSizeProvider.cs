/*
 * Contract that turns a GarveNixFontSize value into an integer font size.
 */
using CALBEREL.SoldeTor.Base;

namespace CALBEREL.SoldeTor.Environment.Contracts
{
    public interface IFontSizeProvider
    {
        int GetFontSize(GarveNixFontSize garvenixFontSize);
    }
}
