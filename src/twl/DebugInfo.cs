using System;
using System.Collections.Generic;
using System.IO;

namespace belvezo.twl
{
	/// <summary>
	/// Reads the .dbg file beside a program: one line per code address with address, line number
	/// and module path relative to the program's folder, tab-separated. It never throws, because
	/// it runs inside the interpreter's catch.
	/// </summary>
	public class DebugInfo
	{
		readonly string programFile;
		readonly SortedDictionary<int, DebugInfoItem> items = new SortedDictionary<int, DebugInfoItem>();

		public DebugInfo(string programFile)
		{
			this.programFile = programFile;
			try
			{
				string folder = Path.GetDirectoryName(programFile);
				foreach (string line in File.ReadAllLines(Path.ChangeExtension(programFile, ".dbg")))
				{
					string[] fields = line.Split('\t');
					int addr, lineNr;
					if (fields.Length >= 3 && int.TryParse(fields[0], out addr) && int.TryParse(fields[1], out lineNr))
						items[addr] = new DebugInfoItem(fields[2], lineNr, Path.Combine(folder, fields[2]));
				}
			}
			catch
			{
				// No or unreadable file: every address falls back to the program file.
			}
		}

		/// <summary>
		/// The entry with the largest address not above pc.
		/// </summary>
		public DebugInfoItem GetDebugInfoAt(int pc)
		{
			DebugInfoItem found = null;
			foreach (KeyValuePair<int, DebugInfoItem> item in items)
			{
				if (item.Key > pc)
					break;
				found = item.Value;
			}
			return found ?? new DebugInfoItem(Path.GetFileName(programFile), 0, null);
		}
	}

	public class DebugInfoItem
	{
		readonly string sourceFile;

		public DebugInfoItem(string module, int lineNr, string sourceFile)
		{
			Module = module;
			LineNr = lineNr;
			this.sourceFile = sourceFile;
		}

		public string Module { get; private set; }

		public int LineNr { get; private set; }

		/// <summary>
		/// The module's source lines from count before to count after LineNr; none when the source
		/// cannot be read.
		/// </summary>
		public List<string> GetCodeLines(int count)
		{
			List<string> result = new List<string>();
			try
			{
				string[] lines = File.ReadAllLines(sourceFile);
				for (int i = System.Math.Max(1, LineNr - count); i <= System.Math.Min(lines.Length, LineNr + count); i++)
					result.Add(lines[i - 1]);
			}
			catch
			{
			}
			return result;
		}
	}
}
