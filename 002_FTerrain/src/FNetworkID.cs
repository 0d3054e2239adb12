/*
 * Produces random 64-bit network identifiers from a cryptographic generator; only six of the eight
 * bytes are random, and the last two stay zero.
 */
using System;
using System.Security.Cryptography;

public static class FNetworkID
{
	public const int Size = 8;
	public const ulong Empty = 0UL;
	private static RNGCryptoServiceProvider rndProvider = new RNGCryptoServiceProvider();

    public static ulong New { get {
		int uint64size = sizeof(UInt64);
		var buff = new byte[uint64size];
		var rnd = new byte[uint64size-2];
		rndProvider.GetBytes(rnd);
		Array.Copy(rnd, 0, buff, 0, rnd.Length);
		return  BitConverter.ToUInt64(buff, 0);
	}}
}
