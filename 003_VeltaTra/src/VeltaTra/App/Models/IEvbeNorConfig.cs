/*
 * Settings contract holding a server value and a token.
 */
namespace VeltaTra.App.Models
{
    public interface IEvbeNorConfig
    {
        string Server { get; set; }
        string Token { get; set; }
    }
}
