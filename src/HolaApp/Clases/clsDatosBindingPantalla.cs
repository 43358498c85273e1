/*
 * Holds the texts, colours and flags that a Xamarin.Forms screen binds to, and raises
 * PropertyChanged whenever one of them actually changes. Every property setter goes through
 * SetField, which ignores a write of an equal value and names the changed property automatically.
 * The constructor sets the starting state: empty texts, orange indicator colours, and a disabled
 * photo button with its image. objColorEstado and ToggleTemp keep their type defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace HolaApp.Clases
{
    public class clsDatosBindingPantalla : INotifyPropertyChanged
    {
        /// <summary>
        /// SetField raises this with the name of the changed property, and bindings subscribe to it
        /// to refresh their views.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The initial values go through the property setters, so each one passes through SetField;
        /// a handler attached after construction receives none of these events.
        /// </summary>
        public clsDatosBindingPantalla()
        {
          
            strEstado = String.Empty;
            strHora = String.Empty;
            strNombre = String.Empty;
            strTipoFichaje = String.Empty;
            objColorConexion = Color.Orange;
            objColorLocalizacion = Color.Orange;
            objColorSincronizacion = Color.Orange;
            btnFotoEnabled = false;
            strImagenFoto = "i_registrar_disabled.png";
            
        }

        private bool _toggleTemp;

        public bool ToggleTemp
        {
            get { return _toggleTemp; }
            set
            {
               
                SetField(ref _toggleTemp, value);
            }
        }

        private string _strEstado;

        public string strEstado
        {
            get { return _strEstado; }
            set
            {

                SetField(ref _strEstado, value);
            }
        }

        private Color _objColorEstado;

        public Color objColorEstado
        {
            get { return _objColorEstado; }
            set
            {

                SetField(ref _objColorEstado, value);
            }
        }

        private string _strNombre;

        public string strNombre
        {
            get { return _strNombre; }
            set
            {

                SetField(ref _strNombre, value);
            }
        }

        private string _strTipoFichaje;

        public string strTipoFichaje
        {
            get { return _strTipoFichaje; }
            set
            {

                SetField(ref _strTipoFichaje, value);
            }
        }

        private string _strHora;

        public string strHora
        {
            get { return _strHora; }
            set
            {

                SetField(ref _strHora, value);
            }
        }

        private Color _objColorConexion;

        public Color objColorConexion
        {
            get { return _objColorConexion; }
            set
            {

                SetField(ref _objColorConexion, value);
            }
        }

        private Color _objColorLocalizacion;

        public Color objColorLocalizacion
        {
            get { return _objColorLocalizacion; }
            set
            {

                SetField(ref _objColorLocalizacion, value);
            }
        }

        private Color _objColorSincronizacion;

        public Color objColorSincronizacion
        {
            get { return _objColorSincronizacion; }
            set
            {

                SetField(ref _objColorSincronizacion, value);
            }
        }

        private bool _btnFotoEnabled;

        public bool btnFotoEnabled
        {
            get { return _btnFotoEnabled;}
            set
            {

                SetField(ref _btnFotoEnabled, value);
            }
        }

        private string _strImagenFoto;

        public string strImagenFoto
        {
            get { return _strImagenFoto; }
            set
            {

                SetField(ref _strImagenFoto, value);
            }
        }

        /// <summary>
        /// Returns true only when the value differed and was stored.
        /// EqualityComparer&lt;T&gt;.Default compares strings by content and handles null, so
        /// setting strHora from "09:05:07" to an equal "09:05:07" returns false and raises no
        /// event.
        /// </summary>
        protected bool SetField<T>(ref T field, T value,
                                                     [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            // The field is written before the event fires, so handlers that read the property get
            // the new value.
            field = value;
            // CallerMemberName fills propertyName, so inside the strNombre setter it is
            // "strNombre"; with no subscribers, the null-conditional skips the call.
            PropertyChanged?.Invoke(this,
                           new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
    }
