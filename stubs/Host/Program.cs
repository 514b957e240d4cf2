// Stands in for the product's outside programs (Core, Dispatcher, Reporting runtime) and the OPC servers of the
// device, as one console program. This file: startup and the console command loop; each part is in its own file
// and adds its commands to Commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TELTATRA.Stubs.Host
{
    internal static class Program
    {
        /// <summary>Console commands: name → handler, given the words after the name.</summary>
        internal static readonly Dictionary<string, Action<string[]>> Commands = new Dictionary<string, Action<string[]>>(StringComparer.OrdinalIgnoreCase);

        private static void Main()
        {
            using (OpcServers.Start())
            using (Core.Start(Dispatcher.Open(), Reporting.Open()))
            {
                Console.WriteLine("Commands: " + string.Join(", ", Commands.Keys) + ", quit");
                for (string line; (line = Console.ReadLine()) != null;)
                {
                    var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0)
                        continue;
                    if (words[0].Equals("quit", StringComparison.OrdinalIgnoreCase))
                        return;
                    if (!Commands.TryGetValue(words[0], out var command))
                    {
                        Console.WriteLine($"Unknown command '{words[0]}'. Commands: " + string.Join(", ", Commands.Keys) + ", quit");
                        continue;
                    }
                    try
                    {
                        command(words.Skip(1).ToArray());
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error: " + e.Message);
                    }
                }
                // Standard input closed (started in the background): serve until the process is stopped.
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
