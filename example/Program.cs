// The start: does the POS host's part for the DrabeDex plug-in on the stand-in host
// (stubs/Resto.Front.Api) and no more. It loads the host's data from an input file, constructs the
// plug-in as the host does, plays the file's host events, disposes the plug-in and prints what the
// host shows. The plug-in's log goes to standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Stub;

namespace DrabeDex.Example
{
    internal static class Program
    {
        private const string CopyButton = "cyveTia cheque copy";

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono DrabeDex.Example.exe input.json");
                return 2;
            }

            var input = JObject.Parse(File.ReadAllText(args[0]));
            var host = Host.Start(input["host"].ToObject<HostData>());

            var plugin = new Resto.Front.Api.DrabeDex.DrabeDex();
            host.Show(PluginContext.IsShutDown ? "the plug-in shut itself down" : "the plug-in started");

            foreach (var hostEvent in input["events"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                Play(host, hostEvent);

            plugin.Dispose();
            host.Show($"{Environment.NewLine}the plug-in was disposed: buttons left {host.Buttons.Count}, " +
                $"cheque task processors left {host.Processors.Count}, notification observers left: {host.HasNotificationObservers}");
            return 0;
        }

        /// <summary>An event is an object with one of the keys below, and an optional "note".</summary>
        private static void Play(Host host, JObject hostEvent)
        {
            var property = hostEvent.Properties().First(p => p.Name != "note");
            host.Show("");
            host.Show($"== {property.Name}: {hostEvent["note"] ?? property.Value.ToString(Formatting.None)}");
            try
            {
                var value = property.Value;
                switch (property.Name)
                {
                    case "cheque":
                        PrintCheque(host, (JObject)value);
                        host.Show("the cheque passed");
                        break;
                    case "copyButton":
                        host.Answers.Enqueue(value.Type == JTokenType.Null ? null : (object)(int)value);
                        host.PressPluginsMenuButton(CopyButton);
                        break;
                    case "organizationDetails":
                        host.Answers.Enqueue((bool)value["ok"]);
                        host.EditOrganizationDetails(host.Order((int)value["order"]));
                        break;
                    case "culture":
                        var cultures = value as JObject;
                        host.ChangeCulture(Culture(cultures?["culture"]), Culture(cultures?["uiCulture"]));
                        host.Show($"current culture {CultureInfo.CurrentCulture.Name}, UI culture {CultureInfo.CurrentUICulture.Name}");
                        break;
                    case "cafeSessionOpenedHoursAgo":
                        host.Data.CafeSessionOpenedHoursAgo = (double?)value;
                        break;
                    default:
                        host.Show("unknown event");
                        break;
                }
            }
            catch (Exception ex)
            {
                host.Show($"{ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// The cheque's fields as ChequeTask names them; its order ("order", or "pastOrder" for an order of
        /// a closed session) and its sales' products ("product") by number. "orderPayments" are the payments
        /// that the order carries when the cashier prints this cheque.
        /// </summary>
        private static void PrintCheque(Host host, JObject json)
        {
            var chequeTask = json.ToObject<ChequeTask>();
            var order = json["order"] == null ? null : host.Order((int)json["order"]);
            var pastOrder = json["pastOrder"] == null ? null : host.Data.PastOrders.First(o => o.Number == (int)json["pastOrder"]);
            chequeTask.OrderId = (order ?? pastOrder).Id;
            foreach (var (sale, product) in chequeTask.Sales.Zip(json["sales"] ?? new JArray(), (s, j) => (s, host.Product((string)j["product"]))))
            {
                sale.ProductId = product.Id;
                sale.Name = sale.Name ?? product.Name;
            }
            if (json["orderPayments"] != null)
                order.Payments = json["orderPayments"].ToObject<List<PaymentItem>>();

            host.PrintCheque(chequeTask, pastOrder?.Id);
        }

        private static CultureInfo Culture(JToken name) =>
            name == null || name.Type == JTokenType.Null ? null : new CultureInfo((string)name);
    }
}
