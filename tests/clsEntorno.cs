/*
 * Runs the web API and the app as separate `dotnet` processes and drives the app through its
 * standard input and output. clsEntorno finds a free loopback port, starts the server there and
 * blocks until it reports listening. It then starts apps with a private HOME and environment
 * variables that point at that server. clsProceso merges each process's stdout and stderr into one
 * locked buffer, which the wait methods poll for expected text. Dispose stops the apps, then the
 * server, and only then deletes the temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit.Sdk;

namespace HolaApp.Tests
{
    /// <summary>
    /// One test's world: its own HOME (the phone's storage) and camera file, and its own web API
    /// stand-in on 127.0.0.1, beside which the app is started as the launcher starts it.
    /// </summary>
    sealed class clsEntorno : IDisposable
    {
        /// <summary>
        /// Each instance gets a fresh folder, which Dispose deletes recursively.
        /// </summary>
        public readonly string strCarpeta = Directory.CreateTempSubdirectory("hola").FullName;
        public readonly clsProceso objServidor;
        readonly string strWebApi;
        readonly List<clsProceso> lstApps = new List<clsProceso>();

        /// <summary>
        /// Reads the file from the test output folder again on every access.
        /// </summary>
        public static byte[] arrFotoRegistrada => File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "foto_ana.png"));

        public string strFoto => Path.Combine(strCarpeta, "foto.png");

        /// <summary>
        /// Follows the $HOME/.local/share layout, which applies because IniciaApp removes
        /// XDG_DATA_HOME.
        /// </summary>
        public string strDatos => Path.Combine(strCarpeta, ".local", "share", "AplicacionHola", "blobs.json");

        public clsEntorno()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped so the server can bind
            // that port.
            var objPuerto = new TcpListener(IPAddress.Loopback, 0);
            objPuerto.Start();
            int intPuerto = ((IPEndPoint)objPuerto.LocalEndpoint).Port;
            objPuerto.Stop();
            strWebApi = "http://127.0.0.1:" + intPuerto + "//api//HolaWebApi";
            objServidor = new clsProceso("HolaWebApi.dll", new Dictionary<string, string>(), "--urls http://127.0.0.1:" + intPuerto);
            // Blocks for up to 20 seconds until the server prints this line, and otherwise throws
            // with the server's output.
            objServidor.Espera("Now listening on");
        }

        public clsProceso IniciaApp(bool blPosicion = true, bool blCamara = true)
        {
            // A null value removes the variable in the child process. For example, blCamara false
            // means HOLA_FOTO is absent rather than empty.
            var objApp = new clsProceso("HolaApp.dll", new Dictionary<string, string>
            {
                ["HOME"] = strCarpeta,
                ["XDG_DATA_HOME"] = null,
                ["HOLA_WEBAPI"] = strWebApi,
                ["HOLA_POSICION"] = blPosicion ? "40.4168,-3.7038" : null,
                ["HOLA_FOTO"] = blCamara ? strFoto : null
            });
            // Kept so Dispose can stop every app this environment started.
            lstApps.Add(objApp);
            return objApp;
        }

        /// <summary>
        /// Starts the app on an empty phone and enters the number at the capture screen.
        /// </summary>
        public clsProceso IniciaConTelefono(string strTelefono, bool blPosicion = true, bool blCamara = true)
        {
            clsProceso objApp = IniciaApp(blPosicion, blCamara);
            // Waits until the capture screen shows the Aceptar button, so the typed lines are not
            // read by an earlier screen.
            objApp.EsperaPantalla("=== CapturaTelefono", "7 Button Aceptar");
            objApp.Escribe("5 " + strTelefono);
            objApp.Escribe("7");
            objApp.EsperaPantalla("=== Principal");
            return objApp;
        }

        public void Dispose()
        {
            // Processes are stopped before the folder is deleted, so nothing still holds or writes
            // files in it.
            lstApps.ForEach(a => a.Dispose());
            objServidor.Dispose();
            Directory.Delete(strCarpeta, true);
        }
    }

    /// <summary>
    /// A program of this project run as its own process, its output collected as it comes.
    /// </summary>
    sealed class clsProceso : IDisposable
    {
        readonly Process objProceso;
        readonly StringBuilder sbSalida = new StringBuilder();

        public clsProceso(string strDll, Dictionary<string, string> dicEntorno, string strArgumentos = "")
        {
            // The DLL path is quoted so a base directory containing spaces stays one argument.
            var objInicio = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, strDll) + "\" " + strArgumentos)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (var objVariable in dicEntorno)
            {
                // Removing the key first clears any inherited value. A null value then leaves the
                // variable unset.
                objInicio.Environment.Remove(objVariable.Key);
                if (objVariable.Value != null) { objInicio.Environment[objVariable.Key] = objVariable.Value; }
            }
            objProceso = Process.Start(objInicio);
            // These handlers run on other threads, hence the lock. The null Data sent at end of
            // stream adds a blank line.
            objProceso.OutputDataReceived += (s, e) => { lock (sbSalida) { sbSalida.AppendLine(e.Data); } };
            objProceso.ErrorDataReceived += (s, e) => { lock (sbSalida) { sbSalida.AppendLine(e.Data); } };
            objProceso.BeginOutputReadLine();
            objProceso.BeginErrorReadLine();
        }

        public string Salida { get { lock (sbSalida) { return sbSalida.ToString(); } } }

        public void Escribe(string strLinea)
        {
            objProceso.StandardInput.WriteLine(strLinea);
        }

        /// <summary>
        /// Searches all output since start, so text printed earlier also counts. Returns the whole
        /// output, not just the match.
        /// </summary>
        public string Espera(string strTexto, int intSegundos = 20)
        {
            return EsperaQue(() =>
            {
                string strSalida = Salida;
                return strSalida.Contains(strTexto) ? strSalida : null;
            }, intSegundos, strTexto);
        }

        /// <summary>
        /// Redraws the app's screen until the last screen drawn shows every text; returns that screen.
        /// </summary>
        public string EsperaPantalla(params string[] arrTextos)
        {
            return EsperaQue(() =>
            {
                // An empty line makes the app draw its screen again, and the pause lets that
                // output arrive.
                Escribe("");
                Thread.Sleep(150);
                string strSalida = Salida;
                // A screen starts at "=== ", so only the text after the last one is checked. If no
                // marker exists yet, the whole output is used.
                string strPantalla = strSalida.Substring(Math.Max(0, strSalida.LastIndexOf("=== ")));
                return arrTextos.All(strPantalla.Contains) ? strPantalla : null;
            }, 20, string.Join(" | ", arrTextos));
        }

        public bool EsperaFin(int intSegundos)
        {
            // Returns false if the process is still running after the given seconds.
            return objProceso.WaitForExit(intSegundos * 1000);
        }

        string EsperaQue(Func<string> objComprueba, int intSegundos, string strEsperado)
        {
            DateTime dtLimite = DateTime.Now.AddSeconds(intSegundos);
            // Polls every 50 ms until the deadline. Each EsperaPantalla check takes at least about
            // 200 ms.
            while (DateTime.Now < dtLimite)
            {
                string strResultado = objComprueba();
                if (strResultado != null) { return strResultado; }
                Thread.Sleep(50);
            }
            throw new XunitException("No llegó «" + strEsperado + "». Salida:\n" + Salida);
        }

        public void Dispose()
        {
            // Kill(true) also ends child processes. WaitForExit makes sure the process is gone
            // before the folder is removed.
            if (!objProceso.HasExited) { objProceso.Kill(true); }
            objProceso.WaitForExit();
        }
    }
}
