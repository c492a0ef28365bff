namespace Numerics
{
    using System;
    using System.Collections;

    /// <summary>
    /// Holds key/value pairs read lazily from storage and written back as one byte block; keys and
    /// values are saved through ToString, so they come back as strings.
    /// </summary>
    sealed class SessionStateManager
    {
        internal AccessRights storage;
		internal System.Collections.Hashtable entries = new System.Collections.Hashtable();
        bool loaded = false;

        public SessionStateManager(AccessRights storage)
        {
            this.storage = storage;
        }

        void EnsureLoaded()
        {
            // Load the entries into the hashtable the first time they are needed.
			if (!loaded)
			{
				// Load to hashtable
				Load();
				loaded = true;
			}
        }

        public void Flush()
        {
            Save();
        }

        internal bool Save()
        {
            byte[] b = SerializeEntries();
            if (b == null)
            {
                b = new byte[0];
            }
            if (b != null)
            {
                storage.SaveState(b);
            }
            return false;
        }

        internal void Load()
        {
            // Set before reading so a Load called directly is not repeated by EnsureLoaded.
            loaded = true;
            byte[] b = storage.LoadState();

            // An empty or missing block leaves the existing entries untouched.
            if (b != null && b.Length > 0)
            {
                ParseEntries(b);
            }
        }

        internal void SaveChanges()
        {
            Save();
        }

        internal void Initialize()
        {
            EnsureLoaded();
        }

        internal void Persist()
        {
            Save();
        }

        byte[] SerializeEntries()
        {
            StateWriter writer = new StateWriter();
            // Each pair is written as two entries, key then value, which ParseEntries relies on
            // when it reads them back two at a time.
            foreach (string b in entries.Keys)
            {
                writer.WriteEntry(b.ToString());
                object c = entries[b];
                writer.WriteEntry(c == null ? null : c.ToString());
            }
            return writer.ToBytes();
        }

        void ParseEntries(byte[] bytes)
        {
			entries.Clear();

			if (bytes != null)
			{
				// Convert the byte array to a string before we start parsing.
				string s = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

				ArrayList al = SplitEntries(s);

				// Add the values to the hashtable
				for (int i = 0; i < al.Count; i += 2)
				{
					// Assumes an even entry count; a trailing key with no value would index past
					// the end of the list.
					entries[al[i]] = al[i+1];
				}
			}
        }

        internal static ArrayList SplitEntries(string text)
        {
            ArrayList al = new ArrayList();

            if (text == null || text.Length == 0)
            {
                return al;
            }

			int i = 0;
			int iBegPos = i;
			while (i < text.Length)
            {
                // Find next special character... if there is one
                int iFindPos = text.IndexOf('`', i);
				if (iFindPos == -1)
				{
					//
					// No more special characters, add the rest of the entry, from its start
					// (escaped backticks included) and with the same markers as below
					//
					string s = text.Substring(iBegPos, text.Length - iBegPos);
					s = s == "!" ? String.Empty : s == "~!" ? "!" : StringEscaper.Unescape(s);
					al.Add(s);
					break;
				}
				// A backtick preceded by a tilde is escaped data, so the scan skips it and keeps
				// the current entry open.
				if (iFindPos > 0 && text[iFindPos-1] == '~')
				{
					i = iFindPos + 1;
					continue;
				}

				// If the value string is empty (0 length) then we encoded the NULL pointer.
				if (iFindPos == iBegPos)
				{
					al.Add(null);
				}
				else
				{
					string s = text.Substring(iBegPos, iFindPos-iBegPos);
					// The writer stores an empty string as "!" and a real "!" as "~!", so these
					// two markers are mapped back here, before unescaping.
					if (s == "!")
					{
						s = String.Empty;
					}
					else if (s == "~!")
					{
						s = "!";
					}
					else
					{
						s = StringEscaper.Unescape(s);
					}
					al.Add(s);
				}

				// Move along
				i = iFindPos + 1;
				iBegPos = i;
			}

			return al;
        }

    }
}
