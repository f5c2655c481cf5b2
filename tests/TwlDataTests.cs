/*
 * Pins down the arithmetic, truth, text, cloning and equality rules of the Twl value types, where
 * a binary operation computes the receiver combined with the argument.
 */
using System.Collections.Generic;
using System.Globalization;
using belvezo.twl;
using Xunit;

namespace belvezo.Tests
{
	public class TwlDataTests
	{
		[Fact]
		public void BinaryOperationsComputeThisOpArgument()
		{
			Assert.Equal(2, new TwlInt(5).Sub(new TwlInt(3)).Value);
			// Integer division truncates, so 7 / 3 gives 2.
			Assert.Equal(2, new TwlInt(7).Div(new TwlInt(3)).Value);
			Assert.True(new TwlInt(1).IsLessThen(new TwlDouble(2)));
			Assert.False(new TwlInt(2).IsLessThen(new TwlInt(1)));
			Assert.True(new TwlString("b").IsGreaterThen(new TwlString("a")));
		}

		[Fact]
		public void OnlyNullAndFalseAreFalsy()
		{
			Assert.True(new TwlNull().IsNull);
			// False counts as null for IsNull, while zero and the empty string do not.
			Assert.True(TwlBoolean.False.IsNull);
			Assert.False(TwlBoolean.True.IsNull);
			Assert.False(new TwlInt(0).IsNull);
			Assert.False(new TwlString("").IsNull);
			Assert.Equal(true, new TwlNull().Not().Value);
			Assert.Equal(false, new TwlInt(0).Not().Value);
		}

		[Fact]
		public void IntegersStayIntegersAndDoublesPromote()
		{
			// 'A' is 65 and True counts as 1, giving the integer 66. A double operand turns the
			// result into a double, so 3 * 2.5 = 7.5.
			TwlData sum = new TwlChar('A').Add(TwlBoolean.True);
			Assert.IsType<TwlInt>(sum);
			Assert.Equal(66, sum.Value);
			TwlData product = new TwlInt(3).Mul(new TwlDouble(2.5));
			Assert.IsType<TwlDouble>(product);
			Assert.Equal(7.5, product.Value);
		}

		[Fact]
		public void TextsJoinAndUseTheInvariantCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			// Under de-DE, 1.5 would print as 1,5, so the expected 1.5a shows that texts use the
			// invariant culture. The null array element adds nothing to the joined text.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal("1.5a", new TwlDouble(1.5).Add(new TwlString("a")).Value);
				Assert.Equal("a1", new TwlString("a").Add(new TwlInt(1)).Value);
				TwlArray array = new TwlArray(new List<TwlData> { new TwlChar('a'), new TwlInt(2), new TwlNull() });
				Assert.Equal("a2", array.ToString());
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FaultsThrowTwlRuntimeException()
		{
			Assert.Throws<TwlRuntimeException>(() => new TwlInt(1).Div(new TwlInt(0)));
			// The character '\0' counts as an integer zero divisor. Double division by zero gives
			// infinity instead of a fault.
			Assert.Throws<TwlRuntimeException>(() => new TwlInt(1).Mod(new TwlChar('\0')));
			Assert.Throws<TwlRuntimeException>(() => new TwlString("a").Sub(new TwlInt(1)));
			Assert.Throws<TwlRuntimeException>(() => new TwlDouble(1).Shl(new TwlInt(1)));
			Assert.Equal(double.PositiveInfinity, new TwlDouble(1).Div(new TwlInt(0)).Value);
		}

		[Fact]
		public void ArraysShareStorageOnCloneWhileScalarsCopy()
		{
			// Each slot gets its own copy of the initial value, yet a cloned array shares its
			// element storage with the original.
			TwlArray array = new TwlArray(2, new TwlInt(0));
			TwlData[] items = (TwlData[])array.Value;
			Assert.NotSame(items[0], items[1]);
			((TwlData[])array.Clone().Value)[0] = new TwlInt(9);
			Assert.Equal(9, items[0].Value);

			TwlData value = new TwlInt(4);
			TwlData copy = value.Clone();
			Assert.NotSame(value, copy);
			Assert.True(copy.IsEqual(value));
		}

		[Fact]
		public void IsEqualComparesValues()
		{
			Assert.True(new TwlInt(1).IsEqual(new TwlDouble(1.0)));
			Assert.True(new TwlString("a").IsEqual(new TwlString("a")));
			Assert.False(new TwlString("1").IsEqual(new TwlInt(1)));
			Assert.True(new TwlNull().IsEqual(new TwlNull()));
			Assert.False(new TwlNull().IsEqual(new TwlInt(0)));
			// False and null are both falsy, but they still differ in value.
			Assert.False(TwlBoolean.False.IsEqual(new TwlNull()));
		}
	}
}
