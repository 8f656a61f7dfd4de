// Does the Delphi MIDAS client's part: creates KBiDepcc (there is no COM here, so with new),
// logs in, writes the given rows to a provider, reads them back and asks for the server's date.
// Cliente.exe host:port service user password provider row...
using System;
using System.Linq;
using KBiDepccBD;

namespace Cliente
{
    class Cliente
    {
        static void Main(string[] args)
        {
            using (KBiDepcc L_Servidor = new KBiDepcc())
            {
                L_Servidor.Set_Appserver(args[0], args[1]);

                object L_DataOut;
                string L_TxtError;
                if (L_Servidor.ProgramLogin(new object[] { args[2], args[3] }, out L_DataOut, out L_TxtError) == 1)
                {
                    Console.WriteLine("Error de ingreso: " + L_TxtError);
                    return;
                }
                Console.WriteLine("Ingreso: " + ((object[])L_DataOut)[0]);

                int liErrores, liRegistros;
                object L_OwnerData = null;
                object L_Params = DBNull.Value;
                L_Servidor.AS_ApplyUpdates(args[4], string.Join("\n", args.Skip(5)), -1, out liErrores, ref L_OwnerData);
                Console.WriteLine("Filas rechazadas: " + liErrores);
                object L_Filas = L_Servidor.AS_GetRecords(args[4], -1, out liRegistros, 0, "", ref L_Params, ref L_OwnerData);
                Console.WriteLine(liRegistros + " filas de " + args[4] + ":\n" + L_Filas);
                Console.WriteLine("Fecha del servidor: " + L_Servidor.BuscarFechaServidor());
            }
        }
    }
}
