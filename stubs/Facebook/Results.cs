// Stand-in for the Facebook SDK for Unity's result types and delegates (a sign-in service, not
// rebuilt).
using System.Collections.Generic;
using System.Text.Json;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IPayResult : IResult
	{
	}

	// One answer of the stand-in: the raw text is the dictionary printed as JSON.
	class Result : ILoginResult, IGraphResult, IPayResult
	{
		public string Error { get; private set; }
		public string RawResult { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }

		public Result(IDictionary<string, object> dictionary, string error)
		{
			ResultDictionary = dictionary;
			RawResult = JsonSerializer.Serialize(dictionary);
			Error = error;
		}

		public static Result Failed(string error)
		{
			return new Result(new Dictionary<string, object> { { "error", error } }, error);
		}
	}
}
