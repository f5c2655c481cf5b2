/*
 * Checks that TouchAndGoPrograms stores numbered program slots in TouchAndGo.xml in the current
 * working directory, so a fresh instance sees earlier changes.
 */
using System.Collections.Generic;
using System.IO;
using belvezo.Programs;
using Xunit;

namespace belvezo.Tests
{
	public class TouchAndGoProgramsTests
	{
		[Fact]
		public void SlotsPersistInTheWorkingDirectory()
		{
			string cwd = Directory.GetCurrentDirectory();
			string dir = Directory.CreateTempSubdirectory().FullName;
			// The current directory is process-wide, so it is restored in the finally block before
			// the temporary directory is deleted.
			Directory.SetCurrentDirectory(dir);
			try
			{
				TouchAndGoPrograms programs = new TouchAndGoPrograms();
				programs.SetProgram(3, "c");
				programs.SetProgram(1, "a");
				Assert.True(File.Exists(Path.Combine(dir, "TouchAndGo.xml")));

				programs = new TouchAndGoPrograms();
				List<string> seen = new List<string>();
				// Slots set as 3 and then 1 come back in ascending index order, and an unset slot
				// reads as an empty string.
				programs.ForEach((index, package) => seen.Add(index + package));
				Assert.Equal(new[] { "1a", "3c" }, seen);
				Assert.Equal("", programs.GetProgram(2));

				programs.SetProgram(3, "d");
				Assert.Equal("d", new TouchAndGoPrograms().GetProgram(3));
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
				Directory.Delete(dir, true);
			}
		}
	}
}
