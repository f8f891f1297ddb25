// Starts the accounting service's stand-in: Server ADDRESS RFC:PASSWORD [RFC:PASSWORD ...]
using System;
using System.Collections.Generic;
using System.Threading;

namespace MisKuentas.Server
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Uso: Server http://localhost:8080/ RFC:contraseña [RFC:contraseña ...]");
                return 1;
            }

            Dictionary<string, string> accounts = new Dictionary<string, string>();

            for (int i = 1; i < args.Length; i++)
            {
                string[] account = args[i].Split(new[] { ':' }, 2);
                accounts[account[0]] = account.Length > 1 ? account[1] : "";
            }

            new AccountingServer(args[0], accounts).Start();
            Console.WriteLine($"Escuchando en {args[0]}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
