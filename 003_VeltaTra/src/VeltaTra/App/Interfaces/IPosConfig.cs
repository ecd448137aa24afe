/*
 * POS connection settings: address, port, credentials, enabled flag and wallet ids, with a
 * conversion to IikoPosAuthenticateData. WalletId picks the main wallet when ClientExtensions
 * looks up a balance.
 */
using System;
using Awesome.Iiko.Pos.Models;
using QuaneFen.Models;

namespace VeltaTra.App.Interfaces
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

        IikoPosAuthenticateData ToAuthenticateData();
    }
}
