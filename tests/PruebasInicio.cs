/*
 * Checks the start path. With no stored phone, the splash leads to phone capture. A nine-digit
 * number is validated and kept in the local store, so a second start opens Principal directly.
 * When the store fails, an alert appears and the process keeps running.
 */
using System.IO;
using Xunit;

namespace HolaApp.Tests
{
    /// <summary>
    /// Start and phone capture.
    /// </summary>
    public class PruebasInicio
    {
        [Fact]
        public void SinTelefonoGuardadoElSplashLlevaACapturaTelefono()
        {
            using var objEntorno = new clsEntorno();
            clsProceso objApp = objEntorno.IniciaApp();

            objApp.EsperaPantalla("=== CapturaTelefono", "5 Entry Teléfono:", "7 Button Aceptar");
            // The splash page must have been drawn before the capture page.
            Assert.Contains("=== SplashPage", objApp.Salida);
        }

        [Fact]
        public void CapturaTelefonoPideNueveCifrasLasGuardaYNoVuelveAPedirlas()
        {
            using var objEntorno = new clsEntorno();
            clsProceso objApp = objEntorno.IniciaApp();
            objApp.EsperaPantalla("=== CapturaTelefono", "7 Button Aceptar");

            objApp.Escribe("7");
            // An empty field and an eight-digit number are each refused with an alert, and the
            // typed text stays in entry 5.
            objApp.Espera("ALERTA Hola!: Debe rellenar el número de teléfono");
            objApp.Escribe("5 60011122");
            objApp.Escribe("7");
            objApp.Espera("ALERTA Hola!: El teléfono debe ser de nueve cifras");
            objApp.EsperaPantalla("=== CapturaTelefono", "Teléfono: 60011122");

            objApp.Escribe("5 600111222");
            objApp.Escribe("7");
            objApp.EsperaPantalla("=== Principal");
            objApp.Dispose();

            // A new process over the same store reads the kept number, so capture must not appear
            // at all.
            clsProceso objSegundoInicio = objEntorno.IniciaApp();
            objSegundoInicio.EsperaPantalla("=== Principal");
            Assert.DoesNotContain("CapturaTelefono", objSegundoInicio.Salida);
        }

        [Fact]
        public void SiElAlmacenFallaSeAvisaYLaAppSigueAbierta()
        {
            using var objEntorno = new clsEntorno();
            Directory.CreateDirectory(Path.GetDirectoryName(objEntorno.strDatos));
            // A store file that isn't JSON makes the store's parse fail. The alert names the
            // failing step and the app must not exit.
            File.WriteAllText(objEntorno.strDatos, "no es json");
            clsProceso objApp = objEntorno.IniciaApp();
            objApp.Espera("ALERTA Hola!: ObtenTelefono:");
            Assert.False(objApp.EsperaFin(1));
            objApp.Dispose();

            // A store that can't be written: the number is not kept, so the capture page stays.
            File.Delete(objEntorno.strDatos);
            // A directory at the file's path makes writing fail, while reading sees no file, since
            // File.Exists is false for a directory, and so starts from an empty store.
            Directory.CreateDirectory(objEntorno.strDatos);
            objApp = objEntorno.IniciaApp();
            objApp.EsperaPantalla("=== CapturaTelefono", "7 Button Aceptar");
            objApp.Escribe("5 600111222");
            objApp.Escribe("7");
            objApp.Espera("ALERTA Hola!: SaveTelefono:");
            Assert.False(objApp.EsperaFin(1));
            objApp.EsperaPantalla("=== CapturaTelefono", "Teléfono: 600111222");
        }
    }
}
