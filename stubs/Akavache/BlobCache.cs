// Stand-in for the Akavache library (not served by any registry here): BlobCache.LocalMachine with
// the four calls the app makes. As the phone's storage does, it persists: values are kept as JSON in
// one file under the user's local application data folder, in a folder named by ApplicationName, so
// a stored phone or clock-in survives a restart. Safe to call from the timer's threads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;

namespace Akavache
{
    public static class BlobCache
    {
        public static string ApplicationName { get; set; }

        public static clsCacheLocal LocalMachine { get; } = new clsCacheLocal();
    }

    public class clsCacheLocal
    {
        static readonly object objBloqueo = new object();

        public IObservable<Unit> InsertObject<T>(string strClave, T objValor)
        {
            return Usa(objDatos => { objDatos[strClave] = JToken.FromObject(objValor); return Unit.Default; }, true);
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            return Usa(objDatos => objDatos.Properties().Select(p => p.Name).ToList().AsEnumerable(), false);
        }

        /// <summary>
        /// A key that isn't stored ends the observable with KeyNotFoundException.
        /// </summary>
        public IObservable<T> GetObject<T>(string strClave)
        {
            return Usa(objDatos => objDatos.TryGetValue(strClave, out JToken objValor) ? objValor.ToObject<T>() : throw new KeyNotFoundException(strClave), false);
        }

        public IObservable<Unit> Invalidate(string strClave)
        {
            return Usa(objDatos => { objDatos.Remove(strClave); return Unit.Default; }, true);
        }

        /// <summary>
        /// Reads the file, runs the operation on its contents and, if it changes them, writes it back,
        /// all under one lock and off the caller's thread.
        /// </summary>
        static IObservable<T> Usa<T>(Func<JObject, T> objOperacion, bool blEscribe)
        {
            return Observable.Start(() =>
            {
                lock (objBloqueo)
                {
                    string strCarpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                        Environment.SpecialFolderOption.Create), BlobCache.ApplicationName);
                    string strArchivo = Path.Combine(strCarpeta, "blobs.json");
                    JObject objDatos = File.Exists(strArchivo) ? JObject.Parse(File.ReadAllText(strArchivo)) : new JObject();
                    T objResultado = objOperacion(objDatos);
                    if (blEscribe)
                    {
                        Directory.CreateDirectory(strCarpeta);
                        File.WriteAllText(strArchivo, objDatos.ToString());
                    }
                    return objResultado;
                }
            });
        }
    }
}
