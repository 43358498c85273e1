// Stand-in for the Xam.Plugin.Connectivity plugin (not served here): the device's network switch. It
// starts connected; the text screen's command "conexion no" / "conexion si" switches it off and on,
// as airplane mode does.
namespace Plugin.Connectivity.Abstractions
{
    public class clsConectividad
    {
        public bool IsConnected { get; set; } = true;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.clsConectividad Current { get; } = new Abstractions.clsConectividad();
    }
}
