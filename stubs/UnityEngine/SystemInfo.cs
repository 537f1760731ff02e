// A plain stand-in for Unity's engine (UnityEngine.SystemInfo): the device id NetworkManager logs in
// with, made from the machine and user name, so it stays the same from one run to the next on one
// machine, as a device's id does.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static partial class SystemInfo
	{
		public static string deviceUniqueIdentifier { get; } = Convert.ToHexString(
			SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
	}
}
