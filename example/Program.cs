// Un cliente de KNmRacum, como lo usa un programa Delphi: dotnet run --project example -- HOST PUERTO USUARIO CLAVE "SQL"
using System;
using KNmRacumBD;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            KNmRacum racum = new KNmRacum();
            // Host and port are passed as strings straight from the command line.
            racum.Set_Appserver(args[0], args[1]);
            if (racum.ProgramLogin(new object[] { args[2], args[3] }, out object _, out string error) == 1)
            {
                Console.WriteLine(error);
                return 1;
            }

            Console.WriteLine("Fecha del servidor: " + racum.BuscarFechaServidor());
            if (racum.EjecutarSQL(new object[] { args[4] }, out object salida, out error) == 1)
            {
                Console.WriteLine(error);
            }
            else
            {
                foreach (object fila in (object[])salida)
                {
                    Console.WriteLine(fila is object[] campos ? string.Join(" | ", campos) : fila);
                }
            }
            Console.WriteLine("Proveedores: " + racum.AS_GetProviderNames());
            racum.Dispose();
            return 0;
        }
    }
}
