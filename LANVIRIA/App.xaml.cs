/*
 * Starts the Xamarin.Forms app: the constructor loads its XAML, forces the dark theme, and creates
 * one AppShell that it stores in the static Rotinas.appShell field and shows as the main page.
 */
using LANVIRIA.classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANVIRIA
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            // The dark theme is set regardless of the device's own theme setting.
            Application.Current.UserAppTheme = OSAppTheme.Dark;
            Rotinas.appShell = new AppShell();
            MainPage = Rotinas.appShell;
        }
        protected override void OnStart()
        {

        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
