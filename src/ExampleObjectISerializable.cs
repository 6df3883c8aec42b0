/*
 * Serializes two strings through ISerializable: GetObjectData stores each under its field name,
 * and the serialization constructor reads them back by the same keys, so the keys must match.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
public class ExampleObjectISerializable : ISerializable
{
	public string m_text_1;

	public string m_text_2;

	public ExampleObjectISerializable(SerializationInfo info, StreamingContext context)
	{
		m_text_1 = (info.GetValue("m_text_1", typeof(string)) as string);
		m_text_2 = (info.GetValue("m_text_2", typeof(string)) as string);
	}

	public void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("m_text_1", m_text_1);
		info.AddValue("m_text_2", m_text_2);
	}
}
