/*
 * Contract to start, stop and restart a web server without arguments.
 */
namespace VeltaTra.App.Handlers
{
    public interface IWebServerHandler
    {
        void Restart();
        void Start();
        void Stop();
    }
}
