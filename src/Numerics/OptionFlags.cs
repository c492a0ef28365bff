/*
 * Defines bit flags for element states such as visibility, selection, focus and editing. With the
 * Flags attribute, combined values print as comma-separated names.
 */
using System;
using System.Windows;

namespace Numerics
{
  [Flags]
  internal enum OptionFlags : int
  {
    /// <summary>
    /// None is zero; testing any flag against it with HasFlag always returns true.
    /// </summary>
    None = 0,
    /// <summary>
    /// Each flag from Visible to Anchored takes its own power-of-two bit. States therefore combine
    /// with bitwise OR and are tested with AND.
    /// </summary>
    Visible = 1,
    Enabled = 2,
    Selected = 4,
    Muted = 8,
    Soloed = 16,
    Pinned = 32,
    Hidden = 64,
    Frozen = 128,
    Highlighted = 256,
    Dirty = 512,
    Readonly = 1024,
    Expanded = 2048,
    Collapsed = 4096,
    Selectable = 8192,
    Draggable = 16384,
    Resizable = 32768,
    Focused = 65536,
    Hovered = 131072,
    Pressed = 262144,
    Armed = 524288,
    Linked = 1048576,
    Bypassed = 2097152,
    Inverted = 4194304,
    Looped = 8388608,
    Clipped = 16777216,
    Normalized = 33554432,
    Anchored = 67108864,
    LegacyMask = 134217725,
    Extended = 26500,
  }
}
