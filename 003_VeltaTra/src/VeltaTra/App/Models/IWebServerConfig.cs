/*
 * Web server settings: a port, a list of IPs, and a demo mode with its own IP.
 */
namespace VeltaTra.App.Models
{
    public interface IWebServerConfig
    {
        string DemoIp { get; set; }
        bool IsDemo { get; set; }
        int Port { get; set; }
        string[] Ips { get; set; }
    }
}
