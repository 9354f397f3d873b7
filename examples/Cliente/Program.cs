// The host's part, as the Delphi MIDAS client does it through COM: Cliente host puerto usuario clave
using System;
using System.Text;
using KNmRenovBD;

namespace Cliente
{
    class Program
    {
        static void Main(string[] args)
        {
            var servidor = new KNmRenov();
            // Host and port come from args[0] and args[1], and user and password from args[2] and
            // args[3]; with fewer than four arguments the indexing throws
            // IndexOutOfRangeException.
            servidor.Set_Appserver(args[0], args[1]);
            // A return of 1 means the login was refused and error holds the reason, so the client
            // is disposed before leaving.
            if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out object datos, out string error) == 1)
            {
                Console.WriteLine("Login rechazado: " + error);
                servidor.Dispose();
                return;
            }
            // On success datos is cast to object[] and its items are joined with commas.
            Console.WriteLine("Login: " + string.Join(",", (object[])datos));

            servidor.AsignaEmpresa(new object[] { "01" });
            object ownerData = null, parametros = DBNull.Value;
            // The delta is three newline-separated rows sent as UTF-8 bytes, with MaxErrors set to
            // 0.
            servidor.AS_ApplyUpdates("Clientes", Encoding.UTF8.GetBytes("1;Ana\n2;Luis\n3;Marta"), 0, out int errores, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + errores + " errores");
            Console.WriteLine("AS_GetProviderNames: " + servidor.AS_GetProviderNames());
            // Count -1 asks for every row, and the reply is decoded back from UTF-8 bytes.
            var filas = (byte[])servidor.AS_GetRecords("Clientes", -1, out int recsOut, 0, "", ref parametros, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " filas\n" + Encoding.UTF8.GetString(filas));
            Console.WriteLine("BuscarFechaServidor: " + servidor.BuscarFechaServidor());
            int codigo = servidor.EjecutarSQL(new object[] { "select * from Clientes" }, out object resultado, out error);
            Console.WriteLine("EjecutarSQL: " + codigo + " " + string.Join(" | ", (object[])resultado) + error);
            servidor.Dispose();
        }
    }
}
