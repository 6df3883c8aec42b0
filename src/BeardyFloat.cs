using System;
using System.Collections.Generic;

/// <summary>
/// Wraps a float with implicit conversions to and from float and IdleNumber. Operators unwrap with
/// Shave, compute on float and wrap the result again.
/// </summary>
[Serializable]
public struct BeardyFloat
{
	private int _time;
	private float _value;

	public BeardyFloat (float number)
	{
		_time = 0;
		_value = 0;
		Grow (number);
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current <see cref="BeardyFloat"/>.
	/// </summary>
	/// <returns><c>true</c> if the specified object is equal to the current <see cref="BeardyFloat"/>; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		if(obj == null)
		{
			return false;
		}
		bool srcCast = true;
		BeardyFloat bSrc = 0;
		try
		{
			// Unboxing ignores user-defined conversions, so only a boxed BeardyFloat gets through;
			// a boxed float or double lands in the catch.
			bSrc = (BeardyFloat)obj;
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
		float bDest;
		try
		{
			bDest = (float)obj;
			if((object)bSrc == null)
			{
				return false;
			}
		}
		catch(Exception e)
		{
			return false;
		}
		return base.Equals ((BeardyFloat)bDest) && (BeardyFloat)bDest == this;
	}

	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>A hash code for the current <see cref="BeardyFloat"/>.</returns>
	public override int GetHashCode()
	{
		// Takes _time in as base.Equals does, so instances equal under Equals hash alike.
		return _value.GetHashCode() ^ _time.GetHashCode ();
	}
	
	/// <summary>
	/// Conversion helper from a list of floats into a list of beardy floats.
	/// </summary>
	/// <returns>The beardy list from float list.</returns>
	public static List<BeardyFloat> BeardyListFromFloatList(List<float> source)
	{
		List<BeardyFloat> list = null;
		// A null list gives null, not an empty list. Count and order are kept.
		if(source == null)
		{
			return list;
		}
		
		list = new List<BeardyFloat>();
		foreach (float f in source)
		{
			BeardyFloat bean = f;
			list.Add(bean);
		}
		return list;
	}
	
	/// <summary>
	/// Conversion helper from a list of beardy floats into a list of floats readily usable.
	/// </summary>
	/// <returns>The float list from beardy list.</returns>
	public static List<float> FloatListFromBeardyList(List<BeardyFloat> source)
	{
		List<float> list = null;
		if(source == null)
		{
			return list;
		}
		
		list = new List<float>();
		foreach (BeardyFloat bean in source)
		{
			float f = (float)bean;
			list.Add(f);
		}
		return list;
	}

	/// <summary>
	///  Converts the value of the current <see cref="BeardyFloat"/> object to its equivalent string representation. 
	/// </summary>
	/// <returns> The string representation of the value of this instance.</returns>
	public override string ToString()
	{
		// Formats with the current culture, so 1.5 can print as 1,5.
		return Shave().ToString();
	}
	
	/// <summary>
	///  Converts the value of the current <see cref="BeardyFloat"/> object to its equivalent string representation. 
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
	private void Grow(float number)
	{
		_value = number;
	}
	
	/// <summary>
	/// Returns the stored value.
	/// </summary>
	/// <returns>The stored value.</returns>
	public float Shave()
	{
		return _value;
	}
	
	/// <summary>
	/// Implict cast from float to BeardyFloat.
	/// </summary>
	/// <param name="number">Float to be wrapped.</param>
	public static implicit operator BeardyFloat(float number)
	{
		BeardyFloat product = new BeardyFloat(number);
		return product;
	}
	
	/// <summary>
	/// Implict cast from IdleNumber to BeardyFloat.
	/// </summary>
	/// <param name="number">IdleNumber to be wrapped.</param>
	public static implicit operator BeardyFloat(IdleNumber number)
	{
		BeardyFloat product = new BeardyFloat((float)number);
		return product;
	}
	
	/// <summary>
	/// Implicit cast from BeardyFloat to float.
	/// </summary>
	public static implicit operator float(BeardyFloat number)
	{
		return number.Shave ();
	}

	/// <summary>
	/// Implicit cast from BeardyFloat to IdleNumber.
	/// </summary>
	public static implicit operator IdleNumber(BeardyFloat number)
	{
		IdleNumber product = (IdleNumber)number.Shave ();
		return product;
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyFloat"/> instances hold the same value.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyFloat"/>.</param>
	/// <param name="b">The second <see cref="BeardyFloat"/>.</param>
	/// <returns><c>true</c> if both values are equal; otherwise, <c>false</c>.</returns>
	public static bool operator ==(BeardyFloat a, BeardyFloat b)
	{
		// Plain float comparison: a wrapper holding NaN is not == to itself, and 0f == -0f is
		// true.
		return a.Shave() == b.Shave();
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyFloat"/> instances hold different values.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyFloat"/>.</param>
	/// <param name="b">The second <see cref="BeardyFloat"/>.</param>
	/// <returns><c>true</c> if the values differ; otherwise, <c>false</c>.</returns>
	public static bool operator !=(BeardyFloat a, BeardyFloat b)
	{
		// Negation of ==, so two NaN values are !=.
		return !(a.Shave() == b.Shave());
	}

	/// <summary>
	/// Division method for BeardyFloat type.
	/// </summary>
	/// <param name="a">BeardyFloat primary division quantity.</param>
	/// <param name="b">BeardyFloat secondary division quantity.</param>
	/// <returns>Product of division.</returns>
	public static BeardyFloat operator /(BeardyFloat a, BeardyFloat b)
	{
		// Dividing by zero throws nothing: 1 / 0 gives PositiveInfinity and 0 / 0 gives NaN.
		return (BeardyFloat)(a.Shave() / b.Shave());
	}

	/// <summary>
	/// Summation method for BeardyFloat type.
	/// </summary>
	/// <param name="a">BeardyFloat primary transactor to summation.</param>
	/// <param name="b">BeardyFloat secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyFloat operator +(BeardyFloat a, BeardyFloat b)
	{
		return (BeardyFloat)(a.Shave() + b.Shave());
	}

	/// <summary>
	/// Difference method for BeardyFloat type.
	/// </summary>
	/// <param name="a">BeardyFloat primary quantity to be effected by the difference.</param>
	/// <param name="b">BeardyFloat secondary difference effecting quantity.</param>
	/// <returns>Product of difference.</returns>
	public static BeardyFloat operator -(BeardyFloat a, BeardyFloat b)
	{
		return (BeardyFloat)(a.Shave() - b.Shave());
	}
	
	/// <summary>
	/// Greater-than comparison operation method for BeardyFloat type.
	/// Returns true if A is greater than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyFloat primary comparator to greater-than.</param>
	/// <param name="b">BeardyFloat secondary comparator to greater-than.</param>
	/// <returns>Stated relation as true or false boolean literal.</returns>
	public static bool operator >(BeardyFloat a, BeardyFloat b)
	{
		return a.Shave() > b.Shave();
	}	

	/// <summary>
	/// Lesser-than comparison operation method for BeardyFloat type.
	/// Returns true if A is lesser than B, false otherwise.
	/// </summary>
	/// <param name="a">BeardyFloat primary comparator to lesser-than.</param>
	/// <param name="b">BeardyFloat secondary comparator to lesser-than.</param>
	/// <returns>Stated relation as true or false boolean literal.</returns>
	public static bool operator <(BeardyFloat a, BeardyFloat b)
	{
		return a.Shave() < b.Shave();
	}

	/// <summary>
	/// Summation method for BeardyFloat and float types.
	/// </summary>
	/// <param name="a">BeardyFloat primary transactor to summation.</param>
	/// <param name="b">Float secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyFloat operator +(BeardyFloat a, float b)
	{
		// Exact match for a float right operand, so a + 1f picks this over the BeardyFloat pair.
		return (BeardyFloat)(a.Shave() + b);
	}

	/// <summary>
	/// Numerical decremental operator to passed BeardyFloat instance.
	/// </summary>
	/// <param name="a">BeardyFloat instance to be numerically decremented.</param>
	/// <returns>The resulting BeardyFloat product.</returns>
	public static BeardyFloat operator --(BeardyFloat a)
	{
		// Returns a new wrapper; C# assigns it back and supplies prefix or postfix behaviour
		// itself, so a is not changed here.
		float product = a.Shave();
		--product;
		return (BeardyFloat)product;
	}

	/// <summary>
	/// Numerical incremental operator to passed BeardyFloat instance.
	/// </summary>
	/// <param name="a">BeardyFloat instance to be numerically incremented.</param>
	/// <returns>The resulting BeardyFloat product.</returns>
	public static BeardyFloat operator ++(BeardyFloat a)
	{
		float product = a.Shave();
		// Past 2^24 the added 1 is lost to rounding: 16777216f + 1 stays 16777216f.
		++product;
		return (BeardyFloat)product;
	}
}
