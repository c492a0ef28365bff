namespace Numerics
{
  /// <summary>
  /// The handler for selection changes; it carries WebRequestEventArgs as its event data.
  /// </summary>
  delegate void SelectionChangedHandler(object sender, WebRequestEventArgs e);
}
