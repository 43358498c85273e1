/*
 * Phone number and capture time, kept under one fixed cache key.
 */
using System;

namespace Hola.Clases
{
    public class clsTelefono
    {
        public string ID { get { return "Telefono"; } }
        public string strTelefono { get; set; }
        public DateTime dtFecha { get; set; }
    }
}
