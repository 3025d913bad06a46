// Stand-in for Xamarin.Forms' Android platform (Forms.Init, FormsAppCompatActivity), which the
// registry does not serve. It runs Xamarin.Forms core headless on the console device in
// Emulator.cs, which stands in for the platform services and the Shell renderer.
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = Android.Emulator.Current;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(Android.Emulator.Current);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        protected void LoadApplication(Application application)
        {
            global::Android.Emulator.Current.Show(application);
        }
    }
}
