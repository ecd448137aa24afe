/*
 * Finds a guest's bonus balance for an order. It takes the client's main phone and the order's
 * payment infos, and picks the program name of the info whose wallet is the configured main
 * wallet. It then returns the balance of the guest's wallet with that name, compared
 * case-insensitively, among the current restaurant's programs.
 */
using Awesome.Iiko.Pos.Models;
using QuaneFen.Models;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using System;
using System.Linq;

namespace VeltaTra.App.Extensions
{
    public static class ClientExtensions
    {
        public static decimal GetBalnce(this IClient client, IOrder order)
        {
            try
            {
                var phone = client.Phones.FirstOrDefault(item => item.IsMain).Value;
                var mainWalletId = PluginContext.PosConfig?.WalletId ?? Guid.Empty;
                var programName = PluginContext.PaymentClient.GetPayments(order.Id, Awesome.Iiko.Pos.Enums.DiscountsMode.IncludeAccepted).Data.Infos
                    .FirstOrDefault(info => info.WalletId == mainWalletId)?.ProgramName;
                // The ?? 0 covers only a null wallet list. A list without a wallet of that name
                // throws instead, as does a client with no main phone, and the catch below turns
                // either into zero.
                var balance = (PluginContext.GuestClient.GetWallets(phone, Awesome.Iiko.Pos.Enums.SearchScopeMode.ProgramsForCurrentRestaurant).Data.Wallets)?.FirstOrDefault(item => item.Name.Equals(programName, StringComparison.OrdinalIgnoreCase)).Balance ?? 0.0m;
                return balance;
            }
            catch (Exception e)
            {
                Serilog.Log.Information(e.Message);
            }
            // Any exception along the way is logged at information level, and zero is returned.
            return decimal.Zero;
        }
    }
}
