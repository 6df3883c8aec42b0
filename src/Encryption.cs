/*
 * Turns text into a scrambled string and back. EncryptString UTF-8 encodes the text, converts it
 * to Base64, reverses and compresses it, then inserts one random digit at each position named by
 * the distinct digits of a random key. It prefixes the key and a "<" separator. DecryptString
 * undoes the same steps in reverse order. It returns its input unchanged when the separator is
 * missing or the key or Base64 is malformed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;

public class Encryption {
	public static Encoding Encoding = Encoding.UTF8;
	private static int keyMin = 123456789;
	private static int keyMax = 987654321;
	private static string keyEnd = "<";

    public static string EncryptString(string inputString)
    {
        var encodedBytes = Encoding.GetBytes(inputString);
        string pseudoRandomText = Convert.ToBase64String(encodedBytes);
        string reversedString = StringHelper.Reverse(pseudoRandomText);
        string compressedString = CompressString.StringCompressor.CompressString(reversedString);

        var key = RandomHelper.Range(keyMin, keyMax).ToString();
        // Distinct keeps the first occurrence of each digit in order, so each position is used
        // once; for example, key 112233445 gives "12345".
        var uniqueKey = new string(key.ToCharArray().Distinct().ToArray());
        string randomValues = string.Empty;

        while (randomValues.Length < uniqueKey.Length)
        {
            randomValues += RandomHelper.Range(0, 9).ToString();
        }

        for (int i = 0; i < uniqueKey.Length; i++)
        {
            var index = uniqueKey[i];
            var value = randomValues[i];
            // Each key digit is a single character, so insertion positions run from 0 to 9. Later
            // insertions see the string already lengthened by earlier ones.
            compressedString = compressedString.Insert(int.Parse(index.ToString()), value.ToString());
        }

        compressedString = compressedString.Insert(0, uniqueKey + keyEnd);

        return compressedString;
    }

    public static string DecryptString(string inputString)
    {
        Regex regex = new Regex(@"\\[uU]([0-9A-F]{4})");

        var oldString = regex.Replace(
            inputString, 
            match => ((char)int.Parse(
                match.Value.Substring(2), 
                NumberStyles.HexNumber)).ToString());
        // The key holds only digits, so the first "<" is the separator even if the payload
        // contains others.
        var indexOfKeyEnd = oldString.IndexOf((string)keyEnd);
        if (indexOfKeyEnd <= -1) {
            return inputString;
        }

        oldString = oldString.Remove(indexOfKeyEnd, 1);
        var key = oldString.Substring(0, indexOfKeyEnd).ToString();

        oldString = oldString.Remove(0, key.Length);

        // Removal runs in reverse key order so each step undoes the latest remaining insertion at
        // the same index it used.
        for (int i = key.Length - 1; i >= 0; i--)
        {
            var c = key[i];
            string value = c.ToString();

            int index = 0;
            if (!int.TryParse(value, out index))
            {
                return inputString;
            }

            oldString = oldString.Remove(index, 1);
        }

        string uncompressedString = CompressString.StringCompressor.DecompressString(oldString);

        string normalString = StringHelper.Reverse(uncompressedString);

        byte[] b;
        string ret = inputString;

        try
        {
                b = Convert.FromBase64String(normalString);
                ret = Encoding.GetString(b);
        }
        catch (System.FormatException e)
        {
            // If the Base64 fails to parse, the original input is returned as is.
            OurLog.Log("DecryptString exception: " + e.Message);
            return(ret);
        }
        
        return ret;

    }

    static byte ReverseByte(byte b)
    {
        System.Collections.BitArray bits = new System.Collections.BitArray(new byte[] { b });
        ReverseBitArray(ref bits);
        byte returnByte = ConvertToByte(bits);
        return returnByte;
    }

    static void ReverseBitArray(ref System.Collections.BitArray array)	{
	
    }

    private static byte ConvertToByte(System.Collections.BitArray bits)
    {
        if (bits.Count != 8)
            Debug.LogError("bits has length = " + bits.Length.ToString());

        byte[] tmp = new byte[1];
        bits.CopyTo(tmp, 0);
        return tmp[0];
    }

    private static byte[] ConvertToBytes(System.Collections.BitArray bits)
    {
        int num_bytes = bits.Count / 8;

        byte[] tmp = new byte[num_bytes];
        bits.CopyTo(tmp, 0);
        return tmp;
    }
}
