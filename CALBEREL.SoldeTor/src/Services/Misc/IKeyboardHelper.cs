/*
 * Contract with a single call that hides the on-screen keyboard.
 */
namespace CALBEREL.SoldeTor.Services.Misc
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
