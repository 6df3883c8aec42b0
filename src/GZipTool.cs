/*
 * Checks for GZip data and unpacks it; IsGZipHeader tests for the two magic bytes, 0x1f then 0x8b,
 * that begin a GZip stream.
 */
using System.IO;
using System.IO.Compression;

public static class GZipTool
{
	public static bool IsGZipHeader(byte[] data)
	{
		return data != null && data.Length >= 2 && data[0] == 0x1f && data[1] == 0x8b;
	}

	public static byte[] Decompress(byte[] data)
	{
		using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
		using (MemoryStream output = new MemoryStream())
		{
			zip.CopyTo(output);
			return output.ToArray();
		}
	}
}
