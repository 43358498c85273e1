/*
 * Asks for the user's phone number, checks it, stores it locally and then moves to the main page.
 * The constructor builds a red header with the logo above a white panel holding the prompt, the
 * entry and the button. The button handler reads the entry field, rejects empty or wrong-length
 * input with an alert, saves through clsDatoslocales and only then replaces the application's
 * MainPage with Principal.
 */
using Hola.Clases;
using System;
using Xamarin.Forms;

namespace Hola.Forms
{
    public class CapturaTelefono : ContentPage
    {
        /// <summary>
        /// Kept as a field because the click handler reads its text after the constructor has
        /// finished.
        /// </summary>
        Entry txtTelefono;

        public CapturaTelefono()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            Image objLogo = new Image
            {
                Source = "logo.png",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 60
            };

            StackLayout stckTop = new StackLayout
            {
                BackgroundColor = Color.Red,
                HeightRequest = 60,
                Children = { objLogo }
            };

            // These three empty labels only add 80 units of height each, as spacers between the
            // controls in stk.
            Label lblIzq = new Label
            {
                HeightRequest = 80
            };

            Label lbltop = new Label
            {
                HeightRequest = 80
            };

            Label lblderecha = new Label
            {
                HeightRequest = 80
            };

            Label lblTexto = new Label
            {
                TextColor = Color.Black,
                Text = "Entre el número de teléfono para poder acceder al sistema Hola!",
                FontSize = 20
            };

            txtTelefono = new Entry
            {
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                Keyboard = Keyboard.Telephone,
                Placeholder = "Teléfono",
                PlaceholderColor = Color.Gray
            };

            Button btnAceptar = new Button
            {
                TextColor = Color.White,
                BackgroundColor = Color.Red,
                FontSize = 20,
                Text = "Aceptar",
                HeightRequest = 60
            };
            btnAceptar.Clicked += btnAceptar_Clicked;

            StackLayout stk = new StackLayout {
                BackgroundColor = Color.White,
                Padding = 10,
                Children = { lblIzq, lblTexto, lblderecha, txtTelefono, lbltop, btnAceptar } };

            StackLayout stcPrincipal = new StackLayout {
                BackgroundColor = Color.White,
                Children = { stckTop, stk } };

            Content = stcPrincipal;

        }

        async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            // Also catches an untouched Entry, whose Text can be null.
            if (string.IsNullOrEmpty(txtTelefono.Text))
            {
                // The alert is queued on the UI thread and not awaited, so the handler returns at
                // once and the page stays as it is.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Hola!", "Debe rellenar el número de teléfono", "Continuar");
                });
                return; 
            }

            // Counts characters, not digits: "612345678" passes, and so does "612 34 56", which is
            // also nine characters long.
            if (txtTelefono.Text.Length != 9)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Hola!", "El teléfono debe ser de nueve cifras", "Continuar");
                });
                return;
            }

            // dtFecha records the moment the number was captured.
            clsTelefono objTelefono = new clsTelefono { dtFecha = DateTime.Now, strTelefono = txtTelefono.Text };

            clsDatoslocales objDatosLocales = new clsDatoslocales();
            // Awaited before navigating so the number is persisted before the splash check can run
            // again on the next start. If it can't be stored, the page stays and says why.
            try
            {
                await objDatosLocales.SaveTelefono(objTelefono);
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert("Hola!", "SaveTelefono: " + ex.Message, "Continuar");
                });
                return;
            }

            // Replacing MainPage discards this page, so back navigation cannot return to it.
            Application.Current.MainPage = new NavigationPage(new HolaApp.Forms.Principal());

        }
    }
}
