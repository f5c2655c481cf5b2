using System;

namespace belvezo.twl
{
	/// <summary>
	/// A script fault; EvalAddr turns it into a message with the source line.
	/// </summary>
	public class TwlRuntimeException : Exception
	{
		public TwlRuntimeException(string message) : base(message) { }
	}

	/// <summary>
	/// Unwinds the running frames when the program was unloaded or replaced during a call.
	/// </summary>
	public class ProgramInvalidException : Exception
	{
		public ProgramInvalidException() { }
	}
}
