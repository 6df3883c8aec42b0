using System;
using System.Collections.Generic;

/// <summary>
/// Wraps a double with implicit conversions to and from double and IdleNumber. Operators unwrap
/// with Shave, compute on double and wrap the result again.
/// </summary>
public struct BeardyDouble
{
	private int _time;
	private double _value;

	public BeardyDouble (double number)
	{
		_time = 0;
		_value = 0;
		Grow (number);
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current <see cref="BeardyDouble"/>.
	/// </summary>
	/// <returns><c>true</c> if the specified object is equal to the current <see cref="BeardyDouble"/>; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		if(obj == null)
		{
			return false;
		}
		bool srcCast = true;
		BeardyDouble bSrc = 0;
		try
		{
			// Unboxing ignores user-defined conversions, so only a boxed BeardyDouble gets
			// through; a boxed double lands in the catch.
			bSrc = (BeardyDouble)obj;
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
		double bDest;
		try
		{
			bDest = (double)obj;
			if((object)bSrc == null)
			{
				return false;
			}
		}
		catch(Exception e)
		{
			return false;
		}
		return base.Equals ((BeardyDouble)bDest) && (BeardyDouble)bDest == this;
	}

	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>A hash code for the current <see cref="BeardyDouble"/>.</returns>
	public override int GetHashCode()
	{
		// Takes _time in as base.Equals does, so instances equal under Equals hash alike.
		return _value.GetHashCode() ^ _time.GetHashCode ();
	}
	
	/// <summary>
	/// Conversion helper from a list of doubles into a list of beardy doubles.
	/// </summary>
	/// <returns>The beardy list from double list.</returns>
	public static List<BeardyDouble> BeardyListFromDoubleList(List<double> source)
	{
		List<BeardyDouble> list = null;
		// A null list gives null, not an empty list. Count and order are kept.
		if(source == null)
		{
			return list;
		}
		
		list = new List<BeardyDouble>();
		foreach (double d in source)
		{
			BeardyDouble bean = d;
			list.Add(bean);
		}
		return list;
	}
	
	/// <summary>
	/// Conversion helper from a list of beardy doubles into a list of doubles readily usable.
	/// </summary>
	/// <returns>The double list from beardy list.</returns>
	public static List<double> DoubleListFromBeardyList(List<BeardyDouble> source)
	{
		List<double> list = null;
		if(source == null)
		{
			return list;
		}
		
		list = new List<double>();
		foreach (BeardyDouble bean in source)
		{
			double d = (double)bean;
			list.Add(d);
		}
		return list;
	}
	
	/// <summary>
	///  Converts the value of the current <see cref="BeardyDouble"/> object to its equivalent string representation. 
	/// </summary>
	/// <returns> The string representation of the value of this instance.</returns>
	public override string ToString()
	{
		// Formats with the current culture, so 1.5 can print as 1,5.
		return Shave().ToString();
	}
	
	/// <summary>
	///  Converts the value of the current <see cref="BeardyDouble"/> object to its equivalent string representation. 
	/// </summary>
	/// <returns> The string representation of the value of this instance as specified by format.</returns>
	public string ToString(string format)
	{
		return Shave().ToString(format);
	}

	/// <summary>
	/// Stores the value.
	/// </summary>
	/// <param name="number">Original.</param>
	private void Grow(double number)
	{
		_value = number;
	}
	
	/// <summary>
	/// Returns the stored value.
	/// </summary>
	/// <returns>The stored value.</returns>
	public double Shave()
	{
		return _value;
	}
	
	/// <summary>
	/// Implict cast from double to BeardyDouble.
	/// </summary>
	/// <param name="number">Double to be wrapped.</param>
	public static implicit operator BeardyDouble(double number)
	{
		BeardyDouble product = new BeardyDouble(number);
		return product;
	}
	
	/// <summary>
	/// Implict cast from IdleNumber to BeardyDouble.
	/// </summary>
	/// <param name="number">IdleNumber to be wrapped.</param>
	public static implicit operator BeardyDouble(IdleNumber number)
	{
		BeardyDouble product = new BeardyDouble((double)number);
		return product;
	}
	
	/// <summary>
	/// Implicit cast from BeardyDouble to double.
	/// </summary>
	public static implicit operator double(BeardyDouble number)
	{
		return number.Shave ();
	}
	
	/// <summary>
	/// Implicit cast from BeardyDouble to IdleNumber.
	/// </summary>
	public static implicit operator IdleNumber(BeardyDouble number)
	{
		IdleNumber product = (IdleNumber)number.Shave ();
		return product;
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyDouble"/> instances hold the same value.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyDouble"/>.</param>
	/// <param name="b">The second <see cref="BeardyDouble"/>.</param>
	/// <returns><c>true</c> if both values are equal; otherwise, <c>false</c>.</returns>
	public static bool operator ==(BeardyDouble a, BeardyDouble b)
	{
		// Plain double comparison: a wrapper holding NaN is not == to itself, and 0.0 == -0.0 is
		// true.
		return a.Shave() == b.Shave();
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyDouble"/> instances hold different values.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyDouble"/>.</param>
	/// <param name="b">The second <see cref="BeardyDouble"/>.</param>
	/// <returns><c>true</c> if the values differ; otherwise, <c>false</c>.</returns>
	public static bool operator !=(BeardyDouble a, BeardyDouble b)
	{
		// Negation of ==, so two NaN values are !=.
		return !(a.Shave() == b.Shave());
	}

	/// <summary>
	/// Division method for BeardyDouble type.
	/// </summary>
	/// <param name="a">BeardyDouble primary division quantity.</param>
	/// <param name="b">BeardyDouble secondary division quantity.</param>
	/// <returns>Product of division.</returns>
	public static BeardyDouble operator /(BeardyDouble a, BeardyDouble b)
	{
		// Dividing by zero throws nothing: 1 / 0 gives PositiveInfinity and 0 / 0 gives NaN.
		return (BeardyDouble)(a.Shave() / b.Shave());
	}

	/// <summary>
	/// Summation method for BeardyDouble type.
	/// </summary>
	/// <param name="a">BeardyDouble primary transactor to summation.</param>
	/// <param name="b">BeardyDouble secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyDouble operator +(BeardyDouble a, BeardyDouble b)
	{
		return (BeardyDouble)(a.Shave() + b.Shave());
	}

	/// <summary>
	/// Difference method for BeardyDouble type.
	/// </summary>
	/// <param name="a">BeardyDouble primary quantity to be effected by the difference.</param>
	/// <param name="b">BeardyDouble secondary difference effecting quantity.</param>
	/// <returns>Product of difference.</returns>
	public static BeardyDouble operator -(BeardyDouble a, BeardyDouble b)
	{
		return (BeardyDouble)(a.Shave() - b.Shave());
	}
	
	/// <summary>
	/// Greater-than comparison operation method for BeardyDouble type.
	/// Returns true if A is greater than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyDouble primary comparator to greater-than.</param>
	/// <param name="b">BeardyDouble secondary comparator to greater-than.</param>
	/// <returns>Stated relation as true or false boolean literal.</returns>
	public static bool operator >(BeardyDouble a, BeardyDouble b)
	{
		return a.Shave() > b.Shave();
	}	

	/// <summary>
	/// Lesser-than comparison operation method for BeardyDouble type.
	/// Returns true if A is lesser than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyDouble primary comparator to lesser-than.</param>
	/// <param name="b">BeardyDouble secondary comparator to lesser-than.</param>
	/// <returns>Stated relation as true or false boolean literal.</returns>
	public static bool operator <(BeardyDouble a, BeardyDouble b)
	{
		return a.Shave() < b.Shave();
	}

	/// <summary>
	/// Summation method for BeardyDouble and double types.
	/// </summary>
	/// <param name="a">BeardyDouble primary transactor to summation.</param>
	/// <param name="b">Double secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyDouble operator +(BeardyDouble a, double b)
	{
		// Exact match for a double right operand, so a + 1.0 picks this over the BeardyDouble
		// pair.
		return (BeardyDouble)(a.Shave() + b);
	}

	/// <summary>
	/// Numerical decremental operator to passed BeardyDouble instance.
	/// </summary>
	/// <param name="a">BeardyDouble instance to be numerically decremented.</param>
	/// <returns>The resulting BeardyDouble product.</returns>
	public static BeardyDouble operator --(BeardyDouble a)
	{
		// Returns a new wrapper; C# assigns it back and supplies prefix or postfix behaviour
		// itself, so a is not changed here.
		double product = a.Shave();
		--product;
		return (BeardyDouble)product;
	}

	/// <summary>
	/// Numerical incremental operator to passed BeardyDouble instance.
	/// </summary>
	/// <param name="a">BeardyDouble instance to be numerically incremented.</param>
	/// <returns>The resulting BeardyDouble product.</returns>
	public static BeardyDouble operator ++(BeardyDouble a)
	{
		double product = a.Shave();
		// Past 2^53 the added 1 can be lost to rounding: 9007199254740992 + 1 stays
		// 9007199254740992.
		++product;
		return (BeardyDouble)product;
	}
}
