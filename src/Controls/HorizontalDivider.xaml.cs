/*
 * Code-behind for a divider view; its constructor only loads the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace LANTADEX.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HorizontalDivider : ContentView
    {
        public HorizontalDivider()
        {
            InitializeComponent();
        }
    }
}
