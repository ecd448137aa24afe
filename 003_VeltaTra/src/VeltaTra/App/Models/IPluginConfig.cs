/*
 * Plugin settings contract holding a key and a success flag.
 */
namespace VeltaTra.App.Models
{
    public interface IPluginConfig
    {
        bool IsSuccess { get; set; }
        string Key { get; set; }
    }
}
