namespace Numerics {
    /// <summary>
    /// Arguments of a ChangeEventHandler; the event itself is the news, so it carries no data.
    /// </summary>
    internal sealed class ChangeEventArgs : System.EventArgs {
    }
}
