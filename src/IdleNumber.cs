/*
 * Holds a value as number times 1000^range, so it can grow past what reads well and print with K,
 * M, B, T or two-letter suffixes. The constructor runs Normalise, which keeps a finite mantissa
 * below 1000 and, above range 0, at least 1. Arithmetic works on mantissas and ranges, then builds
 * a new value so it is renormalised. Comparisons across ranges subtract and read the sign.
 * ToDataString and TryParse form a round trip through an "e" power of ten.
 */
using System;
using System.Globalization;

/// <summary>
/// A big number: number * 1000^range. Once a value reaches 1000 it moves up a range, so above
/// range 0 the number always lies between 1 and 1000.
/// The mixed operators with BeardyIdleNumber, BeardyInt, int and float make those calls pick one
/// operator instead of being ambiguous with the wrappers' own.
/// </summary>
[Serializable]
public struct IdleNumber
{
	public double number;
	public int range;

	const double Step = 1000.0;
	static readonly string[] Suffixes = { "", "K", "M", "B", "T" };

	public IdleNumber(double number, int range)
	{
		this.number = number;
		this.range = range;
		Normalise();
	}

	public static IdleNumber WithNumberAndRange(double number, int range)
	{
		return new IdleNumber(number, range);
	}

	public static IdleNumber NegativeInfinity()
	{
		return new IdleNumber(double.NegativeInfinity, 0);
	}

	void Normalise()
	{
		// Zero, NaN and infinities keep their mantissa; zero always goes to range 0, and so does a
		// negative range.
		if (number == 0 || double.IsNaN(number) || double.IsInfinity(number))
		{
			if (number == 0 || range < 0)
			{
				range = 0;
			}
			return;
		}
		// Example: 1,500,000 at range 0 becomes 1500 at range 1, then 1.5 at range 2.
		while (Math.Abs(number) >= Step)
		{
			number /= Step;
			range++;
		}
		// A mantissa below 1 moves down a range, but never below range 0, so small values stay
		// plain fractions: 0.5 at range 1 becomes 500 at range 0.
		while (range > 0 && Math.Abs(number) < 1)
		{
			number *= Step;
			range--;
		}
		// A negative range, from the constructor or a division, is folded into the mantissa: 5 at
		// range -1 becomes 0.005 at range 0.
		if (range < 0)
		{
			number *= Math.Pow(Step, range);
			range = 0;
		}
	}

	public bool IsZero()
	{
		return number == 0;
	}

	public IdleNumber RoundDownSmallNumber()
	{
		// Only floors at range 0; above it the fraction stands for real digits (1.5K is 1500), so
		// it is kept.
		return range == 0 ? new IdleNumber(Math.Floor(number), 0) : this;
	}

	/// <summary>
	/// Square and multiply: the bits of |power| pick which squared factors go into result, so 2^5
	/// (binary 101) multiplies 2 and 16 into 32; a negative power returns the reciprocal.
	/// </summary>
	public static IdleNumber Pow(float value, int power)
	{
		IdleNumber result = 1;
		IdleNumber factor = value;
		for (int p = Math.Abs(power); p > 0; p >>= 1)
		{
			if ((p & 1) == 1)
			{
				result *= factor;
			}
			factor *= factor;
		}
		return power < 0 ? 1 / result : result;
	}

	/// <summary>
	/// A higher range is not always the larger value, since -5K outranges 3, so differing ranges
	/// use the sign of a - b.
	/// </summary>
	static int Compare(IdleNumber a, IdleNumber b)
	{
		if (a.range == b.range)
		{
			return a.number.CompareTo(b.number);
		}
		return (a - b).number.CompareTo(0.0);
	}

	public static implicit operator IdleNumber(int value) { return new IdleNumber(value, 0); }
	public static implicit operator IdleNumber(float value) { return new IdleNumber(value, 0); }
	public static implicit operator IdleNumber(double value) { return new IdleNumber(value, 0); }
	/// <summary>
	/// Multiplies the range back out; a range too large for a double gives infinity.
	/// </summary>
	public static explicit operator double(IdleNumber value) { return value.number * Math.Pow(Step, value.range); }
	public static explicit operator float(IdleNumber value) { return (float)(double)value; }
	public static explicit operator int(IdleNumber value) { return (int)(double)value; }

	public static IdleNumber operator -(IdleNumber a)
	{
		return new IdleNumber(-a.number, a.range);
	}

	public static IdleNumber operator +(IdleNumber a, IdleNumber b)
	{
		// NaN or an infinity on either side skips range alignment; the double sum, such as
		// infinity + 5, is returned at range 0.
		if (double.IsNaN(a.number) || double.IsInfinity(a.number) || double.IsNaN(b.number) || double.IsInfinity(b.number))
		{
			return new IdleNumber(a.number + b.number, 0);
		}
		// The larger range goes into a so b is scaled down to it: 2 at range 2 plus 500 at range 1
		// gives 2 + 0.5 = 2.5 at range 2.
		if (a.range < b.range)
		{
			IdleNumber swap = a;
			a = b;
			b = swap;
		}
		// beyond six ranges the smaller number is lost in a double's precision anyway
		if (a.range - b.range > 6)
		{
			return a;
		}
		return new IdleNumber(a.number + b.number / Math.Pow(Step, a.range - b.range), a.range);
	}

