// Stand-in for Xamarin.Forms' Android platform: the activity base class, Forms.Init with the
// platform services that Xamarin.Forms needs (main-thread queue, animation ticker, timers, system
// resources), and the launcher that starts the app as Android does. Compiled into the app's
// executable, since on Android the host, not the app, holds the entry point.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity
    {
        public int TabLayoutResource { get; set; }
        public int ToolbarResource { get; set; }

        protected virtual void OnCreate(Bundle bundle)
        {
        }

        protected void LoadApplication(Application objAplicacion)
        {
            clsPantallaTexto.Muestra(objAplicacion);
        }

        /// <summary>
        /// Android starts the activity marked MainLauncher = true, calls its OnCreate and then runs
        /// the main thread's queue until the input ends.
        /// </summary>
        static void Main()
        {
            clsHiloPrincipal.objHilo = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new clsHiloPrincipal());
            Type objTipoActividad = typeof(FormsAppCompatActivity).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            ((FormsAppCompatActivity)Activator.CreateInstance(objTipoActividad)).OnCreate(new Bundle());

            new Thread(() =>
            {
                string strLinea;
                while ((strLinea = Console.ReadLine()) != null)
                {
                    string strComando = strLinea;
                    clsHiloPrincipal.Encola(() => clsPantallaTexto.Ejecuta(strComando));
                }
                clsHiloPrincipal.Encola(null);
            }) { IsBackground = true }.Start();

            clsHiloPrincipal.Ejecuta();
        }
    }

    /// <summary>
    /// The main thread's queue, and the synchronization context that brings awaits back to it.
    /// </summary>
    class clsHiloPrincipal : SynchronizationContext
    {
        internal static Thread objHilo;
        static readonly BlockingCollection<Action> objCola = new BlockingCollection<Action>();

        internal static void Encola(Action objAccion)
        {
            objCola.Add(objAccion);
        }

        /// <summary>
        /// Runs the queued actions in order; a null action (end of input) ends the app.
        /// </summary>
        internal static void Ejecuta()
        {
            Action objAccion;
            while ((objAccion = objCola.Take()) != null)
            {
                objAccion();
            }
            Environment.Exit(0);
        }

        public override void Post(SendOrPostCallback objLlamada, object objEstado)
        {
            Encola(() => objLlamada(objEstado));
        }
    }

    class clsServiciosPlataforma : IPlatformServices
    {
        public bool IsInvokeRequired => Thread.CurrentThread != clsHiloPrincipal.objHilo;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action objAccion)
        {
            clsHiloPrincipal.Encola(objAccion);
        }

        public Ticker CreateTicker()
        {
            return new clsTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public double GetNamedSize(NamedSize objTamano, Type objTipo, bool blTamanosAntiguos)
        {
            switch (objTamano)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Large: return 22;
                default: return 18;
            }
        }

        public Color GetNamedColor(string strNombre)
        {
            return Color.Default;
        }

        /// <summary>
        /// Calls back on the main thread every interval until the callback returns false.
        /// </summary>
        public void StartTimer(TimeSpan objIntervalo, Func<bool> objLlamada)
        {
            Timer objTimer = null;
            objTimer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!objLlamada()) { objTimer.Dispose(); }
            }), null, objIntervalo, objIntervalo);
        }

        public string GetHash(string strEntrada) => throw new NotSupportedException();
        public string GetMD5Hash(string strEntrada) => throw new NotSupportedException();
        public Task<Stream> GetStreamAsync(Uri objUri, CancellationToken objCancelacion) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri objUri) => throw new NotSupportedException();
        public void QuitApplication() => throw new NotSupportedException();
        public SizeRequest GetNativeSize(VisualElement objVista, double dblAncho, double dblAlto) => throw new NotSupportedException();
    }

    /// <summary>
    /// Sends the animation signals on the main thread about sixty times a second while enabled.
    /// </summary>
    class clsTicker : Ticker
    {
        Timer objTimer;

        protected override void EnableTimer()
        {
            objTimer = new Timer(_ => clsHiloPrincipal.Encola(() => SendSignals(-1)), null, 0, 16);
        }

        protected override void DisableTimer()
        {
            objTimer?.Dispose();
        }
    }

    class clsRecursosSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Platform.Android.FormsAppCompatActivity objActividad, global::Android.OS.Bundle objBundle)
        {
            Device.PlatformServices = new Platform.Android.clsServiciosPlataforma();
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.clsRecursosSistema>();
        }
    }
}
