/*
 * Checks KNmRacum when nothing listens on its port. ProgramLogin is expected to return 1 with 0 as
 * data and a non-empty error, and a later Generic call is expected to throw a COMException ending
 * with the inactivity message.
 */
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using KNmRacumBD;
using Xunit;

namespace KNmRacumBD.Tests
{
    public class SinServidorTests
    {
        private static string PuertoLibre()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees the port, so nothing answers there unless another
            // process takes it first.
            listener.Stop();
            return puerto.ToString();
        }

        [Fact]
        public void SinServidor_ProgramLoginDevuelveElErrorYGenericLanzaInactividad()
        {
            KNmRacum racum = new KNmRacum();
            racum.Set_Appserver("localhost", PuertoLibre());

            int ret = racum.ProgramLogin(new object[] { "USUARIO", "CLAVE" }, out object dataOut, out string error);

            Assert.Equal(1, ret);
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));

            COMException e = Assert.Throws<COMException>(() => racum.Generic(new object[] { "x" }, out object _));
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", e.Message);
        }
    }
}
