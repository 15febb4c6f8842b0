using System;
using System.Collections.Generic;
using System.IO;

namespace ini
{
	/// <summary>
	/// Writes single keys of an ini file of [Section] and key=value lines. Sections and keys are
	/// matched without regard to case, and every other line of the file is kept as it was.
	/// </summary>
	public class IniFile
	{
		private readonly string path;

		public IniFile(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// Replaces the value of the key in its section, else adds the key after the section's last
		/// line, else adds the section at the end. Creates the file if it is absent.
		/// </summary>
		public void WriteValue(string section, string key, string value)
		{
			List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
			// Index after the last non-blank line of the section, -1 while the section is not found.
			int end = -1;
			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i].Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					if (end >= 0)
					{
						break;
					}
					if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
					{
						end = i + 1;
					}
				}
				else if (end >= 0 && line != "")
				{
					int eq = lines[i].IndexOf('=');
					if (eq > 0 && string.Equals(lines[i].Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
					{
						lines[i] = lines[i].Substring(0, eq + 1) + value;
						File.WriteAllLines(path, lines);
						return;
					}
					end = i + 1;
				}
			}
			if (end < 0)
			{
				lines.Add("[" + section + "]");
				end = lines.Count;
			}
			lines.Insert(end, key + "=" + value);
			File.WriteAllLines(path, lines);
		}
	}
}
