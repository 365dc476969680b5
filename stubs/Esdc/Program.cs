// Stand-in for the invoice-signing device: starts EsdcServer on 127.0.0.1 and logs each request and
// answer on the console until it is stopped.
//   Esdc.exe --port 8778 [--pin 1234] [--tax A=20 ...] [--gsc 1500 ...] [--mssc 2210 ...] [--no-attention] [--uid STUBSDC1]
using System;
using System.Globalization;
using System.Threading;

namespace Esdc
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var server = new EsdcServer(int.Parse(Value(args, "--port") ?? "8778"));
            server.Pin = Value(args, "--pin") ?? server.Pin;
            server.Uid = Value(args, "--uid") ?? server.Uid;
            server.RefuseAttention = Array.IndexOf(args, "--no-attention") >= 0;
            if (Value(args, "--gsc") != null)
                server.Gsc.Clear();
            for (var i = 0; i < args.Length - 1; i++)
            {
                var value = args[i + 1];
                switch (args[i])
                {
                    case "--tax":
                        var parts = value.Split('=');
                        server.TaxRates[parts[0]] = decimal.Parse(parts[1], CultureInfo.InvariantCulture);
                        break;
                    case "--gsc":
                        server.Gsc.Add(value);
                        break;
                    case "--mssc":
                        server.Mssc.Add(value);
                        break;
                }
            }

            server.Start();
            Console.WriteLine($"E-SDC stand-in on http://127.0.0.1:{server.Port}/ (gsc {string.Join(",", server.Gsc)}; mssc {string.Join(",", server.Mssc)})");
            Thread.Sleep(Timeout.Infinite);
        }

        private static string Value(string[] args, string name)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i < args.Length - 1 ? args[i + 1] : null;
        }
    }
}
