namespace Numerics
{
  /// <summary>
  /// The handler for events about an outgoing web request, given in WebRequestEventArgs.
  /// </summary>
  delegate void WebRequestEventHandler(object sender, WebRequestEventArgs e);
}
