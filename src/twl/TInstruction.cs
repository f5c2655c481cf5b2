/*
 * Holds one instruction: a type byte, an int address and its data.
 */
namespace belvezo.twl
{
	public struct TInstruction
	{
		public byte instr_type;
		public int addr;
		public TwlData data;
	}
}
