// Does the COM client's part: it creates KNmEpkap directly, as the client would by its ProgId.
// Run: mono Example.exe HOST PORT USER PASSWORD
using System;
using KNmEpkapBD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            KNmEpkap server = new KNmEpkap();
            server.Set_Appserver(args[0], args[1]);

            object dataOut;
            string error;
            // ProgramLogin has to succeed before the provider calls. Any nonzero code stops the
            // run after the error text has been printed.
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login != 0)
            {
                return;
            }

            object ownerData = null;
            int errorCount;
            // The tests expect DBNull.Value to come back here, so the line prints DBNull and 0
            // errors.
            object applied = server.AS_ApplyUpdates("Clientes", new byte[] { 1, 2, 3 }, 0, out errorCount, ref ownerData);
            Console.WriteLine("AS_ApplyUpdates: " + applied.GetType().Name + ", " + errorCount + " errors");

            int recsOut;
            object param = DBNull.Value;
            // A Count of -1 asks for every stored record. The cast on the next line assumes the
            // records come back as one byte array.
            object records = server.AS_GetRecords("Clientes", -1, out recsOut, 0, "", ref param, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " records, " + BitConverter.ToString((byte[])records));

            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            // After Dispose, the tests expect any further call to throw COMException.
            server.Dispose();
        }
    }
}
