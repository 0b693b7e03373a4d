/*
 * Converts primitives, strings, arrays and nested objects to and from a byte array, with each call
 * taking a start index and returning the number of bytes it wrote or read so callers can chain
 * calls by adding the result to their index. Subclasses implement WriteToBuffer and ReadFromBuffer
 * for their own fields by calling these static helpers in a fixed order, and must read fields in
 * the same order they wrote them. Writes store raw memory through pointers and reads use
 * BitConverter, so both use the machine's byte order. Arrays and strings start with a short count
 * where -1 means null, and nested objects start with a ushort byte length where 0 means null.
 */
using System;

public abstract class BinarySerializable
{
	/// <summary>
	/// Must return the exact number of bytes written starting at startIndex, because callers
	/// advance their index by it and ReadNested compares it against the read size.
	/// </summary>
	public abstract int WriteToBuffer(byte[] buffer, int startIndex = 0);
	/// <summary>
	/// Must consume exactly as many bytes as the matching WriteToBuffer produced; ReadNested throws
	/// InvalidOperationException when the two differ.
	/// </summary>
	public abstract int ReadFromBuffer(byte[] buffer, int startIndex);

	/// <summary>
	/// Bytes an int takes in a buffer.
	/// </summary>
	public const int INT_SIZE = 4;

	/// <summary>
	/// ReadNested, ReadNestedArr and Read&lt;T&gt; build missing instances with new T(), so
	/// subclasses used with them need a public parameterless constructor.
	/// </summary>
	protected BinarySerializable()
	{ }

	/// <summary>
	/// One exception instance is created once and thrown on every null-buffer failure.
	/// </summary>
	private static Exception _bufferEx = new ArgumentNullException("buffer");
	///<summary> Throws exceptions if you pass a null buffer or the buffer is too small </summary>
	public static void CheckBuffer(byte[] buffer, int minSize)
	{
		if (buffer == null)
			throw _bufferEx;

		// minSize is the end position rather than a count, so writing an int at index 6 needs a
		// buffer of at least 10 bytes.
		if (minSize > buffer.Length)
			throw _bufferSmallEx;
	}
	private static Exception _bufferSmallEx = new ArgumentException("buffer too small!");

	#region [ Primitives ]
	#region ~ Write ~
	public static int Write(byte value, byte[] buffer, int startIndex = 0)
	{
		int numBytes = 1;
		CheckBuffer(buffer, startIndex + numBytes);

		buffer[startIndex] = value;
		return numBytes;
	}

	public static int Write(bool value, byte[] buffer, int startIndex = 0)
	{
		int numBytes = 1;
		CheckBuffer(buffer, startIndex + numBytes);

		buffer[startIndex] = (byte)(value ? 1 : 0);
		return numBytes;
	}

	public static int Write(char value, byte[] buffer, int startIndex = 0)
	{
		// The char is stored as its 16-bit code, which Read(out char) turns back into the same
		// char.
		return Write((short)value, buffer, startIndex);
	}

	public unsafe static int Write(short value, byte[] buffer, int startIndex = 0)
	{
		int numBytes = 2;
		CheckBuffer(buffer, startIndex + numBytes);

		// Pins the array so the value's bytes can be stored straight into it in native byte order,
		// which is the order the BitConverter reads expect.
		fixed (byte* b = &buffer[startIndex])
			*((short*)b) = value;

		return numBytes;
	}

	public unsafe static int Write(int value, byte[] buffer, int startIndex = 0)
	{
		int numBytes = 4;
		CheckBuffer(buffer, startIndex + numBytes);

		fixed (byte* b = &buffer[startIndex])
			*((int*)b) = value;

		return numBytes;
	}

	public unsafe static int Write(long value, byte[] buffer, int startIndex = 0)
	{
		int numBytes = 8;
		CheckBuffer(buffer, startIndex + numBytes);

		fixed (byte* b = &buffer[startIndex])
			*((long*)b) = value;

		return numBytes;
	}

	public static int Write(ushort value, byte[] buffer, int startIndex = 0)
	{
		// The cast keeps all 16 bits, so values above short.MaxValue round-trip through Read(out
		// ushort).
		return Write((short)value, buffer, startIndex);
	}

	public static int Write(uint value, byte[] buffer, int startIndex = 0)
	{
		return Write((int)value, buffer, startIndex);
	}

	public static int Write(ulong value, byte[] buffer, int startIndex = 0)
	{
		return Write((long)value, buffer, startIndex);
	}

	public unsafe static int Write(float value, byte[] buffer, int startIndex = 0)
	{
		// Writes the float's raw IEEE bit pattern as an int, which BitConverter.ToSingle turns
		// back into the same float.
		return Write(*(int*)&value, buffer, startIndex);
	}