	public static IdleNumber operator -(IdleNumber a, IdleNumber b) { return a + -b; }
	/// <summary>
	/// Multiplying adds ranges and dividing subtracts them before renormalising: 500K times 4K is
	/// 2000 at range 2, stored as 2 at range 3 ("2B").
	/// </summary>
	public static IdleNumber operator *(IdleNumber a, IdleNumber b) { return new IdleNumber(a.number * b.number, a.range + b.range); }
	public static IdleNumber operator /(IdleNumber a, IdleNumber b) { return new IdleNumber(a.number / b.number, a.range - b.range); }
	public static bool operator <(IdleNumber a, IdleNumber b) { return Compare(a, b) < 0; }
	public static bool operator >(IdleNumber a, IdleNumber b) { return Compare(a, b) > 0; }
	public static bool operator <=(IdleNumber a, IdleNumber b) { return Compare(a, b) <= 0; }
	public static bool operator >=(IdleNumber a, IdleNumber b) { return Compare(a, b) >= 0; }
	public static bool operator ==(IdleNumber a, IdleNumber b) { return Compare(a, b) == 0; }
	public static bool operator !=(IdleNumber a, IdleNumber b) { return Compare(a, b) != 0; }

	public static IdleNumber operator +(BeardyIdleNumber a, IdleNumber b) { return a.Shave() + b; }
	public static IdleNumber operator +(int a, IdleNumber b) { return (IdleNumber)a + b; }
	public static IdleNumber operator +(float a, IdleNumber b) { return (IdleNumber)a + b; }
	public static IdleNumber operator -(BeardyIdleNumber a, IdleNumber b) { return a.Shave() - b; }
	public static IdleNumber operator -(int a, IdleNumber b) { return (IdleNumber)a - b; }
	public static IdleNumber operator -(float a, IdleNumber b) { return (IdleNumber)a - b; }
	public static IdleNumber operator /(IdleNumber a, BeardyInt b) { return a / (IdleNumber)b; }
	public static IdleNumber operator /(IdleNumber a, int b) { return a / (IdleNumber)b; }
	public static bool operator <(BeardyIdleNumber a, IdleNumber b) { return a.Shave() < b; }
	public static bool operator >(BeardyIdleNumber a, IdleNumber b) { return a.Shave() > b; }
	public static bool operator <(IdleNumber a, BeardyIdleNumber b) { return a < b.Shave(); }
	public static bool operator >(IdleNumber a, BeardyIdleNumber b) { return a > b.Shave(); }
	public static bool operator <(IdleNumber a, BeardyInt b) { return a < (IdleNumber)b; }
	public static bool operator >(IdleNumber a, BeardyInt b) { return a > (IdleNumber)b; }
	public static bool operator <(int a, IdleNumber b) { return (IdleNumber)a < b; }
	public static bool operator >(int a, IdleNumber b) { return (IdleNumber)a > b; }
	public static bool operator <(IdleNumber a, int b) { return a < (IdleNumber)b; }
	public static bool operator >(IdleNumber a, int b) { return a > (IdleNumber)b; }
	public static bool operator <(float a, IdleNumber b) { return (IdleNumber)a < b; }
	public static bool operator >(float a, IdleNumber b) { return (IdleNumber)a > b; }
	public static bool operator <(IdleNumber a, float b) { return a < (IdleNumber)b; }
	public static bool operator >(IdleNumber a, float b) { return a > (IdleNumber)b; }

	/// <summary>
	/// Ranges past T use two letters from "aa": range 5 gives "aa", 6 gives "ab", 31 gives "ba";
	/// the first letter wraps after "z".
	/// </summary>
	static string Suffix(int range)
	{
		if (range < Suffixes.Length)
		{
			return Suffixes[range];
		}
		int index = range - Suffixes.Length;
		return ((char)('a' + index / 26 % 26)).ToString() + (char)('a' + index % 26);
	}

	string Format(double value, string format)
	{
		return value.ToString(format, CultureInfo.InvariantCulture) + Suffix(range);
	}

	public override string ToString()
	{
		return ToRoundedString();
	}

	public string ToRoundedString()
	{
		return Format(number, "0.##");
	}

	public string ToRoundedUpString()
	{
		// Rounds the mantissa up to two decimals first: 1.231 shows as "1.24".
		return Format(Math.Ceiling(number * 100) / 100, "0.##");
	}

	public string ToRoundedShortString()
	{
		double size = Math.Abs(number);
		// Fewer decimals as the mantissa grows: 1.234K prints "1.23K", 12.34K "12.3K", 123.4K
		// "123K".
		return Format(number, size < 10 ? "0.##" : size < 100 ? "0.#" : "0");
	}

	public string ToFullString()
	{
		// Writes the whole expanded value with thousands separators, decimals only at range 0:
		// 1.5M prints "1,500,000".
		return ((double)this).ToString(range == 0 ? "#,0.##" : "#,0", CultureInfo.InvariantCulture);
	}

	/// <summary>The number, and for range above 0 "e" with the power of ten: "1.5e9". TryParse reads it back.</summary>
	public string ToDataString()
	{
		// "R" keeps enough digits for the mantissa to parse back to the same double.
		string text = number.ToString("R", CultureInfo.InvariantCulture);
		return range == 0 ? text : text + "e" + (range * 3);
	}

	public static bool TryParse(string text, out IdleNumber result)
	{
		// result is 0 whenever false is returned.
		result = 0;
		if (string.IsNullOrEmpty(text))
		{
			return false;
		}
		text = text.Trim();
		// The last e splits mantissa from power; only a positive power is read as a range, so
		// "1E-05" falls through and parses as a plain double.
		int split = text.LastIndexOfAny(new char[] { 'e', 'E' });
		double value;
		int power;
		if (split > 0 && int.TryParse(text.Substring(split + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out power) && power > 0
			&& double.TryParse(text.Substring(0, split), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			// The power's remainder mod 3 moves into the mantissa: "2.5e4" gives 25 at range 1
			// (25K); ToDataString always writes a multiple of 3.
			result = new IdleNumber(value * Math.Pow(10, power % 3), power / 3);
			return true;
		}
		if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			result = value;
			return true;
		}
		return false;
	}
}
