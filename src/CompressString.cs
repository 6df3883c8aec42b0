/*
 * Turns text into GZip-compressed UTF-8 bytes written as Base64, and turns that text back into the
 * original string through GZipTool.Decompress.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CompressString
{
	/// <summary>GZip of the UTF-8 text, as Base64.</summary>
	public static class StringCompressor
	{
		public static string CompressString(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			using (MemoryStream output = new MemoryStream())
			{
				using (GZipStream zip = new GZipStream(output, CompressionMode.Compress))
				{
					zip.Write(bytes, 0, bytes.Length);
				}
				// ToArray runs after the GZip stream is disposed, because disposing writes its
				// final block and footer.
				return Convert.ToBase64String(output.ToArray());
			}
		}

		public static string DecompressString(string compressedText)
		{
			return Encoding.UTF8.GetString(GZipTool.Decompress(Convert.FromBase64String(compressedText)));
		}
	}
}
