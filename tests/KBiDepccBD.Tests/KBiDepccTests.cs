using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Xunit;

namespace KBiDepccBD.Tests
{
    /// <summary>
    /// Hosts the back end's stand-in in this process, on a free loopback port, for the tests of
    /// one class.
    /// </summary>
    public class Servidor : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the port is chosen before Iniciar
        /// opens the host on it; Reiniciar reuses the same value.
        /// </summary>
        public readonly int Puerto = PuertoLibre();
        public ServiceHost Host;

        public Servidor()
        {
            Host = DepositService.DepositService.Iniciar(Puerto);
        }

        /// <summary>
        /// Gets a free port by binding a listener to port 0 on loopback, reading the port it was
        /// given from LocalEndpoint, and stopping the listener so the host can bind that port.
        /// </summary>
        static int PuertoLibre()
        {
            TcpListener L_Escucha = new TcpListener(IPAddress.Loopback, 0);
            L_Escucha.Start();
            int liPuerto = ((IPEndPoint)L_Escucha.LocalEndpoint).Port;
            L_Escucha.Stop();
            return liPuerto;
        }

        /// <summary>
        /// Closes the host and opens it again on the same port, which drops every client's session.
        /// </summary>
        public void Reiniciar()
        {
            Host.Close();
            Host = DepositService.DepositService.Iniciar(Puerto);
        }

