using System;
using KactusComBridge;
using Microsoft.VisualBasic;

namespace Example
{
    /// <summary>
    /// Does a COM client's part: creates the class by its ProgId, logs in, asks for the server's
    /// date and runs one statement. Start: Example.exe HOST PORT USER PASSWORD
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            object bridge = Interaction.CreateObject("KNmFaConBD.KNmFaCon", "");
            IComBridge com = (IComBridge)bridge;
            try
            {
                com.Set_Appserver(args[0], args[1]);
                object output;
                string error;
                if (com.ProgramLogin(new object[] { args[2], args[3] }, out output, out error) != 0)
                {
                    Console.WriteLine(error);
                    return 1;
                }
                Console.WriteLine("Fecha del servidor: " + com.BuscarFechaServidor());
                com.EjecutarSQL(new object[] { "SELECT COUNT(*) FROM EMPLEADOS" }, out output, out error);
                Console.WriteLine("EjecutarSQL: " + string.Join(", ", (object[])output));
                return 0;
            }
            finally
            {
                ((IDisposable)bridge).Dispose();
            }
        }
    }
}
