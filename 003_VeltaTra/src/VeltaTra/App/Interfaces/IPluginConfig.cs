/*
 * Plugin key, restaurant code and join URL; the key is the fallback for add_guest.
 */
namespace VeltaTra.App.Interfaces
{
    public interface IPluginConfig
    {
        string Key { get; set; }
        string RestaurantCode { get; set; }
        string JoinUsUrl { get; set; }
    }
}
