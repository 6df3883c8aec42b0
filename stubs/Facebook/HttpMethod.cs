// Stand-in for the Facebook SDK for Unity's HttpMethod (a sign-in service, not rebuilt).
namespace Facebook.Unity
{
	public enum HttpMethod
	{
		GET
	}
}
