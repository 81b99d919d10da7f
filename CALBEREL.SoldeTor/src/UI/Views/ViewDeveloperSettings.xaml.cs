/*
 * Backs a compiled XAML page, keeping the dependency container passed to its constructor before
 * building the page's controls.
 */
using SoldeTor.Softphone.Core.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CALBEREL.SoldeTor.UI.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ViewDeveloperSettings : ContentPage
{
    private readonly IDependencyContainer _dependencies;

    public ViewDeveloperSettings(IDependencyContainer dependencies)
    {
        _dependencies = dependencies;

        // Creates the controls that the page's XAML declares.
        InitializeComponent();
    }
}
