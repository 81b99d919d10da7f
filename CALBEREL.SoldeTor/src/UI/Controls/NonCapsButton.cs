using Xamarin.Forms;

namespace CALBEREL.SoldeTor.UI.Controls
{
    /// <summary>
    /// Non caps Button that displays a rounded border.
    /// </summary>
    public class NonCapsButton : Button
    {
    }
}
