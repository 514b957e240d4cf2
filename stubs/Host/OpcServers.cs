// Stands in for the OPC servers of the device: starts the simulated OPC DA and OPC UA servers of stubs/OpcLabs
// on the items of the data file, prints every value change, and adds the console commands
//   set <item> <value>                   change an item's value (quality Good), e.g. set Plant.Line1.Temperature 80.5
//   quality <item> good|uncertain|bad    change an item's quality
//   list                                 print every item with its value and quality
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using TELTATRA.Stubs.OpcServers;

namespace TELTATRA.Stubs.Host
{
    internal sealed class OpcServers : IDisposable
    {
        private readonly SimulatedOpcServer _da;
        private readonly SimulatedOpcServer _ua;

        private OpcServers(AddressSpace items)
        {
            var settings = ConfigurationManager.AppSettings;
            _da = SimulatedOpcServer.StartDa(items, settings["OpcDaServerAddress"], int.Parse(settings["OpcDaServerPort"]),
                settings["OpcDaProgIds"].Split(',').Select(p => p.Trim()).ToArray());
            try
            {
                _ua = SimulatedOpcServer.StartUa(items, settings["OpcUaServerUrl"]);
            }
            catch
            {
                _da.Dispose();
                throw;
            }
            Console.WriteLine($"Started {_da.Name}");
            Console.WriteLine($"Started {_ua.Name} ({settings["OpcUaServerUrl"]})");
        }

        public static OpcServers Start()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["OpcItemsFile"]);
            var items = AddressSpace.Load(file);
            items.Changed += item => Console.WriteLine($"{item.Path} = {item.State.Value} ({item.State.Quality})");
            Program.Commands["set"] = args => items.Set(Item(args, 2), string.Join(" ", args.Skip(1)));
            Program.Commands["quality"] = args => items.SetQuality(Item(args, 2), (ItemQuality)Enum.Parse(typeof(ItemQuality), args[1], true));
            Program.Commands["list"] = args =>
            {
                foreach (var item in items.Items)
                    Console.WriteLine($"{item.Path} ({item.Type.Name}) = {item.State.Value} ({item.State.Quality})");
            };
            return new OpcServers(items);
        }

        public void Dispose()
        {
            _da.Dispose();
            _ua.Dispose();
        }

        private static string Item(string[] args, int count) =>
            args.Length >= count ? args[0] : throw new ArgumentException("Usage: set <item> <value> | quality <item> good|uncertain|bad");
    }
}
