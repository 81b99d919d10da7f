/*
 * Base for platform screen data: subclasses report scale and size, shared through a settable
 * static Instance.
 */
using Xamarin.Forms;

namespace CALBEREL.SoldeTor.Environment
{
    public abstract class Screen : IScreen
    {
        #region Set/Get
        public abstract double Scale { get; }

        public abstract Size Size { get; }

        public static IScreen Instance { get; set; }
        #endregion
    }
}
