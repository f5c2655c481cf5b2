/*
 * Lists device models with fixed numeric values; each Description attribute holds the name to
 * display for that model.
 */
using System.ComponentModel;

namespace belvezo.Editor
{
	public enum MeltaTroModel
	{
		[Description("meltatro® advanced 16")]
		belveZo16 = 0,
		[Description("meltatro® advanced 32")]
		belveZo32 = 1,
		[Description("meltatro® advanced 64")]
		belveZo64 = 2,
		[Description("meltatro® PLUS D1")]
		meltatroPlusD1 = 3,
		[Description("meltatro® PLUS D2")]
		meltatroPlusD2 = 4,
		[Description("meltatro® PLUS D3")]
		meltatroPlusD3 = 5,
		[Description("meltatro® PLUS D4")]
		meltatroPlusD4 = 6,
	}
}
