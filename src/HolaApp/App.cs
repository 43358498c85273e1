using Hola.Forms;
using Xamarin.Forms;

namespace HolaApp
{
    /// <summary>
    /// The app starts on the splash page, which decides between phone capture and the main page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new SplashPage());
        }
    }
}
