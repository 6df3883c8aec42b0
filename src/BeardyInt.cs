using System;
using System.Collections.Generic;

/// <summary>
/// Wraps an int with implicit conversions to and from int and IdleNumber. Operators unwrap with
/// Shave, compute on int and wrap the result again.
/// </summary>
[Serializable]
public struct BeardyInt
{
	private int _time;
	private int _value;

	public BeardyInt (int number)
	{
		_time = 0;
		_value = 0;
		Grow (number);
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current <see cref="BeardyInt"/>.
	/// </summary>
	/// <returns><c>true</c> if the specified object is equal to the current <see cref="BeardyInt"/>; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		if(obj == null)
		{
			return false;
		}
		bool srcCast = true;
		BeardyInt bSrc = 0;
		try
		{
			// Unboxing ignores user-defined conversions, so only a boxed BeardyInt gets through; a
			// boxed int lands in the catch.
			bSrc = (BeardyInt)obj;
			if((object)bSrc == null)
			{
				srcCast = false;
			}
		}
		catch(Exception e)
		{
			srcCast = false;
		}
		
		if(srcCast)
		{
			// ValueType.Equals compares every field, _time included.
			return base.Equals (obj) && bSrc == this;
		}
		int bDest;
		try
		{
			bDest = (int)obj;
			if((object)bSrc == null)
			{
				return false;
			}
		}
		catch(Exception e)
		{
			return false;
		}
		return base.Equals ((BeardyInt)bDest) && (BeardyInt)bDest == this;
	}

	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>A hash code for the current <see cref="BeardyInt"/>.</returns>
	public override int GetHashCode()
	{
		// Takes _time in as base.Equals does, so instances equal under Equals hash alike.
		return _value.GetHashCode() ^ _time.GetHashCode ();
	}
	
	/// <summary>
	/// Conversion helper from a list of ints into a list of beardy ints.
	/// </summary>
	/// <returns>The beardy list from int list.</returns>
	public static List<BeardyInt> BeardyListFromIntList(List<int> source)
	{
		List<BeardyInt> list = null;
		// A null list gives null, not an empty list. Count and order are kept.
		if(source == null)
		{
			return list;
		}
		
		list = new List<BeardyInt>();
		foreach (int i in source)
		{
			BeardyInt bean = i;
			list.Add(bean);
		}
		return list;
	}
	
	/// <summary>
	/// Conversion helper from a list of beardy ints into a list of ints readily usable.
	/// </summary>
	/// <returns>The int list from beardy list.</returns>
	public static List<int> IntListFromBeardyList(List<BeardyInt> source)
	{
		List<int> list = null;
		if(source == null)
		{
			return list;
		}
		
		list = new List<int>();
		foreach (BeardyInt bean in source)
		{
			int i = (int)bean;
			list.Add(i);
		}
		return list;
	}

	/// <summary>
	///  Converts the value of the current <see cref="BeardyInt"/> object to its equivalent string representation. 
	/// </summary>
	/// <returns> The string representation of the value of this instance.</returns>
	public override string ToString()
	{
		return Shave().ToString();
	}
	
	/// <summary>
	///  Converts the value of the current <see cref="BeardyInt"/> object to its equivalent string representation. 
	/// </summary>
	/// <returns> The string representation of the value of this instance as specified by format.</returns>
	public string ToString(string format)
	{
		// Standard .NET numeric format: "N0" turns 1234567 into 1,234,567 under an English
		// culture.
		return Shave().ToString(format);
	}

	/// <summary>
	/// Stores the value.
	/// </summary>
	/// <param name="number">Original.</param>
	private void Grow(int number)
	{
		_value = number;
	}
	
	/// <summary>
	/// Returns the stored value.
	/// </summary>
	/// <returns>The stored value.</returns>
	public int Shave()
	{
		return _value;
	}

	public int CompareTo(BeardyInt other)
	{
		return Shave().CompareTo(other.Shave());
	}
	
	/// <summary>
	/// Implict cast from int to BeardyInt.
	/// </summary>
	/// <param name="number">Int to be wrapped.</param>
	public static implicit operator BeardyInt(int number)
	{
		BeardyInt product = new BeardyInt(number);
		return product;
	}
	
	/// <summary>
	/// Implict cast from IdleNumber to BeardyInt.
	/// </summary>
	/// <param name="number">IdleNumber to be wrapped.</param>
	public static implicit operator BeardyInt(IdleNumber number)
	{
		BeardyInt product = new BeardyInt((int)number);
		return product;
	}
	
	/// <summary>
	/// Implicit cast from BeardyInt to int.
	/// </summary>
	public static implicit operator int(BeardyInt number)
	{
		return number.Shave ();
	}
	