        public void Dispose()
        {
            // Closes whichever host is current, which after Reiniciar is the last one opened.
            Host.Close();
        }
    }

    public class KBiDepccTests : IClassFixture<Servidor>
    {
        /// <summary>
        /// One host for all tests of this class, created by xUnit through IClassFixture and
        /// disposed after them.
        /// </summary>
        readonly Servidor g_servidor;

        public KBiDepccTests(Servidor p_servidor)
        {
            g_servidor = p_servidor;
        }

        /// <summary>
        /// Creates and connects KBiDepcc as the Delphi client does, and logs in.
        /// </summary>
        KBiDepcc Conectar(Servidor p_servidor, string pStUsuario = "ana")
        {
            KBiDepcc L_Servidor = new KBiDepcc();
            L_Servidor.Set_Appserver("localhost:" + p_servidor.Puerto, "KBiDepcc");
            object L_DataOut;
            string L_TxtError;
            // A refused login fails the test here, rather than in a later call that the service
            // would refuse for lack of a session.
            Assert.Equal(0, L_Servidor.ProgramLogin(new object[] { pStUsuario, "secreta" }, out L_DataOut, out L_TxtError));
            return L_Servidor;
        }

        /// <summary>
        /// Connects and writes the rows, one a line, to the provider.
        /// </summary>
        KBiDepcc ConFilas(string pStProveedor, string pStFilas)
        {
            KBiDepcc L_Servidor = Conectar(g_servidor);
            int liErrores;
            object L_OwnerData = null;
            // The rejected-row count is not checked, since these rows only seed the provider for
            // the test.
            L_Servidor.AS_ApplyUpdates(pStProveedor, pStFilas, -1, out liErrores, ref L_OwnerData);
            return L_Servidor;
        }

        [Fact]
        public void ProgramLogin_AceptaYRechazaConElTextoDelServicio()
        {
            using (KBiDepcc L_Servidor = new KBiDepcc())
            {
                L_Servidor.Set_Appserver("localhost:" + g_servidor.Puerto, "KBiDepcc");
                object L_DataOut;
                string L_TxtError;

                // The service's pDataOUT, holding the user name, comes back as an object[]; with
                // an empty password the service returns 1, and its text arrives in L_TxtError.
                Assert.Equal(0, L_Servidor.ProgramLogin(new object[] { "ana", "secreta" }, out L_DataOut, out L_TxtError));
                Assert.Equal(new object[] { "ana" }, (object[])L_DataOut);
                Assert.Equal(1, L_Servidor.ProgramLogin(new object[] { "ana", "" }, out L_DataOut, out L_TxtError));
                Assert.Equal("Usuario y clave son obligatorios", L_TxtError);
            }
        }

        [Fact]
        public void AS_ApplyUpdates_NuloLlegaComoDBNullYUnaFilaRechazadaVuelve()
        {
            using (KBiDepcc L_Servidor = Conectar(g_servidor))
            {
                int liErrores;
                object L_OwnerData = null;

                // APPLY starts empty, so 1;Ana is added and nothing is rejected; the service's
                // null return is expected here as DBNull.Value.
                Assert.Same(DBNull.Value, L_Servidor.AS_ApplyUpdates("APPLY", "1;Ana", -1, out liErrores, ref L_OwnerData));
                Assert.Equal(0, liErrores);
                // 1;Ana is already stored, so it is rejected while 2;Luis is added: one error, and
                // the rejected row comes back as text.
                Assert.Equal("1;Ana", L_Servidor.AS_ApplyUpdates("APPLY", "1;Ana\n2;Luis", -1, out liErrores, ref L_OwnerData));
                Assert.Equal(1, liErrores);
            }
        }

        [Fact]
        public void AS_GetRecords_LeeLasFilasConParamsNormalizado()
        {
            using (KBiDepcc L_Servidor = ConFilas("RECORDS", "1;Ana\n2;Luis\n12;Eva"))
            {
                int liRegistros;
                object L_OwnerData = null;
                object L_Params = DBNull.Value;

                // With DBNull.Value as Params the filter is empty, so every row matches in the
                // order written; afterwards the test expects Params to read as an empty string.
                Assert.Equal("1;Ana\n2;Luis\n12;Eva", L_Servidor.AS_GetRecords("RECORDS", -1, out liRegistros, 0, null, ref L_Params, ref L_OwnerData));
                Assert.Equal(3, liRegistros);
                Assert.Equal("", L_Params);

                L_Params = 2;
                // Params 2 filters on the text 2, which 2;Luis and 12;Eva contain but 1;Ana does
                // not.
                Assert.Equal("2;Luis\n12;Eva", L_Servidor.AS_GetRecords("RECORDS", -1, out liRegistros, 0, null, ref L_Params, ref L_OwnerData));
                Assert.Equal(2, liRegistros);
                Assert.Equal("", L_Params);

                L_Params = new object[] { "Eva" };
                // An array's first element is the filter, so only the row containing Eva is
                // returned.
                Assert.Equal("12;Eva", L_Servidor.AS_GetRecords("RECORDS", -1, out liRegistros, 0, null, ref L_Params, ref L_OwnerData));
                Assert.Equal(1, liRegistros);
            }
        }

        [Fact]
        public void AS_GetProviderNames_ListaLosProveedores()
        {
            using (KBiDepcc L_Servidor = ConFilas("NAMES", "1;Ana"))
            {

                // The provider list holds names written by every test in this process, so only
                // membership is checked.
                Assert.Contains("NAMES", ((string)L_Servidor.AS_GetProviderNames()).Split('\n'));
            }
        }

        [Fact]
        public void AS_GetParams_DaLosParamsDelProveedor()
        {
            using (KBiDepcc L_Servidor = ConFilas("PARAMS", "1;Ana\n2;Luis"))
            {
                object L_OwnerData = null;

                Assert.Equal(2, L_Servidor.AS_GetParams("PARAMS", ref L_OwnerData));
            }
        }

        [Fact]
        public void AS_RowRequest_RefrescaUnaFila()
        {
            using (KBiDepcc L_Servidor = ConFilas("ROW", "1;Ana\n2;Luis"))
            {
                object L_OwnerData = null;

                Assert.Equal("2;Luis", L_Servidor.AS_RowRequest("ROW", "2;", 0, ref L_OwnerData));
            }
        }

        [Fact]
        public void AS_DataRequest_EnviaDBNullComoCadenaVacia()
        {
            using (KBiDepcc L_Servidor = ConFilas("DATA", "1;Ana\n2;Luis"))
            {

                // Two rows match only if DBNull.Value reaches the service as an empty string,
                // which every row contains; with the array, Data[0] is Luis and one row matches.
                Assert.Equal(2, L_Servidor.AS_DataRequest("DATA", DBNull.Value));
                Assert.Equal(1, L_Servidor.AS_DataRequest("DATA", new object[] { "Luis" }));
            }
        }

        [Fact]
        public void AS_Execute_EjecutaElComandoDelProveedor()
        {
            using (KBiDepcc L_Servidor = ConFilas("EXECUTE", "1;Ana\n2;Luis"))
            {
                object L_Params = null;
                object L_OwnerData = null;

                L_Servidor.AS_Execute("EXECUTE", "1;Ana", ref L_Params, ref L_OwnerData);
                Assert.Equal(1, L_Servidor.AS_GetParams("EXECUTE", ref L_OwnerData));
            }
        }

        [Fact]
        public void Generic_LlevaLaEmpresaAsignada()
        {
            using (KBiDepcc L_Servidor = Conectar(g_servidor, "luis"))
            {
                object L_DataOut;

                L_Servidor.AsignaEmpresa(new object[] { "EMP01" });
                Assert.Equal(1, L_Servidor.Generic(new object[] { "x" }, out L_DataOut));
                Assert.Equal(new object[] { "luis", "EMP01", "x" }, (object[])L_DataOut);
                // DBNull.Value is expected to arrive as a single empty-string element, so the
                // count is 1 and the third output element is empty.
                Assert.Equal(1, L_Servidor.Generic(DBNull.Value, out L_DataOut));
                Assert.Equal("", ((object[])L_DataOut)[2]);
            }
        }

        [Fact]
        public void BuscarFechaServidor_DaLaFechaDelServidor()
        {
            using (KBiDepcc L_Servidor = Conectar(g_servidor))
            {

                // The host runs in this process, so the server's clock is this clock; a minute on
                // either side allows for the time the call takes.
                Assert.InRange(L_Servidor.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_UnaFallaDelServicioLlegaComoCOMException()
        {
            using (KBiDepcc L_Servidor = Conectar(g_servidor))
            {

                L_Servidor.ActualizarSalidas("NOM01");
                Assert.Equal("El codigo del programa es obligatorio", Assert.Throws<COMException>(() => L_Servidor.ActualizarSalidas("")).Message);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DaLasRutas()
        {
            using (KBiDepcc L_Servidor = Conectar(g_servidor))
            {
                object L_DataOut;

                L_Servidor.BuscarPathProgramaArreglo(new object[] { "NOM", "CON" }, "-p", "A", "ana", out L_DataOut);
                // Each program name gets .exe and the parameters appended, in the order sent.
                Assert.Equal(new object[] { "NOM.exe -p", "CON.exe -p" }, (object[])L_DataOut);
            }
        }

        [Fact]
        public void GenerarRMT_GeneraConLosDatos()
        {
            using (KBiDepcc L_Servidor = Conectar(g_servidor))
            {

                Assert.Equal(3, L_Servidor.GenerarRMT(new object[] { "a", "b", "c" }));
            }
        }

        [Fact]
        public void EjecutarSQL_DevuelveElResultadoOElError()
        {
            using (KBiDepcc L_Servidor = Conectar(g_servidor))
            {
                object L_DataOut;
                string L_Error;

                Assert.Equal(0, L_Servidor.EjecutarSQL(new object[] { "SELECT 1" }, out L_DataOut, out L_Error));
                // The output is the statement followed by the session's user, ana by Conectar's
                // default.
                Assert.Equal(new object[] { "SELECT 1", "ana" }, (object[])L_DataOut);
                Assert.Equal(1, L_Servidor.EjecutarSQL(new object[] { "" }, out L_DataOut, out L_Error));
                Assert.Equal("La sentencia SQL esta vacia", L_Error);
            }
        }

        /// <summary>
        /// Every client is connected before the host is closed and opened again, so that each
        /// method below makes the first call over a dropped connection.
        /// </summary>
        [Fact]
        public void ConexionCaida_ReconectaDondeHayReintentoYSinoDaCOMException()
        {
            // A host of its own, so restarting it leaves the fixture's sessions untouched; it
            // still uses the same static rows, hence the distinct provider name RECONNECT.
            using (Servidor L_Propio = new Servidor())
            {
                KBiDepcc[] L_Clientes = new KBiDepcc[6];
                for (int i = 0; i < L_Clientes.Length; i++)
                {
                    L_Clientes[i] = Conectar(L_Propio, "eva");
                }
                int liRegistros;
                object L_OwnerData = null;
                object L_Params = DBNull.Value;
                object L_DataOut;
                string L_Error;
                // Client 0 writes the row that is read back after the restart; client 4 then makes
                // a login the service refuses because of its empty password.
                L_Clientes[0].AS_ApplyUpdates("RECONNECT", "1;Eva", -1, out liRegistros, ref L_OwnerData);
                L_Clientes[4].ProgramLogin(new object[] { "eva", "" }, out L_DataOut, out L_Error);

                L_Propio.Reiniciar();
                // A timed-out update or statement may have run on the server already, so neither is
                // sent again: the row 2;Eva is not written.
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => L_Clientes[5].AS_ApplyUpdates("RECONNECT", "2;Eva", -1, out liRegistros, ref L_OwnerData)).Message);
                // This call succeeds after the restart, so the client must have opened a new
                // session and logged in again; 1;Eva is still there because the rows are static.
                Assert.Equal("1;Eva", L_Clientes[0].AS_GetRecords("RECONNECT", -1, out liRegistros, 0, null, ref L_Params, ref L_OwnerData));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => L_Clientes[1].EjecutarSQL(new object[] { "SELECT 1" }, out L_DataOut, out L_Error)).Message);
                // Generic also gets the idle-timeout text rather than a reconnect.
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", Assert.Throws<COMException>(() => L_Clientes[2].Generic(new object[] { "x" }, out L_DataOut)).Message);
                // For AS_Execute only the exception type is checked, not its text.
                Assert.Throws<COMException>(() => L_Clientes[3].AS_Execute("RECONNECT", "1;Eva", ref L_Params, ref L_OwnerData));
                // The last login was refused, so the reconnect's login is refused with its text.
                Assert.Equal("Usuario y clave son obligatorios", Assert.Throws<COMException>(() => L_Clientes[4].AS_GetRecords("RECONNECT", -1, out liRegistros, 0, null, ref L_Params, ref L_OwnerData)).Message);
            }
        }

        [Fact]
        public void Dispose_TerminaLaSesion()
        {
            // Not in a using block, since the test disposes the client itself and then calls it.
            KBiDepcc L_Servidor = Conectar(g_servidor);

            L_Servidor.Dispose();
            Assert.Throws<COMException>(() => L_Servidor.BuscarFechaServidor());
        }
    }
}
