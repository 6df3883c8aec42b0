using System;
using System.Collections.Generic;

/// <summary>
/// Keeps an IdleNumber as its range and number fields and rebuilds it on each Shave. Arithmetic,
/// comparison and formatting are all IdleNumber's own, applied to the rebuilt value and wrapped
/// again.
/// </summary>
[Serializable]
public struct BeardyIdleNumber
{
	private int _range;
	private double _number;

	public BeardyIdleNumber (IdleNumber number)
	{
		_range = 0;
		_number = 0;
		Grow (number);
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current <see cref="BeardyIdleNumber"/>.
	/// </summary>
	/// <returns><c>true</c> if the specified object is equal to the current <see cref="BeardyIdleNumber"/>; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		if(obj == null)
		{
			return false;
		}
		bool srcCast = true;
		BeardyIdleNumber bSrc = 0;
		try
		{
			// Unboxing ignores user-defined conversions, so only a boxed BeardyIdleNumber gets
			// through; anything else lands in the catch.
			bSrc = (BeardyIdleNumber)obj;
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
			// base.Equals compares _range and _number directly, while == compares the two rebuilt
			// IdleNumbers.
			return base.Equals (obj) && bSrc == this;
		}
		IdleNumber bDest;
		try
		{
			bDest = (IdleNumber)obj;
			if((object)bSrc == null)
			{
				return false;
			}
		}
		catch(Exception e)
		{
			return false;
		}
		return base.Equals ((BeardyIdleNumber)bDest) && bDest == (IdleNumber)this;
	}

	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>A hash code for the current <see cref="BeardyIdleNumber"/>.</returns>
	public override int GetHashCode()
	{
		// Hashes the same two fields that base.Equals compares.
		return _range.GetHashCode() ^ _number.GetHashCode ();
	}

	/// <summary>
	/// Conversion helper from a list of idle numbers into a list of beardy idle numbers.
	/// </summary>
	/// <returns>The beardy list from idle number list.</returns>
	public static List<BeardyIdleNumber> BeardyListFromIdleNumberList(List<IdleNumber> source)
	{
		List<BeardyIdleNumber> list = null;
		// A null list gives null, not an empty list. Count and order are kept.
		if(source == null)
		{
			return list;
		}

		list = new List<BeardyIdleNumber>();
		foreach (IdleNumber idleNumber in source)
		{
			BeardyIdleNumber bean = idleNumber;
			list.Add(bean);
		}
		return list;
	}

	/// <summary>
	/// Conversion helper from a list of beardy idle numbers into a list of idle numbers readily usable.
	/// </summary>
	/// <returns>The idle number list from beardy list.</returns>
	public static List<IdleNumber> IdleNumberListFromBeardyList(List<BeardyIdleNumber> source)
	{
		List<IdleNumber> list = null;
		if(source == null)
		{
			return list;
		}

		list = new List<IdleNumber>();
		foreach (BeardyIdleNumber bean in source)
		{
			IdleNumber idleNumber = (IdleNumber)bean;
			list.Add(idleNumber);
		}
		return list;
	}

	/// <summary>
	///  Converts the value of the current <see cref="BeardyIdleNumber"/> object to its equivalent string representation. 
	/// </summary>
	/// <returns> The string representation of the value of this instance.</returns>
	public override string ToString()
	{
		return Shave().ToString();
	}

	/// <summary>
	/// Formulates the data string.
	/// </summary>
	/// <returns>The data string.</returns>
	public string ToDataString()
	{
		// All string forms come from IdleNumber; this struct adds no formatting of its own.
		return Shave().ToDataString();
	}

	/// <summary>
	/// Formulates the full string.
	/// </summary>
	/// <returns>The full string.</returns>
	public string ToFullString()
	{
		return Shave().ToFullString();
	}

	/// <summary>
	/// Formulates the rounded short string.
	/// </summary>
	/// <returns>The rounded short string.</returns>
	public string ToRoundedShortString()
	{
		return Shave().ToRoundedShortString();
	}

	/// <summary>
	/// Formulates the rounded string.
	/// </summary>
	/// <returns>The rounded string.</returns>
	public string ToRoundedString()
	{
		return Shave().ToRoundedString();
	}

	/// <summary>
	/// Formulates the rounded up string.
	/// </summary>
	/// <returns>The rounded up string.</returns>
	public string ToRoundedUpString()
	{
		return Shave().ToRoundedUpString();
	}

	/// <summary>
	/// Stores the number and range.
	/// </summary>
	/// <param name="number">Original.</param>
	private void Grow(IdleNumber number)
	{
		// Both parts are copied into value-type fields, so later changes to the IdleNumber passed
		// in do not reach this wrapper.
		_range = number.range;
		_number = number.number;
	}

