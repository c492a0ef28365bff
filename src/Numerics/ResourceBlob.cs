/*
 * Loads a byte payload once from an embedded manifest resource and offers typed reads and a
 * length-prefixed block copy at given offsets within it. The static constructor decodes the
 * resource name from a base64 UTF-8 string and opens that stream from the executing assembly. It
 * then passes the stream with a constant to StreamCodec.DecodeWithFallback, and every reader
 * indexes the shared Payload.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.Remoting;
namespace Numerics
{
internal sealed class ResourceBlob
{
	internal static readonly byte[] Payload;
	internal readonly int 
		Length; static ResourceBlob()
	{
		if (Payload == null)
		{
			string base64String = "RUtJTyU=";
			byte[] numArray = Convert.FromBase64String(base64String);
			base64String = System.Text.Encoding.UTF8.GetString(numArray, 0, numArray.Length);
			global::System.IO.Stream manifestResourceStream = 
				global::System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(base64String);
			Payload = StreamCodec.DecodeWithFallback(0x61L, manifestResourceStream);
		}
	}	public ResourceBlob() { }	internal static int ReadInt32(int offset)
	{
		return BitConverter.ToInt32(Payload, offset);
	}
	
	internal static long ReadInt64(int offset)
	{
		return BitConverter.ToInt64(Payload, offset);
	}
	
	internal static float ReadSingle(int offset)
	{
		return BitConverter.ToSingle(Payload, offset);
	}
	
	internal static double ReadDouble(int offset)
	{
		return BitConverter.ToDouble(Payload, offset);
	}
	
	/// <summary>
	/// Reads a big-endian length of one, two or four bytes, chosen by the top two bits of the first
	/// byte, and copies that many following bytes to destination. For 0x81 0x02 the length is 258.
	/// </summary>
	internal static void CopyPrefixedBlock(Array destination, int offset)
	{
		int num = 0;
		if ((Payload[offset] & 0x80) == 0)
		{
			num = Payload[offset];
			offset++;
		}
		else if ((Payload[offset] & 0x40) == 0)
		{
			num = (Payload[
				offset] & ~0x80) << 8;
			num |= Payload[offset + 1];
			offset += 2;
		}
		else
		{
			num = (Payload[
				offset] & ~0xC0) << 0x18;
			num |= Payload[offset + 1] << 0x10;
			num |= Payload[offset + 2] << 8;
			num |= Payload[offset + 3];
			offset += 4;
		}
		if (num >= 1)
		{
			Buffer.BlockCopy(Payload, offset, destination, 0, num);
		}
	}
}
}
