using System;

namespace HolaApp.Clases
{
    /// <summary>
    /// A clock-in or clock-out record kept until it is confirmed as sent.
    /// </summary>
    public class clsFichajePendiente
    {

        public string ID { get; set; }
        public string strTelefono { get; set; }

        /// <summary>
        /// Both DateTime fields default to DateTime.MinValue until assigned.
        /// </summary>
        public DateTime dtFechaHoraUTC { get; set; }

        /// <summary>
        /// Fecha y hora del fichaje que ha realizado el empelado
        /// </summary>
        public DateTime dtFechaHoraFichaje { get; set; }
        public double dblLatitud { get; set; }
        public double dblLongitud { get; set; }
        /// <summary>
        /// Photo bytes; null when no photo has been set.
        /// </summary>
        public byte[] objFoto { get; set; }
        public bool blEnvidado { get; set; }

        /// <summary>
        /// Indica la fecha y hora en las que se ha confirmado el envio
        /// </summary>
        public DateTime dtFechaSincronizacion { get; set; }

        public clsFichajePendiente()
        {

        }
        
    }
}
