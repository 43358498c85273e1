/*
 * Runs a clock-in screen as a state machine driven by a one-shot timer that re-arms itself. Each
 * tick refreshes the clock, checks the connection and location every 15 seconds, and calls
 * TrataEstado, which runs the handler for objEstado. Each handler moves objEstado on, and the
 * blTratandoEstado flag keeps handlers from overlapping. In order, the handlers check the phone
 * with the web API and send stored clock-ins, read the location, and wait at EsperandoTomaFoto
 * until the photo tap handler supplies an image. They then post the clock-in, or store it on the
 * device when the connection indicator is not green, and reaching Finalizado stops the timer until
 * a new photo re-arms it.
 */
using Hola.Clases;
using Hola.Forms;
using HolaApp.Clases;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HolaApp.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Principal : ContentPage
    {
        /// <summary>
        /// One-shot timer: every Change call here uses a period of 0, so TimerProc runs once per
        /// call and must re-arm the timer itself.
        /// </summary>
        private System.Threading.Timer objTimer;
        /// <summary>
        /// Local and UTC time of the latest tick; EsperandoIdentificacíon overwrites both with the
        /// moment of the clock-in before sending it.
        /// </summary>
        private DateTime dtFechaHora;
        private DateTime dtFechaHoraUTC;
        /// <summary>
        /// Current step. TrataEstado reads it; the step handlers write it, and so does
        /// TapFoto_Tapped, which sets it directly whatever step is running.
        /// </summary>
        private Estado objEstado;
        /// <summary>
        /// Last position read by ObtenLocalizacion; 0 in either coordinate means no position. Both
        /// the background query in TimerProc and the state machine write these fields.
        /// </summary>
        private double dblLatitud;
        private double dblLongitud;
        /// <summary>
        /// Result of the last connectivity check or web API call. HayConexion changes and returns
        /// this same instance, and TapFoto_Tapped replaces it before each new identification.
        /// </summary>
        private clsValidacion objValidacion;
        private clsDatosBindingPantalla objDatosBindingPantalla = new clsDatosBindingPantalla();
        /// <summary>
        /// Set while a step runs, so overlapping ticks skip TrataEstado. EsperandoTomaFoto leaves
        /// it set, and while waiting there only TapFoto_Tapped clears it; this is how the machine
        /// waits for a photo.
        /// </summary>
        private bool blTratandoEstado = false;
        private System.Collections.Generic.List<string> lstTrazas = new List<string>();
        /// <summary>
        /// Bytes of the latest photo, sent with the clock-in or stored with a pending one.
        /// </summary>
        private byte[] objFoto;

        private byte[] objFotoGuardado;

        /// <summary>
        /// Phone read from local storage; it is sent in the employee-code slot of the web API
        /// query.
        /// </summary>
        private string strTelefono = string.Empty;

        /// <summary>
        /// Starts one minute in the past, so the first tick already passes the 15-second check (60
        /// &gt;= 15) and tests the connection at once.
        /// </summary>
        private DateTime datFechaUltimaVerif = DateTime.Now.AddMinutes(-1);      

        /// <summary>
        /// Steps in handling order. Values after 2 follow on from it, so EsperandoUbicacion is 3
        /// and Finalizado is 11; the code only compares states for equality.
        /// </summary>
        private enum Estado
        {
            VerificandoTelefono = 1,
            TelefonoVerificado = 2,
            EsperandoUbicacion,
            UbicacionDisponible,
            /// <summary>
            /// The only step that waits for the user: the machine stays here until TapFoto_Tapped
            /// moves it on.
            /// </summary>
            EsperandoTomaFoto,
            FotoTomada,
            EsperandoIdentificacíon,
            IdentificacionRealizada,
            EsperandoSincronizacion,
            Sincronizado,
            Finalizado
        }

        public Principal()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            BindingContext = objDatosBindingPantalla;

            // The first pass checks the connection and then the phone.
            objEstado = Estado.VerificandoTelefono;
            objValidacion = new clsValidacion();

            //Establecemos un timer para estar verificando la conexion. Según los casos lo desactivaremos
            objTimer = new System.Threading.Timer(new System.Threading.TimerCallback(TimerProc));
            // A 10 ms due time with period 0 fires TimerProc once and starts the chain of ticks,
            // each of which re-arms the timer.
            objTimer.Change(10, 0);
        }

        /// <summary>
        /// Esté métdo gestiona
        ///  1a fecha y la hora mostrados por pantalla
        ///  2Verifica la conexión a internet y telefono
        ///  3Trata el estado
        /// </summary>
        private async void TimerProc(object state)
        {
            // Runs on a timer thread and updates the screen through the bound
            // objDatosBindingPantalla. Because the timer is one-shot, the next tick comes only
            // from the Change calls in this method.
            dtFechaHora = DateTime.Now;
            dtFechaHoraUTC  = DateTime.UtcNow;

            // Muestra la fecha y hora. Si se ha realizado el fichaje se muestra la hora del fichaje
            if (objDatosBindingPantalla.strHora != clsUtilidades.FormateaHora(dtFechaHora))
            {
                if (objValidacion.blFichajeRealizado)
                {
                    objDatosBindingPantalla.strHora = clsUtilidades.FormateaHora(objValidacion.dtFechaFichaje);
                }
                else
                {
                    objDatosBindingPantalla.strHora = clsUtilidades.FormateaHora(dtFechaHora);
                }
            }

            // Verifica la existencia de conexion cada 15 segundos. Si esta disponible verifica la ubicación
            if (DateTime.Now.Subtract(datFechaUltimaVerif).TotalSeconds >= 15)
            {
                // HayConexion clears strError first, so a message left by an earlier step does not
                // count as a failure here.
                objValidacion = await HayConexion(objValidacion);
                if(objValidacion.strError != string.Empty)
                {
                    objDatosBindingPantalla.objColorConexion = Xamarin.Forms.Color.Red;
                    objDatosBindingPantalla.objColorLocalizacion = Xamarin.Forms.Color.Red;
                    datFechaUltimaVerif = System.DateTime.Now;
                    // Without a connection the location is not read, but the timer is re-armed so
                    // the clock and the state machine go on and a clock-in is stored on the device.
                    objTimer.Change(10, 0);
                    return;
                }
                // A connection that comes back turns the indicator green again, once the phone has
                // been accepted.
                if (objDatosBindingPantalla.btnFotoEnabled) { objDatosBindingPantalla.objColorConexion = Xamarin.Forms.Color.Green; }

                // Not awaited: with SoloQuery set, the position is read in the background and only
                // the location colour changes, not objEstado. It writes the same coordinate fields
                // the steps use.
                UbicacionDisponible(true);
                datFechaUltimaVerif = System.DateTime.Now;
            }            

            // In Finalizado the timer is not re-armed, so ticks stop. While a step is running the
            // next tick is 500 ms away instead of 10 ms, and TrataEstado then returns at once.
            if (objEstado != Estado.Finalizado )
            {
                if (blTratandoEstado)
                {
                    objTimer.Change(500, 0);
                }
                else
                {
                    objTimer.Change(10, 0);
                }
                // Not awaited, so this tick ends while the step may still be running.
                TrataEstado();
            }
        }

        /// <summary>
        /// Runs the handler for the current objEstado. A handler that moves objEstado on is
        /// followed by the next handler on a later tick, normally 10 ms apart.
        /// </summary>
        private async void TrataEstado()
        {
            try
            {
                // An earlier call still awaiting its step, or the photo wait, makes every later
                // call return here.
                if (blTratandoEstado) { return; }
                blTratandoEstado = true;

                switch (objEstado)
                {
                    case Estado.VerificandoTelefono:
                        lstTrazas.Add("VerificandoTelefono");
                        await VerificandoTelefono();
                        break;
                    case Estado.TelefonoVerificado:
                        lstTrazas.Add("TelefonoVerificado");
                        await TelefonoVerificado();
                        break;
                    case Estado.EsperandoUbicacion:
                        lstTrazas.Add("EsperandoUbicacion");
                        await EsperandoUbicacion();
                        break;
                    case Estado.UbicacionDisponible:
                        lstTrazas.Add("UbicacionDisponible");
                        await UbicacionDisponible(false);
                        break;
                    case Estado.EsperandoTomaFoto:
                        lstTrazas.Add("EsperandoTomaFoto");
                        await EsperandoTomaFoto();
                        // Uses return rather than break, so blTratandoEstado stays true and every
                        // later tick returns at the guard until TapFoto_Tapped clears it.
                        return;
                    case Estado.FotoTomada:
                        lstTrazas.Add("FotoTomada");
                        await FotoTomada();
                        break;
                    case Estado.EsperandoIdentificacíon:
                        lstTrazas.Add("EsperandoIdentificacíon");
                        await EsperandoIdentificacíon();
                        break;
                    case Estado.IdentificacionRealizada:
                        lstTrazas.Add("IdentificacionRealizada");
                        await IdentificacionRealizada();
                        break;
                    case Estado.EsperandoSincronizacion:
                        lstTrazas.Add("EsperandoSincronizacion");
                        await EsperandoSincronizacion();
                        break;
                    case Estado.Sincronizado:
                        lstTrazas.Add("Sincronizado");
                        await Sincronizado();
                        break;
                   
                }
                blTratandoEstado = false;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("Error: " + ex);
            }
        }

        /// <summary>
        /// Checks the connection, then asks the web API whether this phone is accepted at the
        /// tick's UTC time. Without a connection it moves to TelefonoVerificado with neither the
        /// web API check nor btnFotoEnabled set here. TimerProc turns the connection indicator
        /// green only when btnFotoEnabled is true, and EsperandoIdentificacíon stores clock-ins
        /// locally while the indicator is not green.
        /// </summary>
        private async Task VerificandoTelefono()
        {
            try
            {
                // Colors de los Labels
                objDatosBindingPantalla.strEstado = "VERIFICANDO CONEXIÓN";
                objDatosBindingPantalla.objColorEstado = Color.Orange;

                // Verificamos la conexion
                objValidacion = await HayConexion(objValidacion);
                if (objValidacion.strError != string.Empty)
                {
                    EjecucionAlertDelagado(objValidacion.strError);
                    objDatosBindingPantalla.objColorConexion = Xamarin.Forms.Color.Red;
                    objEstado = Estado.TelefonoVerificado;

                    return;
                }

                objDatosBindingPantalla.strEstado = "VERIFICANDO TELÉFONO";
                objDatosBindingPantalla.objColorEstado = Color.Orange;

                // Obtenemos los datos del telefono
                var objDatoslocales = new clsDatoslocales();
                var objtelefono = await objDatoslocales.GetTelefono();
                strTelefono = objtelefono.strTelefono;

                // Llamada a la webapi para verifica el telefono
                string strParametros = string.Format("strTelefono={0}&dtFechaHoraUTC={1}", strTelefono, clsUtilidades.ConvierteFecha(dtFechaHoraUTC));
                // Result blocks this step until the web API answers. The query carries the stored
                // phone and the tick's UTC time as formatted by ConvierteFecha.
                clsValidacion objValidacionTelefonoHora = clsWebApi.Get<clsValidacion>(strParametros).Result;
                if (!objValidacionTelefonoHora.blAceptado)
                {
                    // Navigation and alerts must run on the UI thread. This replaces the whole
                    // page with the phone-capture screen, and Finalizado stops this page's timer.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert("Hola!", objValidacionTelefonoHora.strError, "Continuar");
                        Application.Current.MainPage = new NavigationPage(new CapturaTelefono());
                    });
                    objEstado = Estado.Finalizado;

                    return;
                }
                else
                {
                    objDatosBindingPantalla.btnFotoEnabled = true;
                    objDatosBindingPantalla.strImagenFoto = "i_registrar.png";
                    objDatosBindingPantalla.objColorConexion = Xamarin.Forms.Color.Green;

                    // Stored clock-ins are sent only here, after the phone has been accepted and
                    // before the machine goes on.
                    await VerificaFichajesPendientes();

                    objEstado = Estado.TelefonoVerificado;
                }
            }
            catch (Exception ex)
            {
                // objEstado is left unchanged, so the next tick runs this whole check again.
                objDatosBindingPantalla.objColorConexion = Xamarin.Forms.Color.Red;
                EjecucionAlertDelagado("VerificandoTelefono Error: " + ex);
            }
        }

        /// <summary>
        /// Only shows the status. The machine reaches it both after acceptance and when there was
        /// no connection.
        /// </summary>
        private async Task TelefonoVerificado()
        {
            try
            {
                objDatosBindingPantalla.strEstado = "TELÉFONO VERIFICADO";
       
                objEstado = Estado.EsperandoUbicacion;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("TelefonoVerificado Error: " + ex);
            }
        }

        /// <summary>
        /// Shows the prompt once per wait, because TrataEstado then keeps its guard set until a
        /// photo arrives.
        /// </summary>
        private async Task EsperandoTomaFoto()
        {
            try
            {
                objDatosBindingPantalla.strEstado = "REALICE FOTO PARA RECONOCIMIENTO";
                objDatosBindingPantalla.objColorEstado = Color.Green;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("EsperandoTomaFoto Error: " + ex);
            }
        }

        /// <summary>
        /// Clears the previous clock-in's name and type before the new photo is identified.
        /// </summary>
        private async Task FotoTomada()
        {
            try
            {
                objDatosBindingPantalla.objColorEstado = Color.Orange;
                objDatosBindingPantalla.strNombre = string.Empty;
                objDatosBindingPantalla.strTipoFichaje = string.Empty;
                
                objEstado = Estado.EsperandoIdentificacíon;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("FotoTomada Error: " + ex);
            }
        }

        /// <summary>
        /// Only updates the status and moves on; the location itself is read in
        /// UbicacionDisponible.
        /// </summary>
        private async Task EsperandoUbicacion()
        {
            try
            {
                objDatosBindingPantalla.strEstado = "ESTABLECIENDO UBICACIÓN";

                objEstado = Estado.UbicacionDisponible;
            }
            catch (Exception ex)
            {
                // On failure, the coordinates are zeroed so the position counts as missing.
                dblLatitud = 0;
                dblLongitud = 0;
                EjecucionAlertDelagado("Esperando ubicación Error: " + ex);
                objEstado = Estado.UbicacionDisponible;
            }
        }

        /// <summary>
        /// TrataEstado awaits it, so the step is done only once the location has arrived and objEstado
        /// has moved to EsperandoTomaFoto.
        /// </summary>
        private async Task UbicacionDisponible(bool SoloQuery = false)
        {
            try
            {
                await ObtenLocalizacion();
                // A position with either coordinate exactly 0 is treated as missing and shows red;
                // ObtenLocalizacion sets this same value on failure.
                if (dblLatitud == 0 || dblLongitud == 0)
                {
                    objDatosBindingPantalla.objColorLocalizacion = Xamarin.Forms.Color.Red;
                }
                else
                {
                    objDatosBindingPantalla.objColorLocalizacion = Xamarin.Forms.Color.Green;
                }
                // Called from TimerProc with SoloQuery true, only the indicator is refreshed and
                // the step stays as it was.
                if (!SoloQuery) { objEstado = Estado.EsperandoTomaFoto; }
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("UbicacionDisponible Error: " + ex);
            }
        }

        /// <summary>
        /// Sends each stored clock-in in turn, with its own times, phone and photo. A record the
        /// server accepts and records is marked as sent; the others stay pending for the next phone
        /// check. Any exception ends the loop silently and leaves the remaining entries as they
        /// are.
        /// </summary>
        private async Task VerificaFichajesPendientes()
        {
            try
            {
                // Obtenemos los fichajes pendientes

                var objDatoslocales = new clsDatoslocales();
                var objfichajes = await objDatoslocales.ObtenFichajesPendientes(false);

                if (objfichajes.Count >0)
                {
                    foreach (clsFichajePendiente objFichajePendiente in objfichajes)
                    {
                        string strParametros = "dtFechaHoraUTC={0}&dtFechaHoraFichaje={1}&strTelefono={2}&dblLatitud={3}&dblLongitud={4}";

                        DateTime dtFechaHoraUTC = objFichajePendiente.dtFechaHoraUTC;
                        DateTime dtFechaHoraFichaje = objFichajePendiente.dtFechaHoraFichaje;

                        string strFechaHoraUTC = clsUtilidades.ConvierteFecha(dtFechaHoraUTC);
                        string strFechaHoraFichaje = clsUtilidades.ConvierteFecha(dtFechaHoraFichaje);


                        // Obtenemos Lat y Lng
                        if (objFichajePendiente.dblLatitud == 0)
                        {
                            await ObtenLocalizacion();
                            objFichajePendiente.dblLatitud = dblLatitud;
                            objFichajePendiente.dblLongitud = dblLongitud;
                        }

                        // ToString follows the device culture, so a decimal comma becomes a point:
                        // 12,5 is sent as 12.5.
                        string strlatitud = objFichajePendiente.dblLatitud.ToString().Replace(",",".");
                        string strlongitud = objFichajePendiente.dblLongitud.ToString().Replace(",", ".");
                        string strCodigoEmpleado = objFichajePendiente.strTelefono;

                        string strParametros2 = string.Format(strParametros, strFechaHoraUTC, strFechaHoraFichaje, strCodigoEmpleado, strlatitud, strlongitud);

                        clsValidacion objValid = await clsWebApi.Post(strParametros2, objFichajePendiente.objFoto);

                        // Both flags are needed; a record that is rejected or not recorded stays
                        // pending.
                        if (objValid.blAceptado && objValid.blFichajeRealizado)
                        {
                            // Si se ha registrardo correctamente tenemos que eliminar el fichaje de la tabla de fichajes pendientes
                            var objFichajeEnviado = new clsFichajePendiente()
                            {
                                strTelefono = strCodigoEmpleado,
                                blEnvidado = true,
                                dblLatitud = objFichajePendiente.dblLatitud,
                                dblLongitud = objFichajePendiente.dblLongitud,
                                dtFechaHoraFichaje = dtFechaHoraFichaje,
                                dtFechaHoraUTC = dtFechaHoraUTC,
                                dtFechaSincronizacion = DateTime.Now,
                                ID = objFichajePendiente.ID,
                                objFoto = objFichajePendiente.objFoto
                            };

                            // The entry is removed and then saved again with blEnvidado = true and
                            // the same ID, so a sent record stays on the device marked as sent,
                            // with the coordinates that were sent.
                            await objDatoslocales.RemoveFichajePendiente(objFichajePendiente.ID);
                            await objDatoslocales.SaveFichajePendiente(objFichajeEnviado);
                        }

                    }
                }
                
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Obtiene la localización actual
        /// </summary>
        private async Task ObtenLocalizacion()
        {
            try
            {
                // Any exception from the geolocator leaves both coordinates at 0, which callers
                // read as no location.
                var locator = CrossGeolocator.Current;
                Position posicion = await locator.GetPositionAsync(-1);

                dblLatitud = posicion.Latitude;
                dblLongitud = posicion.Longitude;                
            }
            catch (Exception ex )
            {
                dblLatitud = 0;
                dblLongitud = 0;
                return;
            }
        }

        /// <summary>
        /// Sends the photo with fresh local and UTC times, the stored phone and the last
        /// coordinates, or stores them as a pending clock-in when the connection indicator is not
        /// green. A rejection, an unrecorded result or a local store all send the machine back to
        /// EsperandoTomaFoto. Only a recorded clock-in goes on to IdentificacionRealizada, with its
        /// greeting and type shown.
        /// </summary>
        private async Task EsperandoIdentificacíon()
        {
            try
            {
                objDatosBindingPantalla.strEstado = "ESPERANDO RECONOCIMIENTO FACIAL";

                // Hora del fichaje, se almacenara en la base de datos. En hora UTC, es la hora universal 
                // En nuestro caso en españa es la hora de canarias
                string strParametros = "dtFechaHoraUTC={0}&dtFechaHoraFichaje={1}&strTelefono={2}&dblLatitud={3}&dblLongitud={4}";

                // Both times are taken at send time, not at the tick, so the clock-in time is when
                // the photo is processed.
                dtFechaHoraUTC = DateTime.UtcNow;
                dtFechaHora = DateTime.Now;

                // Obtenemos los datos del telefono
                var objDatosLocales = new clsDatoslocales();
                var objTelefono = await objDatosLocales.GetTelefono();
                strTelefono = objTelefono.strTelefono;
                string strFechaHoraUTC = clsUtilidades.ConvierteFecha(dtFechaHoraUTC);
                string strFechaHoraFichaje = clsUtilidades.ConvierteFecha(dtFechaHora);
                string strlatitud = dblLatitud.ToString().Replace(",", ".");
                string strlongitud = dblLongitud.ToString().Replace(",", ".");
                string strCodigoEmpleado = strTelefono;

                // Llamada a la WebApi
                string strParametros2 = string.Format(strParametros, strFechaHoraUTC, strFechaHoraFichaje, strCodigoEmpleado, strlatitud, strlongitud);
                // The indicator colour decides between sending and storing, with no fresh check.
                // Only phone acceptance, or TimerProc while btnFotoEnabled is true, sets it green.
                if (objDatosBindingPantalla.objColorConexion == Xamarin.Forms.Color.Green)
                {
                    objValidacion = await clsWebApi.Post(strParametros2, objFoto);
                }
                else
                {
                    // The ID is the UTC time to the second, so two clock-ins in the same UTC
                    // second get the same ID.
                    var objFichajependiente = new clsFichajePendiente()
                    {
                        blEnvidado = false,
                        dblLatitud = dblLatitud,
                        dblLongitud = dblLongitud,
                        objFoto = objFoto,
                        dtFechaHoraFichaje = dtFechaHora,
                        dtFechaHoraUTC = dtFechaHoraUTC,
                        dtFechaSincronizacion = DateTime.Now,
                        ID = ObtenIDFichajePendiente(dtFechaHoraUTC),
                        strTelefono = strTelefono
                    };

                    await objDatosLocales.SaveFichajePendiente(objFichajependiente);

                    // Marking the stored clock-in as not accepted sends it down the rejection path
                    // below, which shows this message and waits for a new photo.
                    objValidacion.blAceptado = false;
                    objValidacion.strError = "El fichaje no ha podido transmitirse al servidor. Sin embargo ha sido almacenado en el dispositivo y será transmitido cuando se produzca el siguiente fichaje.";                    
                }
                if (!objValidacion.blAceptado || !objValidacion.blFichajeRealizado)
                {
                    EjecucionAlertDelagado(objValidacion.strError);
                    objEstado = Estado.EsperandoTomaFoto;
                    return;
                }

                // Kept only after a recorded clock-in.
                objFotoGuardado = this.objFoto;
                objDatosBindingPantalla.strNombre = objValidacion.strSaludo;
                objDatosBindingPantalla.strTipoFichaje = objValidacion.strTipoFichaje;
                objDatosBindingPantalla.strHora = clsUtilidades.FormateaHora(dtFechaHora);

                objEstado = Estado.IdentificacionRealizada;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("EsperandoIdentificacíon", ex);
                // As on rejection, a clock-in that could not be stored waits for a new photo.
                objEstado = Estado.EsperandoTomaFoto;
            }
        }

        /// <summary>
        /// Builds a text ID from the UTC time, padding each part with zeros: year to four digits,
        /// the others to two. A time of 9:05:07 becomes 09:05:07 after the year-month-day part.
        /// </summary>
        private string ObtenIDFichajePendiente(DateTime dtFechaHoraUTC)
        {
            string strID = "{0}-{1}-{2} {3}:{4}:{5}";

            strID = string.Format(strID, dtFechaHoraUTC.Year.ToString("D4"), dtFechaHoraUTC.Month.ToString("D2"),
                dtFechaHoraUTC.Day.ToString("D2"), dtFechaHoraUTC.Hour.ToString("D2"), dtFechaHoraUTC.Minute.ToString("D2"),
                dtFechaHoraUTC.Second.ToString("D2"));


            return strID;
        }

        /// <summary>
        /// Shows the success status. The next tick, 10 ms later, moves on to
        /// EsperandoSincronizacion.
        /// </summary>
        private async Task IdentificacionRealizada()
        {
            try
            {
                objDatosBindingPantalla.strEstado = "RECONOCIMIENTO FACIAL EXITOSO";
                objDatosBindingPantalla.objColorEstado = Color.Green;

                // En esté estado no hay bloqueo, con lo que se establecera en siguiente estado directamente
                objEstado = Estado.EsperandoSincronizacion;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("IdentificacionRealizada", ex);
            }
        }

        /// <summary>
        /// Only turns the sync indicator green and moves on; nothing is sent in this step.
        /// </summary>
        private async Task EsperandoSincronizacion()
        {
            try
            {
                objDatosBindingPantalla.strEstado = "ESPERANDO SINCRONIZACIÓN";
                objDatosBindingPantalla.objColorSincronizacion = Color.Green;

                // En esté estado no hay bloqueo, con lo que se establecera en siguiente estado directamente
                objEstado = Estado.Sincronizado;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("EsperandoSincronizacion", ex);
            }
        }

        private async Task Sincronizado()
        {
            try
            {
                objDatosBindingPantalla.strEstado = "SINCRONIZADO";
                objDatosBindingPantalla.objColorEstado = Color.Green;
                // The clock-in type comes from the server answer kept in objValidacion.
                objDatosBindingPantalla.strTipoFichaje = objValidacion.strTipoFichaje;
                // Finalizado makes TimerProc stop re-arming, so the screen stays as it is until
                // the next photo tap.
                objEstado = Estado.Finalizado;
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("Sincronizado", ex);
            }
        }
        #region "Eventos" 
        /// <summary>
        /// Ends the app's Android process at once, with no page clean-up.
        /// </summary>
        private async void TapSalir_Tapped(object sender, EventArgs e)
        {
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// May run in any step once tapped. It sets objEstado and blTratandoEstado directly, so a
        /// new photo starts identification again even if the machine was waiting or finished.
        /// </summary>
        private async void TapFoto_Tapped(object sender, EventArgs e)
        {
            try
            {
                objDatosBindingPantalla.strEstado = "ACCEDIENDO A LA CAMARA";
                objDatosBindingPantalla.objColorEstado = Color.Orange;
                objDatosBindingPantalla.strNombre = string.Empty;
                objDatosBindingPantalla.strTipoFichaje = string.Empty;
                
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    EjecucionAlertDelagado("La cámara no está disponible.");
                    return;
                }

                // Uses the front camera, compression quality 90 and large size, and also saves the
                // photo to the album.
                MediaFile objInfo =
                    await CrossMedia.Current.TakePhotoAsync(
                        new StoreCameraMediaOptions
                        {
                            SaveToAlbum = true,
                            DefaultCamera = CameraDevice.Front,
                            CompressionQuality = 90,
                            PhotoSize = PhotoSize.Large
                        });

                objDatosBindingPantalla.strEstado = "ESTABLECIENTO COMUNICACIÓN";

                // A null result, such as a cancelled capture, returns to the photo wait. Clearing
                // the flag lets the next TrataEstado show the prompt again.
                if (objInfo == null)
                {
                    objEstado = Estado.EsperandoTomaFoto;
                    EjecucionAlertDelagado("No se ha podido obtener la foto.");
                    blTratandoEstado = false;
                    return;
                }

                // The stream is taken before the MediaFile is disposed, and the bytes are read
                // from it afterwards; then it is closed.
                Stream objInputStream = objInfo.GetStream();
                objInfo.Dispose();
                objFoto = ReadFully(objInputStream);
                objInputStream.Dispose();

                // FotoTomada with the flag cleared lets the next tick go on to identification.
                objEstado = Estado.FotoTomada;
                blTratandoEstado = false;

                // Replaces the previous result, whose clock-in flag makes TimerProc show the old
                // clock-in time.
                objValidacion = new clsValidacion();
                // Re-arms the timer straight away, since it stops once a clock-in is finished.
                objTimer.Change(10, 0);
            }
            catch (Exception ex)
            {
                EjecucionAlertDelagado("TapFoto_Tapped", ex);
            }
        }
#endregion

        /// <summary>
        /// Lee todos los bytes del stream
        /// </summary>
        public static byte[] ReadFully(Stream input)
        {
            // Copies the stream in 16 KB chunks until Read returns 0, so an empty stream gives an
            // empty array. The caller keeps ownership of the stream and disposes it.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Verifica si existe conexion a internet
        /// </summary>
        public static async Task<clsValidacion> HayConexion(clsValidacion objValidacion)
        {
            // An empty strError on return means connected. The method changes and returns the
            // instance passed in, so a null argument throws here, before the try.
            objValidacion.strError = string.Empty;
            try
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    var check = CrossConnectivity.Current;
                    if (!check.IsConnected)
                    {
                        objValidacion.strError = "Revise la conexión.";
                        return objValidacion;
                    }
                }
                else
                {
                    objValidacion.strError = "Sin conexión.";
                }
            }
            catch (Exception ex)
            {
                objValidacion.strError = "Error de conexión: " + ex.Message;
            }
            return objValidacion;
        }

        /// <summary>
        /// Muestra el MENSAJE indicado
        /// </summary>
        /// <param name="strMensaje"></param>
        private void EjecucionAlertDelagado(string strMensaje, Exception ex = null)
        {
            // Most callers run from the timer's steps, so the alert is posted to the UI thread.
            // The alert is not awaited, so the caller goes on at once. For an exception, its inner
            // exception's message is shown in place of its own when there is one.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ex == null)
                {
                    DisplayAlert("Hola!", strMensaje, "Continuar");
                }
                else
                {
                    if (ex.InnerException == null)
                    {
                        DisplayAlert("Hola!", strMensaje + ": " + ex.Message, "Continuar");
                    }
                    else
                    {
                        DisplayAlert("Hola!", strMensaje + ": " + ex.InnerException.Message, "Continuar");
                    }
                }

            });
        }
    }
}
