/*
 * Declares the callback shape for configuration change notifications.
 */
namespace Numerics
{
  /// <summary>
  /// Takes the usual sender and event-argument pair, with DataEventArgs carrying the change data.
  /// </summary>
  internal delegate void ConfigChangedHandler(object sender, DataEventArgs e);
}
