// Stand-in of the company's web API server, which can't be had here. It answers the app's clsWebApi
// on any path, in JSON with the clsValidacion fields that the app reads. Employees come from
// empleados.json beside it; a photo equal byte for byte to the employee's registered photo stands in
// for facial recognition. Clock-ins are kept in memory and printed as they are registered.
using System.Globalization;
using System.Text.Json;

var lstEmpleados = JsonSerializer.Deserialize<List<Empleado>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "empleados.json")));
var lstFichajes = new List<(string strTelefono, DateTime dtFichaje)>();

var app = WebApplication.Create(args);

app.Run(async contexto =>
{
    IQueryCollection objParametros = contexto.Request.Query;
    Empleado objEmpleado = lstEmpleados.FirstOrDefault(e => e.strTelefono == objParametros["strTelefono"]);
    object objRespuesta;
    if (objEmpleado == null)
    {
        objRespuesta = new { blAceptado = false, strError = "Teléfono no registrado" };
    }
    else if (HttpMethods.IsGet(contexto.Request.Method))
    {
        // The phone's UTC time must be within five minutes of the server's.
        bool blHoraCorrecta = Math.Abs((DateTime.UtcNow - Fecha(objParametros["dtFechaHoraUTC"])).TotalMinutes) <= 5;
        objRespuesta = blHoraCorrecta ? new { blAceptado = true } : new { blAceptado = false, strError = "La hora del teléfono no es correcta" };
    }
    else
    {
        var objFoto = new MemoryStream();
        await contexto.Request.Body.CopyToAsync(objFoto);
        if (!objFoto.ToArray().SequenceEqual(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, objEmpleado.strFoto))))
        {
            objRespuesta = new { blAceptado = false, strError = "No se ha reconocido la cara" };
        }
        else
        {
            // The first clock-in of a day is ENTRADA; after that they alternate.
            DateTime dtFichaje = Fecha(objParametros["dtFechaHoraFichaje"]);
            string strTipoFichaje;
            lock (lstFichajes)
            {
                int intFichajesDia = lstFichajes.Count(f => f.strTelefono == objEmpleado.strTelefono && f.dtFichaje.Date == dtFichaje.Date);
                strTipoFichaje = intFichajesDia % 2 == 0 ? "ENTRADA" : "SALIDA";
                lstFichajes.Add((objEmpleado.strTelefono, dtFichaje));
            }
            Console.WriteLine($"FICHAJE {objEmpleado.strTelefono} {strTipoFichaje} {objParametros["dtFechaHoraFichaje"]} UTC {objParametros["dtFechaHoraUTC"]} en {objParametros["dblLatitud"]},{objParametros["dblLongitud"]}");
            objRespuesta = new
            {
                blAceptado = true,
                blFichajeRealizado = true,
                strTipoFichaje,
                strSaludo = "Hola " + objEmpleado.strNombre,
                dtFechaFichaje = dtFichaje
            };
        }
    }
    await contexto.Response.WriteAsJsonAsync(objRespuesta);
});

app.Run(app.Configuration["urls"] ?? "http://127.0.0.1:9292");

static DateTime Fecha(string strFecha) => DateTime.Parse(strFecha, CultureInfo.InvariantCulture);

record Empleado(string strTelefono, string strNombre, string strFoto);
