/*
 * Signature for warnings, which reuse InfoEventArgs instead of a separate type.
 */
namespace VeltaTra.App.WebServer.OldEngine
{
    public delegate void EventOnWarning
    (
        object sender,
        InfoEventArgs args
    );
}
