using System;
using System.Collections.Generic;

/// <summary>
/// Wraps a bool with implicit conversions both ways. == and != compare only the wrapped value.
/// </summary>
[Serializable]
public struct BeardyBool
{
	private int _time;
	private bool _value;

	public BeardyBool (bool original)
	{
		_time = 0;
		_value = false;
		Grow (original);
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current <see cref="BeardyBool"/>.
	/// </summary>
	/// <returns><c>true</c> if the specified object is equal to the current <see cref="BeardyBool"/>; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		if(obj == null)
		{
			return false;
		}
		bool srcCast = true;
		BeardyBool bSrc = false;
		// Casting object to BeardyBool is an unboxing, which ignores user-defined conversions.
		// Only a boxed BeardyBool gets through; a boxed bool or anything else lands in the catch.
		try
		{
			bSrc = (BeardyBool)obj;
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
			// base.Equals is ValueType.Equals, which compares every field, _time included, not
			// just the value.
			return base.Equals (obj) && bSrc == this;
		}
		bool bDest;
		try
		{
			bDest = (bool)obj;
			if((object)bSrc == null)
			{
				return false;
			}
		}
		catch(Exception e)
		{
			return false;
		}
		return base.Equals ((BeardyBool)bDest) && (BeardyBool)bDest == this;
	}
	
	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>A hash code for the current <see cref="BeardyBool"/>.</returns>
	public override int GetHashCode()
	{
		// Takes _time in as base.Equals does, so instances equal under Equals hash alike.
		return _value.GetHashCode() ^ _time.GetHashCode ();
	}
	
	/// <summary>
	/// Conversion helper from a list of bools into a list of beardy bools.
	/// </summary>
	/// <returns>The beardy list from bool list.</returns>
	public static List<BeardyBool> BeardyListFromBoolList(List<bool> source)
	{
		List<BeardyBool> list = null;
		// A null list gives null, not an empty list. Count and order are kept.
		if(source == null)
		{
			return list;
		}
		
		list = new List<BeardyBool>();
		foreach (bool b in source)
		{
			BeardyBool bean = b;
			list.Add(bean);
		}
		return list;
	}
	
	/// <summary>
	/// Conversion helper from a list of beardy bools into a list of bools readily usable.
	/// </summary>
	/// <returns>The bool list from beardy list.</returns>
	public static List<bool> BoolListFromBeardyList(List<BeardyBool> source)
	{
		List<bool> list = null;
		if(source == null)
		{
			return list;
		}
		
		list = new List<bool>();
		foreach (BeardyBool bean in source)
		{
			// Uses the implicit conversion to bool, i.e. Shave.
			bool b = (bool)bean;
			list.Add(b);
		}
		return list;
	}
	
	/// <summary>
	///  Converts the value of the current <see cref="BeardyBool"/> object to its equivalent string representation. 
	/// </summary>
	/// <returns> The string representation of the value of this instance.</returns>
	public override string ToString()
	{
		return Shave().ToString();
	}
	
	/// <summary>
	/// Stores the value.
	/// </summary>
	/// <param name="original">Original.</param>
	private void Grow(bool original)
	{
		_value = original;
	}
	
	/// <summary>
	/// Returns the stored value.
	/// </summary>
	/// <returns>The stored value.</returns>
	public bool Shave()
	{
		return _value;
	}
	
	/// <summary>
	/// Implict cast from bool to BeardyBool.
	/// </summary>
	/// <param name="original">Bool to be wrapped.</param>
	public static implicit operator BeardyBool(bool original)
	{
		BeardyBool product = new BeardyBool(original);
		return product;
	}
	
	/// <summary>
	/// Implicit cast from BeardyBool to bool.
	/// </summary>
	public static implicit operator bool(BeardyBool bearded)
	{
		return bearded.Shave ();
	}
	
	/// <summary>
	/// Determines whether two <see cref="BeardyBool"/> instances hold the same value.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyBool"/>.</param>
	/// <param name="b">The second <see cref="BeardyBool"/>.</param>
	/// <returns><c>true</c> if both values are equal; otherwise, <c>false</c>.</returns>
	public static bool operator ==(BeardyBool a, BeardyBool b)
	{
		return a.Shave() == b.Shave();
	}
	
	/// <summary>
	/// Determines whether two <see cref="BeardyBool"/> instances hold different values.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyBool"/>.</param>
	/// <param name="b">The second <see cref="BeardyBool"/>.</param>
	/// <returns><c>true</c> if the values differ; otherwise, <c>false</c>.</returns>
	public static bool operator !=(BeardyBool a, BeardyBool b)
	{
		return !(a.Shave() == b.Shave());
	}
}
