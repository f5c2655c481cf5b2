using System;
using System.Collections.Generic;
using System.Globalization;

namespace belvezo.twl
{
	/// <summary>
	/// A script value. Binary operations compute this op d, where the interpreter passes the top of
	/// the stack as this. Int, char and boolean count as integers; a double on either side makes
	/// the result a double.
	/// </summary>
	public abstract class TwlData
	{
		public abstract object Value { get; }

		/// <summary>
		/// What _JZ and _JNZ branch on: true only for null and boolean false.
		/// </summary>
		public virtual bool IsNull => false;

		/// <summary>
		/// The value of an int, char or boolean as int; null for every other kind.
		/// </summary>
		protected virtual int? IntValue => null;

		/// <summary>
		/// Any number as double; null for every other kind.
		/// </summary>
		protected virtual double? NumValue => IntValue;

		/// <summary>
		/// A shallow copy: scalars become independent values, while arrays, lists and objects share
		/// their storage with the original.
		/// </summary>
		public TwlData Clone() => (TwlData)MemberwiseClone();

		public TwlData Not() => new TwlBoolean(IsNull);

		/// <summary>
		/// A string on either side joins the texts.
		/// </summary>
		public TwlData Add(TwlData d)
		{
			if (this is TwlString || d is TwlString)
				return new TwlString(ToString() + d.ToString());
			return Arith(d, "+", (a, b) => a + b, (a, b) => a + b);
		}

		public TwlData Sub(TwlData d) => Arith(d, "-", (a, b) => a - b, (a, b) => a - b);
		public TwlData Mul(TwlData d) => Arith(d, "*", (a, b) => a * b, (a, b) => a * b);
		public TwlData Div(TwlData d) => Arith(d, "/", (a, b) => a / NonZero(b), (a, b) => a / b);
		public TwlData Mod(TwlData d) => Arith(d, "%", (a, b) => a % NonZero(b), (a, b) => a % b);
		public TwlData Shl(TwlData d) => Arith(d, "<<", (a, b) => a << b, null);
		public TwlData Shr(TwlData d) => Arith(d, ">>", (a, b) => a >> b, null);
		public TwlData BinAnd(TwlData d) => Arith(d, "&", (a, b) => a & b, null);
		public TwlData BinOr(TwlData d) => Arith(d, "|", (a, b) => a | b, null);
		public TwlData BinXor(TwlData d) => Arith(d, "^", (a, b) => a ^ b, null);

		public TwlData BinNot()
		{
			if (IntValue == null)
				throw new TwlRuntimeException(string.Format("Der Operator ~ ist für {0} nicht definiert", GetType().Name));
			return new TwlInt(~IntValue.Value);
		}

		public bool IsLessThen(TwlData d) => Compare(d, "<") < 0;
		public bool IsGreaterThen(TwlData d) => Compare(d, ">") > 0;
		public bool IsLessOrEqual(TwlData d) => Compare(d, "<=") <= 0;
		public bool IsGreaterOrEqual(TwlData d) => Compare(d, ">=") >= 0;

		/// <summary>
		/// Numbers compare by value (1 equals 1.0); other kinds only equal the same kind with an
		/// equal Value, so null equals only null.
		/// </summary>
		public bool IsEqual(TwlData d)
		{
			if (NumValue != null && d.NumValue != null)
				return NumValue.Value == d.NumValue.Value;
			return GetType() == d.GetType() && Equals(Value, d.Value);
		}

		public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);

		static int NonZero(int b)
		{
			if (b == 0)
				throw new TwlRuntimeException("Division durch Null");
			return b;
		}

		TwlData Arith(TwlData d, string op, Func<int, int, int> fi, Func<double, double, double> fd)
		{
			if (IntValue != null && d.IntValue != null)
				return new TwlInt(fi(IntValue.Value, d.IntValue.Value));
			if (fd != null && NumValue != null && d.NumValue != null)
				return new TwlDouble(fd(NumValue.Value, d.NumValue.Value));
			throw Undefined(op, d);
		}

		/// <summary>
		/// Numbers compare numerically, two strings ordinally.
		/// </summary>
		int Compare(TwlData d, string op)
		{
			if (NumValue != null && d.NumValue != null)
				return NumValue.Value.CompareTo(d.NumValue.Value);
			if (this is TwlString && d is TwlString)
				return string.CompareOrdinal((string)Value, (string)d.Value);
			throw Undefined(op, d);
		}

		TwlRuntimeException Undefined(string op, TwlData d)
		{
			return new TwlRuntimeException(string.Format("Der Operator {0} ist für {1} und {2} nicht definiert", op, GetType().Name, d.GetType().Name));
		}
	}

	public class TwlNull : TwlData
	{
		// DBNull rather than null, so that Value.GetType() and Value.ToString() work on every value.
		public override object Value => DBNull.Value;
		public override bool IsNull => true;
	}

	public class TwlInt : TwlData
	{
		readonly int value;

		public TwlInt(int value) { this.value = value; }

		public override object Value => value;
		protected override int? IntValue => value;
	}

	public class TwlChar : TwlData
	{
		readonly char value;

		public TwlChar(char value) { this.value = value; }

		public override object Value => value;
		protected override int? IntValue => value;
	}

	public class TwlBoolean : TwlData
	{
		public static readonly TwlBoolean True = new TwlBoolean(true);
		public static readonly TwlBoolean False = new TwlBoolean(false);

		readonly bool value;

		public TwlBoolean(bool value) { this.value = value; }

		public override object Value => value;
		public override bool IsNull => !value;
		protected override int? IntValue => value ? 1 : 0;
	}

	public class TwlDouble : TwlData
	{
		readonly double value;

		public TwlDouble(double value) { this.value = value; }

		public override object Value => value;
		protected override double? NumValue => value;
	}

	public class TwlString : TwlData
	{
		readonly string value;

		public TwlString(string value) { this.value = value; }

		public override object Value => value;
	}

	public class TwlArray : TwlData
	{
		readonly TwlData[] value;

		public TwlArray(List<TwlData> list) { value = list.ToArray(); }

		public TwlArray(int count, TwlData fill)
		{
			value = new TwlData[count];
			for (int i = 0; i < count; i++)
				value[i] = fill.Clone();
		}

		public override object Value => value;
		public override string ToString() => string.Concat<TwlData>(value);
	}

	public class TwlList : TwlData
	{
		readonly List<TwlData> value;

		public TwlList(List<TwlData> value) { this.value = value; }

		public override object Value => value;
	}

	/// <summary>
	/// Wraps a host object such as a timer.
	/// </summary>
	public class TwlObject : TwlData
	{
		readonly object value;

		public TwlObject(object value) { this.value = value; }

		public override object Value => value;
	}
}
