using System;
using System.Collections.Generic;

/// <summary>
/// Wraps a string with implicit conversions both ways. == and != use string equality, which is
/// ordinal and case-sensitive and treats two nulls as equal.
/// </summary>
[Serializable]
public struct BeardyString
{
	private int _time;
	private string _value;
	
	public BeardyString (string original)
	{
		_time = 0;
		// String.Empty is a placeholder that Grow overwrites, so a null original is stored as
		// null. default(BeardyString) also holds null, since no constructor runs.
		_value = string.Empty;
		Grow (original);
	}

	/// <summary>
	/// Determines whether the specified object is equal to the current <see cref="BeardyString"/>.
	/// </summary>
	/// <returns><c>true</c> if the specified object is equal to the current <see cref="BeardyString"/>; otherwise, <c>false</c>.</returns>
	public override bool Equals(object obj)
	{
		if(obj == null)
		{
			return false;
		}
		bool srcCast = true;
		BeardyString bSrc = string.Empty;
		try
		{
			// Unboxing ignores user-defined conversions, so only a boxed BeardyString gets
			// through; a plain string lands in the catch.
			bSrc = (BeardyString)obj;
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
		string bDest;
		try
		{
			bDest = (string)obj;
			if((object)bSrc == null)
			{
				return false;
			}
		}
		catch(Exception e)
		{
			return false;
		}
		return base.Equals ((BeardyString)bDest) && (BeardyString)bDest == this;
	}

	/// <summary>
	/// Serves as a hash function for a particular type.
	/// </summary>
	/// <returns>A hash code for the current <see cref="BeardyString"/>.</returns>
	public override int GetHashCode()
	{
		return (_value == null ? 0 : _value.GetHashCode()) ^ _time.GetHashCode ();
	}

	/// <summary>
	/// Conversion helper from a list of strings into a list of beardy strings.
	/// </summary>
	/// <returns>The beardy list from string list.</returns>
	public static List<BeardyString> BeardyListFromStringList(List<string> source)
	{
		List<BeardyString> list = null;
		// A null list gives null, not an empty list. Null entries and order are kept.
		if(source == null)
		{
			return list;
		}
		
		list = new List<BeardyString>();
		foreach (string f in source)
		{
			BeardyString bean = f;
			list.Add(bean);
		}
		return list;
	}
	
	/// <summary>
	/// Conversion helper from a list of beardy strings into a list of strings readily usable.
	/// </summary>
	/// <returns>The string list from beardy list.</returns>
	public static List<string> StringListFromBeardyList(List<BeardyString> source)
	{
		List<string> list = null;
		if(source == null)
		{
			return list;
		}
		
		list = new List<string>();
		foreach (BeardyString bean in source)
		{
			string f = (string)bean;
			list.Add(f);
		}
		return list;
	}

	/// <summary>
	/// Creates a lower-case replica of the passed BeardyString instance.
	/// </summary>
	/// <returns>The lowered string instance.</returns>
	public string ToLower()
	{
		// Uses the current culture: under a Turkish culture "I" lowers to a dotless i, not "i".
		return Shave ().ToLower();;
	}
	
	/// <summary>
	/// Creates an upper-case replica of the passed BeardyString instance.
	/// </summary>
	/// <returns>The upper-case string instance.</returns>
	public string ToUpper()
	{
		// Same culture rule as ToLower.
		return Shave ().ToUpper();
	}

	/// <summary>
	/// Stores the value.
	/// </summary>
	/// <param name="original">Original.</param>
	private void Grow(string original)
	{
		_value = original;
	}
	
	/// <summary>
	/// Returns the stored value.
	/// </summary>
	/// <returns>The stored value.</returns>
	public string Shave()
	{
		return _value;
	}

	public string String()
	{
		return Shave();
	}

	public string Value
	{
		get { return Shave(); }
	}
	
	/// <summary>
	/// Implict cast from string to BeardyString.
	/// </summary>
	/// <param name="original">String to be wrapped.</param>
	public static implicit operator BeardyString(string original)
	{
		BeardyString product = new BeardyString(original);
		return product;
	}

	/// <summary>
	/// Implicit cast from BeardyString to string.
	/// </summary>
	public static implicit operator string(BeardyString bearded)
	{
		return bearded.Shave ();
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyString"/> instances hold the same value.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyString"/>.</param>
	/// <param name="b">The second <see cref="BeardyString"/>.</param>
	/// <returns><c>true</c> if both values are equal; otherwise, <c>false</c>.</returns>
	public static bool operator ==(BeardyString a, BeardyString b)
	{
		return a.Shave() == b.Shave();
	}

	/// <summary>
	/// Determines whether two <see cref="BeardyString"/> instances hold different values.
	/// </summary>
	/// <param name="a">The first <see cref="BeardyString"/>.</param>
	/// <param name="b">The second <see cref="BeardyString"/>.</param>
	/// <returns><c>true</c> if the values differ; otherwise, <c>false</c>.</returns>
	public static bool operator !=(BeardyString a, BeardyString b)
	{
		return a.Shave() != b.Shave();
	}

	/// <summary>
	/// Summation method for BeardyString and string types.
	/// </summary>
	/// <param name="a">BeardyString primary transactor to summation.</param>
	/// <param name="b">string secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyString operator +(BeardyString a, string b)
	{
		// String concatenation treats null as empty: a wrapper holding null plus "x" gives "x".
		return (BeardyString)(a.Shave() + b);
	}

	/// <summary>
	/// Summation method for BeardyString type.
	/// </summary>
	/// <param name="a">BeardyString primary transactor to summation.</param>
	/// <param name="b">BeardyString secondary transactor to summation.</param>
	/// <returns>Product of summation.</returns>
	public static BeardyString operator +(BeardyString a, BeardyString b)
	{
		return (BeardyString)(a.Shave() + b.Shave());
	}
}
