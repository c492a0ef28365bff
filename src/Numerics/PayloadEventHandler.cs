using System.Windows.Forms;

namespace Numerics
{
  /// <summary>
  /// The handler for an event about a byte payload; the event data arrives in PayloadEventArgs.
  /// </summary>
  delegate void PayloadEventHandler(object sender, PayloadEventArgs e);
}