	public unsafe static int Write(double value, byte[] buffer, int startIndex = 0)
	{
		return Write(*(long*)&value, buffer, startIndex);
	}
	#endregion
	#region ~ Write Nested ~
	public static int WriteNested<T>(T value, byte[] buffer, int startIndex = 0)
		where T : BinarySerializable
	{
		// A null value writes a length of 0, so ReadNested reads it back as null; an object that
		// writes zero bytes reads back as null as well.
		ushort len = 0;
		if (value != null)
			len = (ushort)value.WriteToBuffer(buffer, startIndex + 2);

		// reserve space at start for written size
		Write(len, buffer, startIndex);

		// The object's bytes go after a two-byte slot and the length fills the slot afterwards, so
		// the total is the object's size plus 2.
		return len + 2;
	}
	#endregion
	#region ~ Write Arr ~
	public static int WriteNestedArr<T>(T[] value, byte[] buffer, int startIndex = 0)
		where T : BinarySerializable
	{
		int start = startIndex;

		// A count of -1 marks a null array, and ReadNestedArr turns any negative count back into
		// null.
		short arrLen = -1;
		if (value != null)
			arrLen = (short)value.Length;

		startIndex += Write(arrLen, buffer, startIndex);
		// The loop uses arrLen, so it runs zero times when the count is -1.
		for (int i = 0, len = arrLen; i < len; ++i)
			startIndex += WriteNested<T>(value[i], buffer, startIndex);

		return startIndex - start;
	}

	private static int WritePrimitiveArr<T>(T[] value, int arrElemSize, byte[] buffer, int startIndex = 0)
		where T : struct
	{
		short arrLen = -1;
		int neededBufferSize = 2;
		int actualArrDataSize = 0;

		// calculate needed buffer size
		if (value != null)
		{
			arrLen = (short)value.Length;
			// Five ints, for example, need 5 * 4 = 20 data bytes, making the total 22 with the
			// count, and the whole space is checked before anything is written.
			actualArrDataSize = arrLen * arrElemSize;
			neededBufferSize += actualArrDataSize;
		}
		// check buffer density
		CheckBuffer(buffer, startIndex + neededBufferSize);

		// write arr len
		startIndex += Write(arrLen, buffer, startIndex);

		// now write actual arr data
		if (actualArrDataSize > 0)
			Buffer.BlockCopy(value, 0, buffer, startIndex, actualArrDataSize);

		return neededBufferSize;
	}

	public static int Write(short[] value, byte[] buffer, int startIndex = 0)
	{
		return WritePrimitiveArr(value, 2, buffer, startIndex);
	}

	public static int Write(ushort[] value, byte[] buffer, int startIndex = 0)
	{
		return WritePrimitiveArr(value, 2, buffer, startIndex);
	}

	public static int Write(int[] value, byte[] buffer, int startIndex = 0)
	{
		return WritePrimitiveArr(value, 4, buffer, startIndex);
	}

	public static int Write(uint[] value, byte[] buffer, int startIndex = 0)
	{
		return WritePrimitiveArr(value, 4, buffer, startIndex);
	}

	public static int Write(float[] value, byte[] buffer, int startIndex = 0)
	{
		return WritePrimitiveArr(value, 4, buffer, startIndex);
	}

	public static int Write<T>(T[] value, byte[] buffer, int startIndex = 0)
		where T : BinarySerializable
	{
		// Only the two count bytes are checked here, and each element's WriteToBuffer checks its
		// own space.
		short arrLen = -1;
		int neededBufferSize = 2;

		// calculate needed buffer size
		if (value != null)
			arrLen = (short)value.Length;

		// check buffer density
		CheckBuffer(buffer, startIndex + neededBufferSize);

		// write arr len
		startIndex += Write(arrLen, buffer, startIndex);

		// now write actual arr data
		for (int len = arrLen, i = 0; i < len; ++i)
		{
			// Elements are written back to back with no per-element length, so Read<T> depends on
			// each ReadFromBuffer consuming exactly its own bytes.
			int written = value[i].WriteToBuffer(buffer, startIndex);
			startIndex += written;
			neededBufferSize += written;
		}

		return neededBufferSize;
	}
	#endregion
	#region ~ Read ~
	public static int Read(out byte value, byte[] buffer, int startIndex = 0)
	{
		int numBytes = 1;
		CheckBuffer(buffer, startIndex + numBytes);

		value = buffer[startIndex];
		return numBytes;
	}

	public static int Read(out bool value, byte[] buffer, int startIndex = 0)
	{
		// These readers do not call CheckBuffer, and BitConverter throws on a null buffer or a
		// range past its end; any nonzero byte reads as true.
		value = BitConverter.ToBoolean(buffer, startIndex);
		return 1;
	}

