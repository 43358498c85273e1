/*
 * Covers clock-ins made offline. With the network switch off, a photo clock-in is kept in the
 * local store under a date-time key instead of being sent. A stored pending clock-in is sent once
 * the phone is verified at start, and not again on a later start. The tests read and write the
 * store's JSON file directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Hola.Clases;
using HolaApp.Clases;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HolaApp.Tests
{
    /// <summary>
    /// Clock-ins stored on the device while offline, and sent at a later start.
    /// </summary>
    public class PruebasSinConexion
    {
        [Fact]
        public void SinConexionElFichajeSeGuardaEnElDispositivo()
        {
            using var objEntorno = new clsEntorno();
            File.WriteAllBytes(objEntorno.strFoto, clsEntorno.arrFotoRegistrada);
            clsProceso objApp = objEntorno.IniciaConTelefono("600111222");
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO", "CONEXIÓN [Green]");

            // Switching the network off must turn both the connection and location buttons red.
            objApp.Escribe("conexion no");
            string strHora = Regex.Match(objApp.EsperaPantalla("CONEXIÓN [Red]", "UBICACIÓN [Red]"), @"6 Label (\S+)").Groups[1].Value;
            // The page's timer must go on offline, or a later photo is never handled.
            Thread.Sleep(1500);
            Assert.DoesNotContain("6 Label " + strHora, objApp.EsperaPantalla("CONEXIÓN [Red]"));
            objApp.Escribe("2");
            objApp.Espera("ALERTA Hola!: El fichaje no ha podido transmitirse al servidor.");

            Assert.DoesNotContain("FICHAJE", objEntorno.objServidor.Salida);
            // The pending clock-in is the only store key shaped like yyyy-MM-dd HH:mm:ss, and its
            // blEnvidado flag must be false.
            JProperty objGuardado = JObject.Parse(File.ReadAllText(objEntorno.strDatos)).Properties()
                .Single(p => Regex.IsMatch(p.Name, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$"));
            Assert.False((bool)objGuardado.Value["blEnvidado"]);

            // A clock-in that can't be stored is not reported as stored, and a new photo is asked for.
            File.Delete(objEntorno.strDatos);
            // Replacing the store file with a directory makes the next write fail. The alert names
            // the step, and the offline alert must have appeared only once, for the first photo.
            Directory.CreateDirectory(objEntorno.strDatos);
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");
            objApp.Escribe("2");
            objApp.Espera("ALERTA Hola!: EsperandoIdentificacíon:");
            objApp.EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");
            Assert.Single(Regex.Matches(objApp.Salida, "El fichaje no ha podido transmitirse"));
        }

        [Fact]
        public void ElFichajePendienteSeEnviaUnaVezAlVerificarElTelefono()
        {
            using var objEntorno = new clsEntorno();
            // The pending clock-in is written straight into the store beside the "Telefono" entry,
            // keyed by its ID in the same date-time shape.
            var objPendiente = new clsFichajePendiente
            {
                ID = "2026-12-01 07:30:00",
                strTelefono = "600111222",
                dtFechaHoraUTC = new DateTime(2026, 12, 1, 7, 30, 0, DateTimeKind.Utc),
                dtFechaHoraFichaje = new DateTime(2026, 12, 1, 8, 30, 0),
                dblLatitud = 40.5,
                dblLongitud = -3.5,
                objFoto = clsEntorno.arrFotoRegistrada
            };
            Directory.CreateDirectory(Path.GetDirectoryName(objEntorno.strDatos));
            File.WriteAllText(objEntorno.strDatos, new JObject
            {
                ["Telefono"] = JToken.FromObject(new clsTelefono { strTelefono = "600111222" }),
                [objPendiente.ID] = JToken.FromObject(objPendiente)
            }.ToString());

            objEntorno.IniciaApp().EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");
            // The server line must carry the stored clock-in time, the stored UTC time and the
            // coordinates exactly as kept, typed ENTRADA as that phone's first clock-in of the
            // day.
            objEntorno.objServidor.Espera("FICHAJE 600111222 ENTRADA 2026-12-01T08:30:00 UTC 2026-12-01T07:30:00 en 40.5,-3.5");
            objEntorno.IniciaApp().EsperaPantalla("REALICE FOTO PARA RECONOCIMIENTO");
            Thread.Sleep(500);
            // After the second start and a wait, the server must have printed only the one FICHAJE
            // line, so a sent clock-in is not sent again.
            Assert.Single(Regex.Matches(objEntorno.objServidor.Salida, "FICHAJE"));
        }
    }
}
