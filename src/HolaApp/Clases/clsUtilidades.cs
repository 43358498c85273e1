/*
 * Formats DateTime values as fixed-width text, zero-padding each part, so 9:05:07 becomes
 * "09:05:07" regardless of culture.
 */
using System;

namespace HolaApp.Clases
{
    public static class clsUtilidades
    {
        public static string ConvierteFecha(DateTime dtFecha)
        {
            // Produces a year-month-day, "T", hour:minute:second string with no fractional seconds
            // or offset; the value's Kind is not written.
            return dtFecha.Year.ToString("D4") + "-" + dtFecha.Month.ToString("D2") + "-" + dtFecha.Day.ToString("D2") + "T" +
                    dtFecha.Hour.ToString("D2") + ":" + dtFecha.Minute.ToString("D2") + ":" + dtFecha.Second.ToString("D2");

        }

        public static string FormateaHora(DateTime dtFechaHora)
        {
            return dtFechaHora.Hour.ToString("D2") + ":" + dtFechaHora.Minute.ToString("D2") + ":" + dtFechaHora.Second.ToString("D2");
        }
    }
}