	public static int Read(out char value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToChar(buffer, startIndex);
		return 2;
	}

	public static int Read(out short value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToInt16(buffer, startIndex);
		return 2;
	}

	public static int Read(out int value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToInt32(buffer, startIndex);
		return 4;
	}

	public static int Read(out long value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToInt64(buffer, startIndex);
		return 8;
	}

	public static int Read(out ushort value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToUInt16(buffer, startIndex);
		return 2;
	}

	public static int Read(out uint value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToUInt32(buffer, startIndex);
		return 4;
	}

	public static int Read(out ulong value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToUInt64(buffer, startIndex);
		return 8;
	}

	public static int Read(out float value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToSingle(buffer, startIndex);
		return 4;
	}

	public static int Read(out double value, byte[] buffer, int startIndex = 0)
	{
		value = BitConverter.ToDouble(buffer, startIndex);
		return 8;
	}
	#endregion
	#region ~ Read Nested ~
	public static int ReadNested<T>(ref T value, byte[] buffer, int startIndex = 0)
		where T : BinarySerializable, new()
	{
		int start = startIndex;

		ushort len;
		startIndex += Read(out len, buffer, startIndex);

		if (len == 0)
		{
			// A zero length is how WriteNested marks null, so any passed-in instance is dropped.
			value = null;
		}
		else
		{
			// An existing instance is refilled in place rather than replaced.
			if (value == null)
				value = new T();

			int read = value.ReadFromBuffer(buffer, startIndex);
			// The length prefix lets a wrong-sized read be caught here instead of shifting every
			// later read.
			if (read != len)
				throw new InvalidOperationException("Invalid size!");

			startIndex += read;
		}

		return startIndex - start;
	}
	#endregion
	#region ~ Read Arr ~
	#region ~ Entry method ~
	private static Exception _arrLenLargeEx = new Exception("Array length read from buffer is higher than maximum accepted!");

	/// <summary>
	/// A positive maxArrLen limits how many elements are accepted, and 0 or a negative value
	/// disables the limit; the default is 20 here and 100 in the other array readers.
	/// </summary>
	public static int ReadNestedArr<T>(ref T[] value, byte[] buffer, int startIndex = 0, short maxArrLen = 20)
		where T : BinarySerializable, new()
	{
		int start = startIndex;

		short arrLen;
		startIndex += Read(out arrLen, buffer, startIndex);

		if (arrLen < 0)
		{
			value = null;
		}
		else if (arrLen == 0)
		{
			// An existing empty array is kept, so repeated reads of empty arrays do not allocate.
			if (value == null || value.Length > 0)
				value = new T[0];
		}
		else
		{
			if (maxArrLen > 0 && arrLen > maxArrLen)
				throw _arrLenLargeEx;

			// An array of matching length is reused, and each element is passed by ref so
			// ReadNested can reuse or replace it.
			if (value == null || value.Length != arrLen)
				value = new T[arrLen];

			for (int len = arrLen, i = 0; i < len; ++i)
				startIndex += ReadNested<T>(ref value[i], buffer, startIndex);
		}

		return startIndex - start;
	}

	private static int ReadPrimitiveArr<T>(ref T[] value, int arrElemSize, byte[] buffer, int startIndex = 0, short maxArrLen = 100)
		where T : struct
	{
		// check if at least array length can be read
		int numReadBytes = 2;
		// This check covers only the count, and the element data is checked once the count is
		// known.
		CheckBuffer(buffer, startIndex + numReadBytes);

		short arrLen;
		startIndex += Read(out arrLen, buffer, startIndex);

		if (arrLen < 0)
		{
			value = null;
		}
		else if (arrLen == 0)
		{
			if (value == null || value.Length > 0)
				value = new T[0];
		}
		else if (arrLen > 0)
		{
			if (maxArrLen > 0 && arrLen > maxArrLen)
				throw _arrLenLargeEx;

			// Three floats, for example, give 12 data bytes, so the method returns 14.
			int arrElemsSize = arrLen * arrElemSize;

			// calculte needed buffer size
			CheckBuffer(buffer, startIndex + arrElemsSize);

			numReadBytes += arrElemsSize;

			if (value == null || value.Length != arrLen)
				value = new T[arrLen];

			Buffer.BlockCopy(buffer, startIndex, value, 0, arrElemsSize);
		}

		return numReadBytes;
	}
	#endregion

