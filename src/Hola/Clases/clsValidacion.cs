/*
 * Carries the result of a validation: acceptance, error text, server time, fichaje details, person
 * id, photo stream and a greeting. The constructor fills in defaults so that a new instance reads
 * as not accepted, with no error and no fichaje made.
 */
using System;
using System.IO;

namespace Hola.Clases
{
    public class clsValidacion
    {
        public bool blAceptado { get; set; }
        public string strCodGrupo { get; set; }
        public string strError { get; set; }
        public DateTime dtHoraServidor { get; set; }

        public string strIDSAP { get; set; }
        public bool blFichajeRealizado { get; set; }
        public decimal dcNumeroFichaje { get; set; }
        public short intCodTipoFichaje { get; set; }
        public string strTipoFichaje { get; set; }
        public Guid guirPersonID { get; set; }
        public Stream objFoto { get; set; }

        public string strSaludo { get; set; }

        public bool blInicioJornada { get; set; }
        public DateTime dtFechaInicioJornada { get; set; }

        public DateTime dtFechaFichaje { get; set; }

        /// <summary>
        /// strTipoFichaje, blInicioJornada, dtFechaInicioJornada and dtFechaFichaje are not set
        /// here, so they keep null, false and DateTime.MinValue until assigned.
        /// </summary>
        public clsValidacion()
        {
            blAceptado = false;
            strCodGrupo = string.Empty;
            strError = string.Empty;
            // Until a server value is stored, this holds the device's local time at construction.
            dtHoraServidor = DateTime.Now;
            strIDSAP = string.Empty;
            blFichajeRealizado = false;
            dcNumeroFichaje = 0;
            intCodTipoFichaje = 0;
            guirPersonID = Guid.Empty;
            objFoto = null;
            strSaludo = string.Empty;
        }
    }
}
