using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>An object to and from Base64 text through BinaryFormatter; reading binds saved types to this build.</summary>
public static class EasySerializer
{
	public static string SerializeObjectToString(object value)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			new BinaryFormatter().Serialize(stream, value);
			return Convert.ToBase64String(stream.ToArray());
		}
	}

	public static object DeserializeObjectFromString(string text)
	{
		using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
		{
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Binder = new VersionDeserializationBinder();
			return formatter.Deserialize(stream);
		}
	}
}