	#region ~ String ~
	/// <summary>
	/// The mirror of Read(out string): a short count of UTF-16 chars (-1 for null), then the chars.
	/// </summary>
	public unsafe static int Write(string value, byte[] buffer, int startIndex = 0)
	{
		// The count is in UTF-16 chars rather than bytes, and -1 marks a null string.
		short strLen = -1;
		int neededBufferSize = 2;
		if (value != null)
		{
			strLen = (short)value.Length;
			// For "hi" this gives 2 + 2 * 2 = 6 bytes, and an empty string takes only the 2 count
			// bytes.
			neededBufferSize += strLen * 2;
		}
		CheckBuffer(buffer, startIndex + neededBufferSize);

		startIndex += Write(strLen, buffer, startIndex);
		if (strLen > 0)
		{
			fixed (byte* bytePtr = &buffer[startIndex])
			fixed (char* strPtr = value)
			{
				char* dst = (char*)bytePtr;
				// Each char is copied as its 16-bit code unit, with no encoding step.
				for (int i = 0; i < strLen; i++)
				{
					dst[i] = strPtr[i];
				}
			}
		}

		return neededBufferSize;
	}

	public unsafe static int Read(out string value, byte[] buffer, int startIndex = 0, short maxStrLen = 100)
	{
		// check if at least string length can be read
		int numReadBytes = 2;
		CheckBuffer(buffer, startIndex + numReadBytes);

		short arrLen;
		startIndex += Read(out arrLen, buffer, startIndex);

		// A negative count matches neither branch below, so the result stays null.
		value = null;

		if (arrLen == 0)
		{
			value = string.Empty;
		}
		else if (arrLen > 0)
		{
			// Unlike the array readers, this throws a new exception each time instead of the
			// shared one.
			if (maxStrLen > 0 && arrLen > maxStrLen)
				throw new Exception("String length read from buffer is higher than maximum accepted!");

			int strSize = arrLen * 2;

			// calculte needed buffer size
			CheckBuffer(buffer, startIndex + strSize);

			numReadBytes += strSize;

			fixed (byte* bytePtr = &buffer[startIndex])
			{
				char* strPtr = (char*)bytePtr;
				// Builds the string straight from the pinned bytes as arrLen chars.
				value = new string(strPtr, 0, arrLen);
			}
		}

		return numReadBytes;
	}
	#endregion
	#region ~ Primitive Arr ~
	public static int Read(ref short[] value, byte[] buffer, int startIndex = 0, short maxArrLen = 100)
	{
		return ReadPrimitiveArr(ref value, 2, buffer, startIndex, maxArrLen);
	}

	public static int Read(ref ushort[] value, byte[] buffer, int startIndex = 0, short maxArrLen = 100)
	{
		return ReadPrimitiveArr(ref value, 2, buffer, startIndex, maxArrLen);
	}

	public static int Read(ref int[] value, byte[] buffer, int startIndex = 0, short maxArrLen = 100)
	{
		return ReadPrimitiveArr(ref value, 4, buffer, startIndex, maxArrLen);
	}

	public static int Read(ref uint[] value, byte[] buffer, int startIndex = 0, short maxArrLen = 100)
	{
		return ReadPrimitiveArr(ref value, 4, buffer, startIndex, maxArrLen);
	}

	public static int Read(ref float[] value, byte[] buffer, int startIndex = 0, short maxArrLen = 100)
	{
		return ReadPrimitiveArr(ref value, 4, buffer, startIndex, maxArrLen);
	}
	#endregion
	#region ~ BinarySerializable Arr ~
	public static int Read<T>(ref T[] value, byte[] buffer, int startIndex = 0, short maxArrLen = 100)
		where T : BinarySerializable, new()
	{
		// check if at least array length can be read
		int numReadBytes = 2;
		CheckBuffer(buffer, startIndex + numReadBytes);

		short arrLen;
		startIndex += Read(out arrLen, buffer, startIndex);

		if (arrLen < 0)
		{
			value = null;
		}
		else if (arrLen == 0)
		{
			if (value == null || value.Length > 0)
				value = new T[0];
		}
		else if (arrLen > 0)
		{
			if (maxArrLen > 0 && arrLen > maxArrLen)
				throw _arrLenLargeEx;

			if (value == null || value.Length != arrLen)
				value = new T[arrLen];

			for (int len = arrLen, i = 0; i < len; ++i)
			{
				// Existing element instances are refilled, and only null slots get a new T.
				var val = value[i];
				if (val == null)
				{
					val = new T();
					value[i] = val;
				}

				// With no per-element length, each element's ReadFromBuffer result decides where
				// the next one starts.
				var read = val.ReadFromBuffer(buffer, startIndex);
				startIndex += read;
				numReadBytes += read;
			}
		}

		return numReadBytes;
	}
	#endregion
	#endregion
	#endregion
}
