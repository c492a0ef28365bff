/*
 * Builds a byte image of a sequence of string entries: each entry is escaped, encoded as UTF-8 and
 * followed by a terminator, with separate forms for null and empty strings. WriteEntry appends to
 * an in-memory stream, and ToBytes copies the stream once and caches the copy, so all entries must
 * be written before the first ToBytes call.
 */
namespace Numerics
{
    using System;
    using System.IO;

    sealed class StateWriter
    {
        private static byte[] terminatorBytes = System.Text.Encoding.UTF8.GetBytes(StringEscaper.EntryTerminator);
        private static byte[] emptyMarkerBytes = System.Text.Encoding.UTF8.GetBytes("!");

        internal System.IO.MemoryStream buffer;
        internal byte[] cachedBytes;
        internal byte[] scratch = new byte[200];

        internal StateWriter()
        {
            buffer = new System.IO.MemoryStream();
        }

        internal void WriteEntry(string value)
        {
            // A null entry is a terminator with nothing before it, while an empty string gets the
            // "!" marker first.
            if (value == null)
            {
                buffer.Write(terminatorBytes, 0, terminatorBytes.Length);
            }
            else if (value.Length == 0)
            {
                buffer.Write(emptyMarkerBytes, 0, emptyMarkerBytes.Length);
                buffer.Write(terminatorBytes, 0, terminatorBytes.Length);
            }
            else
            {
                value = StringEscaper.Escape(value);

                // Escapes a literal "!" so the reader does not mistake it for the empty-string
                // marker. Done after escaping, so a real "~!" (escaped "~-!") stays apart from it.
                if (value.Length == 1 && value == "!")
                {
                    value = "~!";
                }

                // Grow the scratch buffer retained in the instance if necessary (this avoids buffer reallocation
                // on every call).
                //
                int iByteCount = System.Text.Encoding.UTF8.GetByteCount(value);

                // E.g. a 500-byte value with the 200-byte buffer grows it to 500; a 250-byte value
                // grows it to 400.
                if (iByteCount > scratch.Length)
                {
                    scratch = new byte[Math.Max(iByteCount, scratch.Length * 2)];
                }

                int iExpandedByteCount = System.Text.Encoding.UTF8.GetBytes(value, 0, value.Length, this.scratch, 0);
                
                // Only the encoded count is written, since the scratch buffer can be longer than
                // this value.
                buffer.Write(scratch, 0, iExpandedByteCount);
                buffer.Write(terminatorBytes, 0, terminatorBytes.Length);
            }
        }

        internal byte[] ToBytes()
        {
            if (cachedBytes != null)
            {
                return cachedBytes;
            }

            // Every WriteEntry call writes at least a terminator, so position 0 means no entry was
            // written.
            if (buffer.Position == 0)
            {
                return null;
            }

            cachedBytes = buffer.ToArray();
            return cachedBytes;
        }

        internal void SetBytes(byte[] bytes)
        {
            cachedBytes = bytes;
        }
    }
}
