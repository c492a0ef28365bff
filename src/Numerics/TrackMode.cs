/*
 * Names how many tracks an operation addresses.
 */
using System;

namespace Numerics
{
  internal enum TrackMode : int
  {
    /// <summary>
    /// Single is zero, so an unset field reads as Single, not None.
    /// </summary>
    Single = 0,
    Multiple = 1,
    None = 2,
  }
}
