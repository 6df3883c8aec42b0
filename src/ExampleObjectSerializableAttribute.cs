/*
 * Serializable by attribute: m_text_1 and m_text_2 are serialized, and NonSerialized excludes
 * m_text_3.
 */
using System;

[Serializable]
public class ExampleObjectSerializableAttribute
{
	public string m_text_1;

	public string m_text_2;

	[NonSerialized]
	public string m_text_3;
}
