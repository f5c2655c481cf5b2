/*
 * Checks how DebugInfo reads the offset, line and module entries in the .dbg file beside a .bc
 * path. It maps an offset to the last entry at or before it and reads the source lines around that
 * line.
 */
using System;
using System.IO;
using belvezo.twl;
using Xunit;

namespace belvezo.Tests
{
	public class DebugInfoTests : IDisposable
	{
		readonly string dir = Directory.CreateTempSubdirectory().FullName;

		public void Dispose() => Directory.Delete(dir, true);

		[Fact]
		public void FindsModuleLineAndCodeLines()
		{
			File.WriteAllText(Path.Combine(dir, "prog.dbg"), "0\t1\tmain.twl\n10\t4\tmain.twl\n");
			File.WriteAllLines(Path.Combine(dir, "main.twl"), new[] { "l1", "l2", "l3", "l4", "l5", "l6" });
			DebugInfo info = new DebugInfo(Path.Combine(dir, "prog.bc"));

			DebugInfoItem item = info.GetDebugInfoAt(12);
			Assert.Equal("main.twl", item.Module);
			Assert.Equal(4, item.LineNr);
			Assert.Equal(new[] { "l3", "l4", "l5" }, item.GetCodeLines(1));
			Assert.Equal(new[] { "l1", "l2", "l3" }, info.GetDebugInfoAt(9).GetCodeLines(2));
		}

		[Fact]
		public void MissingFilesGiveNoCodeLines()
		{
			DebugInfoItem item = new DebugInfo(Path.Combine(dir, "none.bc")).GetDebugInfoAt(3);
			Assert.Equal("none.bc", item.Module);
			Assert.Equal(0, item.LineNr);
			Assert.Empty(item.GetCodeLines(2));

			File.WriteAllText(Path.Combine(dir, "prog.dbg"), "0\t7\tgone.twl\n");
			item = new DebugInfo(Path.Combine(dir, "prog.bc")).GetDebugInfoAt(3);
			Assert.Equal(7, item.LineNr);
			Assert.Empty(item.GetCodeLines(2));
		}
	}
}
