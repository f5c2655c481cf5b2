/*
 * Declares a parameterless callback type that produces a string.
 */
namespace belvezo.Programs
{
	public delegate string ToStringDelegate();
}
