/*
 * Drives the app through the text screen against the web API server. Each case starts with a
 * stored phone number and checks the Principal page as drawn: numbered views, button colours in
 * brackets, and alerts. A typed number taps that view, and a number followed by text fills that
 * entry. The server's printed FICHAJE lines show which clock-ins it registered, and the clock is
 * read from label 6.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace HolaApp.Tests
{
    /// <summary>
    /// Principal against the web API stand-in: phone check, location, clock-in by photo, clock, exit.
    /// </summary>
    public class PruebasFichaje
    {
        [Fact]
        public void TelefonoRegistradoSeVerificaYHabilitaLaFoto()
        {
            using var objEntorno = new clsEntorno();
            clsProceso objApp = objEntorno.IniciaConTelefono("600111222");

            // View 2 is the image whose tap takes the photo. Both status buttons drawn green mean
            // the server accepted the phone and a position could be read.
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO", "2 Image i_registrar.png\n", "CONEXIÓN [Green]", "UBICACIÓN [Green]");
        }

        [Fact]
        public void TelefonoNoRegistradoVuelveACapturaYDejaEscribirOtro()
        {
            using var objEntorno = new clsEntorno();
            clsProceso objApp = objEntorno.IniciaConTelefono("699999999");

            // The server answers an unknown phone with blAceptado false and this error text, which
            // the app shows as an alert that the screen answers at once.
            objApp.Espera("ALERTA Hola!: Teléfono no registrado");
            objApp.EsperaPantalla("=== CapturaTelefono", "7 Button Aceptar");
            // On the capture page, entry 5 is the phone field and button 7 is Aceptar.
            objApp.Escribe("5 600111222");
            // The rejected page's timer must not keep replacing the capture page.
            Thread.Sleep(1000);
            objApp.EsperaPantalla("=== CapturaTelefono", "Teléfono: 600111222");
            objApp.Escribe("7");
            // Accepting a registered number must still lead on to Principal with its photo prompt.
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");
        }

        [Fact]
        public void SinPosicionNiCamaraUbicacionRojaYCamaraNoDisponible()
        {
            using var objEntorno = new clsEntorno();
            clsProceso objApp = objEntorno.IniciaConTelefono("600111222", blPosicion: false, blCamara: false);

            // With no position the location button turns red, and with no HOLA_FOTO setting the
            // camera reports itself unavailable, so tapping image 2 alerts instead of taking a
            // photo.
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO", "UBICACIÓN [Red]");
            objApp.Escribe("2");
            objApp.Espera("ALERTA Hola!: La cámara no está disponible.");
        }

        [Fact]
        public void FotoRegistradaFichaYQuedaSincronizado()
        {
            using var objEntorno = new clsEntorno();
            // Writing the registered bytes as the photo makes the server's byte-for-byte
            // comparison match, which it treats as a recognised face.
            File.WriteAllBytes(objEntorno.strFoto, clsEntorno.arrFotoRegistrada);
            clsProceso objApp = objEntorno.IniciaConTelefono("600111222");
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");

            objApp.Escribe("2");
            // As the day's first clock-in it is ENTRADA, and label 4 carries the server's
            // greeting.
            objApp.EsperaPantalla("3 Label SINCRONIZADO", "4 Label Hola Ana", "5 Label ENTRADA", "SINCRONIZADO [Green]");
            objEntorno.objServidor.Espera("FICHAJE 600111222 ENTRADA");
        }

        [Fact]
        public void FotoQueFaltaOQueNoEsLaRegistradaNoFicha()
        {
            using var objEntorno = new clsEntorno();
            clsProceso objApp = objEntorno.IniciaConTelefono("600111222");
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");

            objApp.Escribe("2");
            // The photo file doesn't exist yet, so the camera returns no photo. Then a three-byte
            // file differs from the registered photo and the server refuses it.
            objApp.Espera("ALERTA Hola!: No se ha podido obtener la foto.");
            File.WriteAllBytes(objEntorno.strFoto, new byte[] { 1, 2, 3 });
            objApp.Escribe("2");
            objApp.Espera("ALERTA Hola!: No se ha reconocido la cara");
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");
            // Neither attempt may reach the server's clock-in registration.
            Assert.DoesNotContain("FICHAJE", objEntorno.objServidor.Salida);
        }

        [Fact]
        public void LaHoraSigueAlRelojHastaElFichajeYLuegoSeQuedaEnElFichaje()
        {
            using var objEntorno = new clsEntorno();
            File.WriteAllBytes(objEntorno.strFoto, clsEntorno.arrFotoRegistrada);
            clsProceso objApp = objEntorno.IniciaConTelefono("600111222");
            // While no clock-in is shown, the clock label advances: two draws 1.5 seconds apart
            // must differ in HH:mm:ss.
            string strHora = Hora(objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO"));
            Thread.Sleep(1500);
            Assert.NotEqual(strHora, Hora(objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO")));

            objApp.Escribe("2");
            string strHoraFichaje = Hora(objApp.EsperaPantalla("3 Label SINCRONIZADO"));
            // The server prints the sent clock-in time and then " UTC", so "T" plus the label's
            // time plus " UTC" ties the label to the clock-in actually registered.
            Assert.Contains("T" + strHoraFichaje + " UTC", objEntorno.objServidor.Espera("FICHAJE"));
            Thread.Sleep(1500);
            // After the clock-in the label stays frozen instead of following the clock.
            Assert.Equal(strHoraFichaje, Hora(objApp.EsperaPantalla("3 Label SINCRONIZADO")));
        }

        [Fact]
        public void SalirTerminaLaApp()
        {
            using var objEntorno = new clsEntorno();
            clsProceso objApp = objEntorno.IniciaConTelefono("600111222");

            // Tapping view 10, the exit button, must end the app's process.
            objApp.Escribe("10");
            Assert.True(objApp.EsperaFin(10));
        }

        static string Hora(string strPantalla)
        {
            // Takes the HH:mm:ss text drawn in label 6.
            return Regex.Match(strPantalla, @"6 Label (\d\d:\d\d:\d\d)").Groups[1].Value;
        }
    }
}
