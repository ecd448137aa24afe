/*
 * Signature for handlers notified of errors, receiving the sender and ErrorEventArgs.
 */
namespace VeltaTra.App.WebServer.OldEngine
{
    public delegate void EventOnError
    (
        object sender,
        ErrorEventArgs args
    );
}
