/*
 * Launches the Android app: sets the toolbar layouts, initialises Xamarin.Forms, then loads the
 * shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace HolaApp.Droid
{
    [Activity(Label = "HolaApp",  Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            // Both layouts are set before base.OnCreate, which reads them while building the
            // activity.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(bundle);

            // Forms.Init runs before App is constructed so that Forms services are ready.
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}
