// Stands in for the phone: it starts the app against the three API roots given on its command line
// (tickets, utilities, help desk), then reads touches from standard input until it ends.
using System;
using System.Collections.Concurrent;
using System.Threading;
using MELRAVEX.WELLEVIO.Administration.Tickets.Mobile;

namespace Phone
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 3)
            {
                Helper.RestUrl = args[0];
                Helper.UtilitiesApiUrl = args[1];
                Helper.HelpDeskApiUrl = args[2];
            }
            var phone = new Phone(Console.Out);
            phone.Start();
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            while (phone.Crashes.Count == 0)
            {
                Console.WriteLine(phone.Screen());
                string command = null;
                phone.Loop.RunUntil(() => lines.TryTake(out command) || lines.IsCompleted || phone.Crashes.Count > 0, TimeSpan.MaxValue);
                if (command == null)
                    break;
                Console.WriteLine("> " + command);
                phone.Execute(command);
            }
            return phone.Crashes.Count == 0 ? 0 : 1;
        }
    }
}
