/*
 * POS connection settings. IsEnabled is nullable, and OrderChangedHandler treats null as off.
 * WalletId is the wallet that payment limits are requested for.
 */
using System;
using Awesome.Iiko.EvbeNor.Models;

namespace VeltaTra.App.Models
{
    public interface IPosConfig
    {
        string Address { get; set; }
        Credentials Credentials { get; set; }
        string CredentialsString { get; set; }
        bool? IsEnabled { get; set; }
        string Login { get; }
        string Password { get; }
        int? Port { get; set; }
        Guid WalletId { get; set; }
        Guid? DepositWalletId { get; set; }
    }
}
