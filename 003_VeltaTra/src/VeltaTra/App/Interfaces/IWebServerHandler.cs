/*
 * Contract to start, stop and restart a web server handler.
 */
namespace VeltaTra.App.Interfaces
{
    public interface IWebServerHandler
    {
        void Restart();

        void Start();

        void Stop();
    }
}