	/// <summary>
	/// Rebuilds the stored value.
	/// </summary>
	/// <returns>The stored value.</returns>
	public IdleNumber Shave()
	{
		// Rebuilt from the two stored fields on every call.
		return IdleNumber.WithNumberAndRange(_number, _range);
	}

	public int range
	{
		get { return _range; }
	}

	public double number
	{
		get { return _number; }
	}

	public IdleNumber RoundDownSmallNumber()
	{
		return Shave().RoundDownSmallNumber();
	}

	/// <summary>
	/// Implict cast from IdleNumber to BeardyIdleNumber.
	/// </summary>
	/// <param name="number">IdleNumber to be wrapped.</param>
	public static implicit operator BeardyIdleNumber(IdleNumber number)
	{
		BeardyIdleNumber product = new BeardyIdleNumber(number);
		return product;
	}

	/// <summary>
	/// Implict cast from int to BeardyIdleNumber.
	/// </summary>
	/// <param name="number">Int to be wrapped.</param>
	public static implicit operator BeardyIdleNumber(int number)
	{
		// The int becomes an IdleNumber through IdleNumber's implicit conversion first, since the
		// only constructor takes an IdleNumber.
		BeardyIdleNumber product = new BeardyIdleNumber(number);
		return product;
	}

	/// <summary>
	/// Implict cast from float to BeardyIdleNumber.
	/// </summary>
	/// <param name="number">Float to be wrapped.</param>
	public static implicit operator BeardyIdleNumber(float number)
	{
		// The float goes through IdleNumber's implicit conversion first, as the int does above.
		BeardyIdleNumber product = new BeardyIdleNumber(number);
		return product;
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyIdleNumber"/> instances hold the same value.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyIdleNumber"/>.</param>
	/// <param name="b">The second <see cref="BeardyIdleNumber"/>.</param>
	/// <returns><c>true</c> if both values are equal; otherwise, <c>false</c>.</returns>
	public static bool operator ==(BeardyIdleNumber a, BeardyIdleNumber b)
	{
		return a.Shave() == b.Shave();
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyIdleNumber"/> instances hold different values.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyIdleNumber"/>.</param>
	/// <param name="b">The second <see cref="BeardyIdleNumber"/>.</param>
	/// <returns><c>true</c> if the values differ; otherwise, <c>false</c>.</returns>
	public static bool operator !=(BeardyIdleNumber a, BeardyIdleNumber b)
	{
		// Uses IdleNumber's own != rather than negating ==, so its result follows that operator.
		return a.Shave() != b.Shave();
	}

	/// <summary>
	/// IdleNumber division operator method replacement for BeardyIdleNumber type.
	/// </summary>
	/// <param name="a">BeardyIdleNumber primary dividend.</param>
	/// <param name="b">BeardyIdleNumber divisor.</param>
	/// <returns>BeardyIdleNumber quotient.</returns>
	public static BeardyIdleNumber operator /(BeardyIdleNumber a, BeardyIdleNumber b)
	{
		return (BeardyIdleNumber)(a.Shave() / b.Shave());
	}

	/// <summary>
	/// Summation method for BeardyIdleNumber type.
	/// </summary>
	/// <param name="a">BeardyIdleNumber to be summed.</param>
	/// <param name="b">BeardyIdleNumber to be summed.</param>
	/// <returns>BeardyIdleNumber summation.</returns>
	public static BeardyIdleNumber operator +(BeardyIdleNumber a, BeardyIdleNumber b)
	{
		return (BeardyIdleNumber)(a.Shave() + b.Shave());
	}

	/// <summary>
	/// Subtraction method for BeardyIdleNumber type.
	/// </summary>
	/// <param name="a">BeardyIdleNumber minuend.</param>
	/// <param name="b">BeardyIdleNumber subtrahend.</param>
	/// <returns>BeardyIdleNumber difference.</returns>
	public static BeardyIdleNumber operator -(BeardyIdleNumber a, BeardyIdleNumber b)
	{
		return (BeardyIdleNumber)(a.Shave() - b.Shave());
	}
	
	/// <summary>
	/// Greater-than comparison operation method for BeardyIdleNumber type.
	/// Returns true if A is greater than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyIdleNumber primary comparator.</param>
	/// <param name="b">BeardyIdleNumber secondary comparator.</param>
	/// <returns>Boolean boolean.</returns>
	public static bool operator >(BeardyIdleNumber a, BeardyIdleNumber b)
	{
		return a.Shave() > b.Shave();
	}	

	/// <summary>
	/// Lesser-than comparison operation method for BeardyIdleNumber type.
	/// Returns true if A is lesser than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyIdleNumber primary comparator to lesser-than.</param>
	/// <param name="b">BeardyIdleNumber secondary comparator to lesser-than.</param>
	/// <returns>Boolean boolean.</returns>
	public static bool operator <(BeardyIdleNumber a, BeardyIdleNumber b)
	{
		return a.Shave() < b.Shave();
	}

	// Only against an int: a pair on two wrappers would make each comparison with an IdleNumber
	// ambiguous.
	public static bool operator <=(BeardyIdleNumber a, int b)
	{
		return a.Shave() <= b;
	}

	public static bool operator >=(BeardyIdleNumber a, int b)
	{
		return a.Shave() >= b;
	}

	/// <summary>
	/// Multiplication method for BeardyIdleNumber and float type.
	/// </summary>
	/// <param name="a">BeardyIdleNumber to be multiplied.</param>
	/// <param name="bFloat">Float to multiply the BeardyIdleNumber.</param>
	/// <returns>BeardyIdleNumber multiplication.</returns>
	public static BeardyIdleNumber operator *(BeardyIdleNumber a, float bFloat)
	{
		// The float is converted to IdleNumber first, so two IdleNumbers are multiplied.
		IdleNumber b = bFloat;
		return (BeardyIdleNumber)(a.Shave() * b);
	}

	/// <summary>
	/// Multiplication method for float and BeardyIdleNumber type.
	/// </summary>
	/// <param name="aFloat">Float to be multiplied.</param>
	/// <param name="b">BeardyIdleNumber to multiply the float.</param>
	/// <returns>BeardyIdleNumber multiplication.</returns>
	public static BeardyIdleNumber operator *(float aFloat, BeardyIdleNumber b)
	{
		// The IdleNumber goes on the left and the float is passed as is, not converted first as in
		// the form above.
		return (BeardyIdleNumber)(b.Shave() * aFloat);
	}

	/// <summary>
	/// Multiplication method for BeardyIdleNumber and double type.
	/// </summary>
	/// <param name="a">BeardyIdleNumber to be multiplied.</param>
	/// <param name="bDouble">double to multiply the BeardyIdleNumber.</param>
	/// <returns>BeardyIdleNumber multiplication.</returns>
	public static BeardyIdleNumber operator *(BeardyIdleNumber a, double bDouble)
	{
		// The double is converted to IdleNumber first, so two IdleNumbers are multiplied.
		IdleNumber b = bDouble;
		return (BeardyIdleNumber)(a.Shave() * b);
	}
	
	/// <summary>
	/// Multiplication method for double and BeardyIdleNumber type.
	/// </summary>
	/// <param name="aDouble">double to be multiplied.</param>
	/// <param name="b">BeardyIdleNumber to multiply the double.</param>
	/// <returns>BeardyIdleNumber multiplication.</returns>
	public static BeardyIdleNumber operator *(double aDouble, BeardyIdleNumber b)
	{
		// The IdleNumber goes on the left and the double is passed as is.
		return (BeardyIdleNumber)(b.Shave() * aDouble);
	}

	/// <summary>
	/// Multiplication method for BeardyIdleNumber and int type.
	/// </summary>
	/// <param name="a">BeardyIdleNumber to be multiplied.</param>
	/// <param name="bInt">int to multiply the BeardyIdleNumber.</param>
	/// <returns>BeardyIdleNumber multiplication.</returns>
	public static BeardyIdleNumber operator *(BeardyIdleNumber a, int bInt)
	{
		// The int is converted to IdleNumber first, so two IdleNumbers are multiplied.
		IdleNumber b = bInt;
		return (BeardyIdleNumber)(a.Shave() * b);
	}
	
	/// <summary>
	/// Multiplication method for int and BeardyIdleNumber type.
	/// </summary>
	/// <param name="aInt">int to be multiplied.</param>
	/// <param name="b">BeardyIdleNumber to multiply the int.</param>
	/// <returns>BeardyIdleNumber multiplication.</returns>
	public static BeardyIdleNumber operator *(int aInt, BeardyIdleNumber b)
	{
		// The IdleNumber goes on the left and the int is passed as is.
		return (BeardyIdleNumber)(b.Shave() * aInt);
	}

	/// <summary>
	/// Implicit cast from BeardyIdleNumber to IdleNumber.
	/// </summary>
	public static implicit operator IdleNumber(BeardyIdleNumber number)
	{
		IdleNumber product = number.Shave ();
		return product;
	}

	public static explicit operator int(BeardyIdleNumber number)
	{
		return (int)number.Shave();
	}
}
