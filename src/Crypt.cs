/*
 * Static string helpers. The two SimpleTripleDes methods return their input unchanged, and the hex
 * pair converts bytes to and from uppercase hex without separators.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class Crypt
{

	public static string SimpleTripleDes(string Data)
	{
		return Data;
	}
	
	public static string SimpleTripleDesDecrypt(string Data)
	{
		return Data;
	}
	
	public static string ByteArrayToString(byte[] ba)
	{
		string hex = BitConverter.ToString(ba);
		return hex.Replace("-","");
	}
	
	public static byte[] StringToByteArray(string hex)
	{
		// Expects an even length; with an odd length the last Substring call throws.
		int NumberChars = hex.Length;
		byte[] bytes = new byte[NumberChars / 2];
		for (int i = 0; i < NumberChars; i += 2) {
			bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
		}
		return bytes;
	}
	
	private static void Break()
	{
		Debugger.Break();
	}
}
