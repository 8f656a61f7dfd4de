// Stand-in for the back end behind the contract IKBiDepccWCF, the company's application server,
// which can't be had here. It only lets KBiDepcc run: rows of text per provider in memory, and
// per session the user who logged in and the company. Under Mono a value in an object slot can't
// be an object[], so it answers text where the real server would send arrays.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KBiDepccBD.ServiceReference;

namespace DepositService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class DepositService : IDepositService
    {
        static readonly Dictionary<string, List<string>> g_proveedores = new Dictionary<string, List<string>>();
        string g_usuario;
        string g_empresa;

        static void Main(string[] args)
        {
            int liPuerto = args.Length > 0 ? int.Parse(args[0]) : 8733;
            Iniciar(liPuerto);
            Console.WriteLine("DepositService en net.tcp://localhost:" + liPuerto + "/KBiDepcc");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the service on the given port and returns the open host.
        /// </summary>
        public static ServiceHost Iniciar(int piPuerto)
        {
            ServiceHost L_Host = new ServiceHost(typeof(DepositService));
            L_Host.AddServiceEndpoint(typeof(IDepositService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + piPuerto + "/KBiDepcc");
            L_Host.Open();
            return L_Host;
        }

        /// <summary>
        /// Prints the call, and refuses it when the session has no login.
        /// </summary>
        void Atender(string pStOperacion)
        {
            Console.WriteLine(pStOperacion + " (" + g_usuario + ")");
            if (g_usuario == null)
            {
                throw new FaultException("No hay sesion: ingrese primero con ProgramLogin");
            }
        }

        static List<string> Filas(string pStProveedor)
        {
            List<string> L_Filas;
            g_proveedores.TryGetValue(pStProveedor, out L_Filas);
            return L_Filas ?? new List<string>();
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin");
            string L_Usuario = Convert.ToString(pDataIN[0]);
            if (L_Usuario == "" || Convert.ToString(pDataIN[1]) == "")
            {
                pDataOUT = new object[0];
                pStError = "Usuario y clave son obligatorios";
                return 1;
            }
            g_usuario = L_Usuario;
            pDataOUT = new object[] { L_Usuario };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Atender("AS_ApplyUpdates " + ProviderName);
            List<string> L_Rechazadas = new List<string>();
            lock (g_proveedores)
            {
                List<string> L_Filas = Filas(ProviderName);
                g_proveedores[ProviderName] = L_Filas;
                foreach (string L_Fila in Convert.ToString(Delta).Split('\n'))
                {
                    if (L_Filas.Contains(L_Fila))
                    {
                        L_Rechazadas.Add(L_Fila);
                    }
                    else
                    {
                        L_Filas.Add(L_Fila);
                    }
                }
            }
            ErrorCount = L_Rechazadas.Count;
            return ErrorCount == 0 ? null : string.Join("\n", L_Rechazadas);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Atender("AS_GetRecords " + ProviderName);
            string L_Filtro = Convert.ToString(Params[0]);
            List<string> L_Filas;
            lock (g_proveedores)
            {
                if (!g_proveedores.ContainsKey(ProviderName))
                {
                    throw new FaultException("Proveedor desconocido: " + ProviderName);
                }
                L_Filas = Filas(ProviderName).Where(f => f.Contains(L_Filtro)).ToList();
            }
            if (Count >= 0 && L_Filas.Count > Count)
            {
                L_Filas = L_Filas.GetRange(0, Count);
            }
            RecsOut = L_Filas.Count;
            return string.Join("\n", L_Filas);
        }

        public object AS_GetProviderNames()
        {
            Atender("AS_GetProviderNames");
            lock (g_proveedores)
            {
                return string.Join("\n", g_proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Atender("AS_GetParams " + ProviderName);
            lock (g_proveedores)
            {
                return Filas(ProviderName).Count;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Atender("AS_RowRequest " + ProviderName);
            lock (g_proveedores)
            {
                return Filas(ProviderName).FirstOrDefault(f => f.StartsWith(Convert.ToString(Row)));
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Atender("AS_DataRequest " + ProviderName);
            lock (g_proveedores)
            {
                return Filas(ProviderName).Count(f => f.Contains(Convert.ToString(Data[0])));
            }
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Atender("AS_Execute " + ProviderName);
            lock (g_proveedores)
            {
                Filas(ProviderName).RemoveAll(f => f == CommandText);
            }
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Atender("Generic");
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Console.WriteLine("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Atender("ActualizarSalidas");
            if (string.IsNullOrEmpty(pStCodProg))
            {
                throw new FaultException("El codigo del programa es obligatorio");
            }
            Console.WriteLine("Salida del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Atender("BuscarPathProgramaArreglo");
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Atender("GenerarRMT");
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Atender("AsignaEmpresa");
            g_empresa = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Atender("EjecutarSQL");
            string L_Sentencia = Convert.ToString(pDataIN[0]);
            if (L_Sentencia == "")
            {
                pDataOUT = new object[0];
                pStError = "La sentencia SQL esta vacia";
                return 1;
            }
            pDataOUT = new object[] { L_Sentencia, g_usuario };
            pStError = "";
            return 0;
        }
    }
}
