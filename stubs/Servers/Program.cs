// Runs the stand-ins of the loyalty service and the POS integration API on loopback until the end
// of standard input; each line typed is pushed to the connected plugin as a channel command, but
// "down" and "up", which make the loyalty service's REST routes answer 503 and then answer again.
using System;

namespace Servers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var loyaltyPort = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var posPort = args.Length > 1 ? int.Parse(args[1]) : 5081;
            var token = args.Length > 2 ? args[2] : "plugin-token";

            using (var pos = Start(new PosServer(posPort, "pos-user", "pos-password")))
            using (var loyalty = Start(new LoyaltyServer(loyaltyPort, token)
            {
                PosAddress = "127.0.0.1",
                PosPort = posPort,
                PosLogin = "pos-user",
                PosPassword = "pos-password",
                WalletId = Guid.Parse("5b0b9b43-7a43-4c1d-9d55-6e0b1a3c0001"),
                DepositWalletId = Guid.Parse("5b0b9b43-7a43-4c1d-9d55-6e0b1a3c0002")
            }))
            {
                pos.Wallets[loyalty.WalletId] = 420m;
                pos.Wallets[loyalty.DepositWalletId] = 1000m;
                Console.WriteLine($"Loyalty service on http://127.0.0.1:{loyaltyPort}/ (token '{token}'), POS API on http://127.0.0.1:{posPort}/");
                Console.WriteLine("Type a channel command to push: restart_web, stop_web, start_web, restart_notification, stop_notification,");
                Console.WriteLine("start_notification, update_pos_data {json}, change_config {json}, send_info {\"info\":\"..\"}, get_orders {json}; down, up.");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "down" || line.Trim() == "up")
                    {
                        loyalty.Down = line.Trim() == "down";
                    }
                    else if (line.Trim().Length > 0)
                    {
                        try
                        {
                            loyalty.Push(line);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Not pushed: " + e.Message);
                        }
                    }
                }
            }
            return 0;
        }

        private static T Start<T>(T server)
            where T : JsonHttpServer
        {
            server.Out = Console.Out;
            server.Start();
            return server;
        }
    }
}
