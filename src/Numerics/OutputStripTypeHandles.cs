/*
 * Supplies the runtime type handle of OutputStrip.
 */
using System;
using Fenvitro.Briverel.Models;

namespace Numerics
{
  sealed class OutputStripTypeHandles
  {
    internal static RuntimeTypeHandle GetOutputStripTypeHandle()
    {
      // Comes from typeof, so no OutputStrip instance is needed and the same handle returns on
      // every call.
      return typeof(OutputStrip).TypeHandle;
    }
  }
}
