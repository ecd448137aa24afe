/*
 * Signature for informational notifications that carry InfoEventArgs.
 */
namespace VeltaTra.App.WebServer.OldEngine
{
    public delegate void EventOnInfo
    (
        object sender,
        InfoEventArgs args
    );
}
