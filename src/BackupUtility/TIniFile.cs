using System;
using System.IO;

namespace BackupUtility
{
	/// <summary>
	/// An ini file ([Section] lines, each followed by its Key=Value lines) held in a TStringList.
	/// Section and key names match without regard to case; values are kept as they are written.
	/// </summary>
	public class TIniFile
	{
		/// <summary>
		/// Lines holds the whole file, so every lookup rescans it, and Close writes back exactly
		/// what Lines holds.
		/// </summary>
		private string FileName;
		private TStringList Lines = new TStringList();

		public TIniFile(string fileName)
		{
			FileName = fileName;
			if (File.Exists(fileName))
				Lines.LoadFromFile(fileName);
		}

		private bool IsSection(int line)
		{
			// Any line that starts with '[' after blanks ends the section before it, even when it
			// is not a well-formed header.
			return ((string)Lines[line]).TrimStart().StartsWith("[");
		}

		private int FindSection(string section)
		{
			for (int i = 0; i < Lines.Count; i++)
			{
				// The first match wins, so the keys of a repeated section are never found.
				if (string.Compare(((string)Lines[i]).Trim(), "[" + section + "]", true) == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// the line after the last line of the section that starts at line
		/// </summary>
		private int SectionEnd(int line)
		{
			// For the last section this returns Lines.Count, so an Insert there appends.
			for (line++; line < Lines.Count && !IsSection(line); line++)
			{
			}
			return line;
		}

		private int FindKey(string section, string key)
		{
			int start = FindSection(section);
			if (start < 0)
				return -1;
			int end = SectionEnd(start);
			for (int i = start + 1; i < end; i++)
			{
				string line = (string)Lines[i];
				int equal = line.IndexOf('=');
				// Lines with no '=' are skipped.
				if (equal >= 0 && string.Compare(line.Substring(0, equal).Trim(), key, true) == 0)
					return i;
			}
			return -1;
		}

		public string ReadString(string section, string key, string defaultValue)
		{
			int i = FindKey(section, key);
			if (i < 0)
				return defaultValue;
			string line = (string)Lines[i];
			// The value is everything after the first '=', untrimmed, so "a=b=c" gives "b=c".
			return line.Substring(line.IndexOf('=') + 1);
		}

		public void WriteString(string section, string key, string value)
		{
			int i = FindKey(section, key);
			if (i >= 0)
			{
				// The key is rewritten in the caller's case.
				Lines[i] = key + "=" + value;
				return;
			}
			int start = FindSection(section);
			if (start < 0)
			{
				Lines.Add("[" + section + "]");
				Lines.Add(key + "=" + value);
			}
			else
				Lines.Insert(SectionEnd(start), key + "=" + value);
		}

		public void DeleteKey(string section, string key)
		{
			int i = FindKey(section, key);
			if (i >= 0)
				Lines.RemoveAt(i);
		}

		public void EraseSection(string section)
		{
			int start = FindSection(section);
			if (start >= 0)
				Lines.RemoveRange(start, SectionEnd(start) - start);
		}

		/// <summary>
		/// writes the file
		/// </summary>
		public void Close()
		{
			Lines.SaveToFile(FileName);
		}
	}
}
