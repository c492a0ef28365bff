using System.Windows.Forms;

namespace Numerics
{
  /// <summary>
  /// The handler for strip updates; the event data arrives in PayloadEventArgs.
  /// </summary>
  delegate void StripUpdatedHandler(object sender, PayloadEventArgs e);
}
