namespace Numerics
{
    /// <summary>
    /// The IIR stage last copied in an equalizer view, as XML text. It starts empty, which
    /// EqualizerView's paste reads as "nothing copied".
    /// </summary>
    internal static class ClipboardState
    {
        public static string copiedIirFilter = string.Empty;
    }
}
