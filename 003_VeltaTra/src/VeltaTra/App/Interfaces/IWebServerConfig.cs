/*
 * Web server port, allowed IP list, and a demo IP with its on/off flag.
 */
namespace VeltaTra.App.Interfaces
{
    public interface IWebServerConfig
    {
        string DemoIp { get; set; }
        string[] Ips { get; set; }
        bool EnabledDemo { get; set; }
        int Port { get; set; }
    }
}
