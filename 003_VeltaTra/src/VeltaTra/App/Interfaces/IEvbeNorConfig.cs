/*
 * Server address and access token, convertible to EvbeNorSettings.
 */
using QuaneFen.Models;

namespace VeltaTra.App.Interfaces
{
    public interface IEvbeNorConfig
    {
        string Server { get; set; }

        string Token { get; set; }

        EvbeNorSettings ToEvbeNorSettings();
    }
}
