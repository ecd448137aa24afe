// Stand-in for iikoFront's part (a host program, not rebuilt): fills the in-memory terminal from
// terminal.json, creates Plugin.EntryPoint as the terminal does, raises the notification for each
// cashier action typed on standard input, and disposes the plugin at the end of input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Terminal
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "veltatra-terminal");
            var terminal = new InMemoryTerminal(LoadData(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "terminal.json")), folder)
            {
                LogWriter = Console.Out
            };
            PluginContext.Initialize(terminal);

            var plugin = new Plugin.EntryPoint();
            Console.WriteLine("Plugin loaded. Cashier actions: change N, storno N, delete N, pay N (payment screen), shift (open a cash shift).");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    var number = parts.Length > 1 ? int.Parse(parts[1]) : 0;
                    switch (parts.FirstOrDefault())
                    {
                        case null:
                            break;
                        case "change":
                            terminal.ChangeOrder(number);
                            break;
                        case "storno":
                            terminal.StornoOrder(number);
                            break;
                        case "delete":
                            terminal.DeleteOrder(number);
                            break;
                        case "pay":
                            terminal.NavigateToPaymentScreen(number);
                            Console.WriteLine("Payments of №{0}: {1}", number, JsonConvert.SerializeObject(terminal.FindOrderByNumber(number).Payments.Select(item => new { item.Type.Name, item.Sum })));
                            break;
                        case "shift":
                            terminal.OpenCafeSession();
                            break;
                        default:
                            Console.WriteLine("Unknown action '{0}'.", line);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Action '{0}' failed: {1}", line, e.Message);
                }
            }

            plugin.Dispose();
            return 0;
        }

        /// <summary>
        /// Reads the terminal's data; an order's OpenMinutesAgo, BillMinutesAgo and
        /// CloseMinutesAgo give its times relative to now.
        /// </summary>
        public static TerminalData LoadData(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            foreach (var order in json["Orders"].Concat(json["DeliveryOrders"]).OfType<JObject>())
            {
                foreach (var name in new[] { "Open", "Bill", "Close" })
                {
                    if (order[name + "MinutesAgo"] != null)
                    {
                        order[name + "Time"] = DateTime.Now.AddMinutes(-(int)order[name + "MinutesAgo"]);
                    }
                }
            }
            return json.ToObject<TerminalData>(JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new DataContractResolver() }));
        }

        /// <summary>
        /// Reads each interface of the terminal API as the stand-in's class for it.
        /// </summary>
        private class DataContractResolver : DefaultContractResolver
        {
            private static readonly Dictionary<Type, Type> Classes = new Dictionary<Type, Type>
            {
                { typeof(IOrderRootItem), typeof(OrderProductItem) },
                { typeof(IOrderModifierItem), typeof(OrderModifierItem) },
                { typeof(IProduct), typeof(Product) },
                { typeof(IOrderGuest), typeof(OrderGuest) },
                { typeof(IPaymentItem), typeof(PaymentItem) },
                { typeof(IPaymentType), typeof(PaymentType) },
                { typeof(IClient), typeof(Client) },
                { typeof(IPhone), typeof(Phone) }
            };

            protected override JsonContract CreateContract(Type objectType) =>
                base.CreateContract(Classes.TryGetValue(objectType, out var type) ? type : objectType);
        }
    }
}
