namespace CALBEREL.SoldeTor.UI.Views
{
    /// <summary>
    /// Names of the platforms as Xamarin.Forms' Device.RuntimePlatform reports them.
    /// </summary>
    public static class RuntimePlatform
    {
        public const string Android = Xamarin.Forms.Device.Android;
        public const string iOS = Xamarin.Forms.Device.iOS;
    }
}
