// Stand-in for Unity's UnityEngine.UnityException: the engine can't be had here.
using System;

namespace UnityEngine
{
	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
