/*
 * Round-trips a float array through BinarySerializable into a byte buffer at offset 4, and checks
 * that a read with too small a length limit throws.
 */
using System;
using Xunit;

public class BinarySerializableTests
{
	[Fact]
	public void PrimitiveArraysRoundTripAndOverLongArraysAreRefused()
	{
		byte[] buffer = new byte[64];
		int written = BinarySerializable.Write(new[] { 1.5f, -2f, 3.25f }, buffer, 4);
		Assert.Equal(14, written);

		float[] read = null;
		Assert.Equal(written, BinarySerializable.Read(ref read, buffer, 4));
		Assert.Equal(new[] { 1.5f, -2f, 3.25f }, read);

		// A limit of 2 is below the three stored elements, so Read throws.
		Assert.Throws<Exception>(() => BinarySerializable.Read(ref read, buffer, 4, 2));
	}
}
