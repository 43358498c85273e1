/*
 * A start screen that shows the logo and two images on a red background, then picks the first real
 * page. When it appears, it reads the stored phone record: with no number it opens
 * CapturaTelefono, otherwise Principal. Either way MainPage is replaced, so the splash is left
 * behind.
 */
using Hola.Clases;
using System;
using Xamarin.Forms;

namespace Hola.Forms
{
	public class SplashPage : ContentPage
	{
        public bool blFinaliza { get; set; }

		Image objCara;

		public SplashPage()
		{
			NavigationPage.SetHasNavigationBar(this, false);

			Image objLogo = new Image
			{
				Source = "logo.png",
				HorizontalOptions = LayoutOptions.Start,
			};

			Image objSaludo = new Image
			{
				Source = "hola1.png",
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 230
			};
			// Shrinks the greeting image to 70% over 10 ms, almost at once. The call is not
			// awaited.
			objSaludo.ScaleTo(.7, 10, Easing.Linear);

			objCara = new Image
			{
                Source = "cara1.png",
                VerticalOptions = LayoutOptions.Center
			};

            StackLayout stk = new StackLayout
            {
                BackgroundColor = Color.Red,
                Children = { objLogo, objSaludo, objCara }
            };

			Content = stk;

		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
            // Not awaited, since ObtenTelefono is async void, so OnAppearing returns before the
            // stored phone has been read.
            ObtenTelefono();
        }

        async void ObtenTelefono()
        {
            try
            {
                clsDatoslocales objDatoLocales = new clsDatoslocales();
                var objTelefono = await objDatoLocales.GetTelefono();

                // A missing record comes back from GetTelefono with a null strTelefono, which
                // sends the user to the capture page.
                if (String.IsNullOrEmpty(objTelefono.strTelefono))
                {
                    Application.Current.MainPage = new NavigationPage(new CapturaTelefono());
                }
                else
                {
                    Application.Current.MainPage = new NavigationPage(new HolaApp.Forms.Principal());
                }

            }
            catch (Exception ex)
            {
                // An async void method has no caller to catch the exception, so it is shown here.
                await DisplayAlert("Hola!", "ObtenTelefono: " + ex.Message, "Continuar");
            }
          }
	}
}
