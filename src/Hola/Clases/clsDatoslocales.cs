/*
 * Keeps the app's data on the device in the Akavache LocalMachine cache, under the application
 * name that the constructor sets. The phone record is stored under the fixed key that
 * clsTelefono.ID returns, so only one number is ever kept. Each pending fichaje record is stored
 * under its own ID and is found again by scanning every key for a colon. The save methods rethrow
 * failures to the caller, while the list read and both removals swallow them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Akavache;
using System.Reactive;
using System.Threading.Tasks;

namespace Hola.Clases
{
    public class clsDatoslocales
    {

        public clsDatoslocales()
        {
            // Set before any cache call in this class so Akavache knows which application's
            // storage to use. Every page that needs local data builds a new instance.
            BlobCache.ApplicationName = "AplicacionHola";
        }

        public async Task SaveTelefono(clsTelefono objTelefono)
        {
            try
            {
                // The key is always "Telefono", so each save replaces the previously stored number
                // instead of adding another record.
                await BlobCache.LocalMachine.InsertObject(objTelefono.ID, objTelefono);
            }
            catch (Exception)
            {
                throw;
            }

        }

        public async Task<clsTelefono> GetTelefono()
        {
            var objTelefono = new clsTelefono();
            try
            {
                // Scans all keys for "Telefono". If that key is absent, the method returns a fresh
                // clsTelefono whose strTelefono is null, and SplashPage reads that as no phone
                // stored yet.
                var lstClaves = await BlobCache.LocalMachine.GetAllKeys();

                foreach (var strClave in lstClaves)
                {
                    if (strClave == objTelefono.ID)
                    {
                        return await BlobCache.LocalMachine.GetObject<clsTelefono>(objTelefono.ID);
                    }
                }
                return objTelefono;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes the record under the fixed "Telefono" key used by SaveTelefono; intID is not
        /// used. Failures are silently ignored.
        /// </summary>
        public async Task RemoveTelefono(int intID)
        {
            try
            {
                await BlobCache.LocalMachine.Invalidate(new clsTelefono().ID);
            }
            catch {
                return;
            }
        }

        //FICHAJES PENDIENTES
        public async Task SaveFichajePendiente(HolaApp.Clases.clsFichajePendiente objFichajePendiente)
        {
            try
            {
                // ObtenFichajesPendientes reads only keys that contain a colon, so a record saved
                // here is listed again only if its ID holds one.
                await BlobCache.LocalMachine.InsertObject(objFichajePendiente.ID, objFichajePendiente);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<List<HolaApp.Clases.clsFichajePendiente>> ObtenFichajesPendientes(bool blEnviados)
        {
            var lstFichajes = new List<HolaApp.Clases.clsFichajePendiente>();
            try
            {
                var lstClaves = await BlobCache.LocalMachine.GetAllKeys();
                foreach (var strClave in lstClaves)
                {
                    // The colon test keeps out the "Telefono" key, which has none.
                    if (strClave.Contains(":"))
                    {
                        HolaApp.Clases.clsFichajePendiente objFichaje = await BlobCache.LocalMachine.GetObject<HolaApp.Clases.clsFichajePendiente>(strClave);
                        // With blEnviados true the list holds records already marked as sent; with
                        // false, the ones still pending.
                        if (objFichaje.blEnvidado == blEnviados)
                        {
                            lstFichajes.Add(objFichaje);
                        }
                    }
                }
            }
            catch {
                // On any failure the records gathered before it are returned, so the list may be
                // partial or empty rather than an exception.
                return lstFichajes;
            }
            return lstFichajes;
        }

        public async Task RemoveFichajePendiente(string strID)
        {
            try
            {
                // strID must be the exact key the record was saved under. Errors are ignored.
                await BlobCache.LocalMachine.Invalidate(strID);
            }
            catch {
                return;
            }
        }
    }
}