	/// <summary>
	/// Implicit cast from BeardyInt to IdleNumber.
	/// </summary>
	public static implicit operator IdleNumber(BeardyInt number)
	{
		IdleNumber product = (IdleNumber)number.Shave ();
		return product;
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyInt"/> instances hold the same value.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyInt"/>.</param>
	/// <param name="b">The second <see cref="BeardyInt"/>.</param>
	/// <returns><c>true</c> if both values are equal; otherwise, <c>false</c>.</returns>
	public static bool operator ==(BeardyInt a, BeardyInt b)
	{
		return a.Shave() == b.Shave();
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyInt"/> instances hold different values.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyInt"/>.</param>
	/// <param name="b">The second <see cref="BeardyInt"/>.</param>
	/// <returns><c>true</c> if the values differ; otherwise, <c>false</c>.</returns>
	public static bool operator !=(BeardyInt a, BeardyInt b)
	{
		return !(a.Shave() == b.Shave());
	}

	/// <summary>
	/// Division method for BeardyInt type.
	/// </summary>
	/// <param name="a">BeardyInt primary division quantity.</param>
	/// <param name="b">BeardyInt secondary division quantity.</param>
	/// <returns>Product of division.</returns>
	public static BeardyInt operator /(BeardyInt a, BeardyInt b)
	{
		// Integer division truncates toward zero (7 / 2 = 3, -7 / 2 = -3), and a zero divisor
		// throws DivideByZeroException.
		return (BeardyInt)(a.Shave() / b.Shave());
	}

	/// <summary>
	/// Summation method for BeardyInt type.
	/// </summary>
	/// <param name="a">BeardyInt primary transactor to summation.</param>
	/// <param name="b">BeardyInt secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyInt operator +(BeardyInt a, BeardyInt b)
	{
		// In the default unchecked context overflow wraps: int.MaxValue + 1 gives int.MinValue.
		return (BeardyInt)(a.Shave() + b.Shave());
	}

	/// <summary>
	/// Difference method for BeardyInt type.
	/// </summary>
	/// <param name="a">BeardyInt primary quantity to be effected by the difference.</param>
	/// <param name="b">BeardyInt secondary difference effecting quantity.</param>
	/// <returns>Product of difference.</returns>
	public static BeardyInt operator -(BeardyInt a, BeardyInt b)
	{
		return (BeardyInt)(a.Shave() - b.Shave());
	}
	
	/// <summary>
	/// Greater-than comparison operation method for BeardyInt type.
	/// Returns true if A is greater than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyInt primary comparator to greater-than.</param>
	/// <param name="b">BeardyInt secondary comparator to greater-than.</param>
	/// <returns>Stated relation as true or false boolean literal.</returns>
	public static bool operator >(BeardyInt a, BeardyInt b)
	{
		return a.Shave() > b.Shave();
	}	

	/// <summary>
	/// Lesser-than comparison operation method for BeardyInt type.
	/// Returns true if A is lesser than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyInt primary comparator to lesser-than.</param>
	/// <param name="b">BeardyInt secondary comparator to lesser-than.</param>
	/// <returns>Stated relation as true or false boolean literal.</returns>
	public static bool operator <(BeardyInt a, BeardyInt b)
	{
		return a.Shave() < b.Shave();
	}

	/// <summary>
	/// Summation method for BeardyInt and int types.
	/// </summary>
	/// <param name="a">BeardyInt primary transactor to summation.</param>
	/// <param name="b">int secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyInt operator +(BeardyInt a, int b)
	{
		// Exact match for an int right operand, so a + 1 picks this over the BeardyInt pair.
		return (BeardyInt)(a.Shave() + b);
	}

	/// <summary>
	/// Numerical decremental operator to passed BeardyInt instance.
	/// </summary>
	/// <param name="a">BeardyInt instance to be numerically decremented.</param>
	/// <returns>The resulting BeardyInt product.</returns>
	public static BeardyInt operator --(BeardyInt a)
	{
		// Returns a new wrapper; C# assigns it back and supplies prefix or postfix behaviour
		// itself, so a is not changed here.
		int product = a.Shave();
		--product;
		return (BeardyInt)product;
	}

	/// <summary>
	/// Numerical incremental operator to passed BeardyInt instance.
	/// </summary>
	/// <param name="a">BeardyInt instance to be numerically incremented.</param>
	/// <returns>The resulting BeardyInt product.</returns>
	public static BeardyInt operator ++(BeardyInt a)
	{
		// Wraps like +: incrementing int.MaxValue gives int.MinValue.
		int product = a.Shave();
		++product;
		return (BeardyInt)product;
	}
}
