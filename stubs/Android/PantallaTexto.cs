// Stand-in for the Android renderer and the touch screen: a text screen. It puts the shown page on
// screen (MainPage, or a NavigationPage's current page) as the platform does, and draws it when
// MainPage changes and after each typed command: the page's class name, then its views numbered in
// order. Alerts from the shown page print and are answered at once. Commands: "N" taps button N or
// the tap gesture of image N, "N text" types text into entry N, an empty line redraws, and
// "conexion no" / "conexion si" is the device's network switch.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Plugin.Connectivity;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    static class clsPantallaTexto
    {
        static Application objAplicacion;
        static Page objPaginaMostrada;
        static readonly List<View> lstVistas = new List<View>();

        internal static void Muestra(Application objApp)
        {
            objAplicacion = objApp;
            MessagingCenter.Subscribe<Page, AlertArguments>(objApp, Page.AlertSignalName, (objPagina, objAlerta) =>
            {
                if (objPagina != objPaginaMostrada) { return; }
                Console.WriteLine("ALERTA " + objAlerta.Title + ": " + objAlerta.Message);
                objAlerta.SetResult(false);
            });
            objApp.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage)) { Device.BeginInvokeOnMainThread(MuestraPagina); }
            };
            MuestraPagina();
        }

        static void MuestraPagina()
        {
            Page objPagina = objAplicacion.MainPage;
            objPaginaMostrada = (objPagina as NavigationPage)?.CurrentPage ?? objPagina;
            objPagina.IsPlatformEnabled = true;
            objPaginaMostrada.IsPlatformEnabled = true;
            objPagina.SendAppearing();
            Dibuja();
        }

        internal static void Ejecuta(string strLinea)
        {
            string[] arrPartes = strLinea.Trim().Split(' ', 2);
            if (arrPartes[0] == "conexion" && arrPartes.Length == 2 && (arrPartes[1] == "si" || arrPartes[1] == "no"))
            {
                CrossConnectivity.Current.IsConnected = arrPartes[1] == "si";
            }
            else if (int.TryParse(arrPartes[0], out int intVista) && intVista >= 1 && intVista <= lstVistas.Count)
            {
                View objVista = lstVistas[intVista - 1];
                if (objVista is Entry objCampo && arrPartes.Length == 2)
                {
                    objCampo.Text = arrPartes[1];
                }
                else if (objVista.IsEnabled && objVista is Button objBoton)
                {
                    objBoton.SendClicked();
                }
                else if (objVista.IsEnabled)
                {
                    foreach (TapGestureRecognizer objGesto in objVista.GestureRecognizers.OfType<TapGestureRecognizer>())
                    {
                        objGesto.SendTapped(objVista);
                    }
                }
            }
            Dibuja();
        }

        static void Dibuja()
        {
            lstVistas.Clear();
            Console.WriteLine("=== " + objPaginaMostrada.GetType().Name);
            DibujaHijos(objPaginaMostrada);
        }

        static void DibujaHijos(Element objElemento)
        {
            foreach (Element objHijo in ((IElementController)objElemento).LogicalChildren)
            {
                string strVista;
                switch (objHijo)
                {
                    case Label objTexto: strVista = objTexto.Text; break;
                    case Entry objCampo: strVista = objCampo.Placeholder + ": " + objCampo.Text; break;
                    case Button objBoton: strVista = objBoton.Text + " [" + NombreColor(objBoton.BackgroundColor) + "]"; break;
                    case Image objImagen: strVista = (objImagen.Source as FileImageSource)?.File + (objImagen.IsEnabled ? "" : " (deshabilitada)"); break;
                    default: DibujaHijos(objHijo); continue;
                }
                lstVistas.Add((View)objHijo);
                Console.WriteLine(lstVistas.Count + " " + objHijo.GetType().Name + " " + strVista);
            }
        }

        static string NombreColor(Color objColor)
        {
            return typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(Color) && (Color)f.GetValue(null) == objColor)?.Name ?? objColor.ToHex();
        }
    }
}
