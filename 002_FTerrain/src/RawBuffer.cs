/*
 * Wraps a block of unmanaged memory from Marshal.AllocHGlobal as a byte buffer. A 12-byte header
 * sits in front of the data and holds the data size, a stream cursor and a reference count. The
 * header lives in native memory, so every struct copy holding the same pointer sees the same size,
 * cursor and count. Serialize and Unserialize read and write at the cursor and advance it. The
 * indexer, CopyTo and CopyFrom address bytes directly and leave the cursor alone. Retain and
 * Release manage the count, and the Release that brings it to zero or below frees the memory.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public partial struct RawBuffer : IDisposable
{
	const int headerSize = 3 * 4; // 3 32bit ints containing length and stream position and ref counter
	/// <summary>
	/// Points at the start of the header, not at the data; data byte i lives at realPtr +
	/// headerSize + i.
	/// </summary>
	IntPtr realPtr;
	/// <summary>
	/// Kept in the struct value itself, so it guards Dispose only for this copy, not for other
	/// copies sharing realPtr.
	/// </summary>
	bool disposed;

	public RawBuffer(int length, Type type)
	{
		// Byte count is element count times the marshalled element size, e.g. 10 elements of Int32
		// give 40 data bytes.
		int cb = length * Marshal.SizeOf(type);
		Initialize(cb);
	}

	public RawBuffer(int bytesCount)
	{
		int cb = bytesCount;
		Initialize(cb);
	}

	public RawBuffer(byte[] array) : this(array.Length)
	{
		CopyFrom(array, 0, 0, array.Length);
	}

	/// <summary>
	/// Copies only the data bytes; the new buffer gets its own header with cursor and count at 0.
	/// </summary>
	public RawBuffer(RawBuffer other) : this(other.Length)
	{
		CopyFrom(other, 0, 0, other.Length);
	}

	public bool IsNull { get { return realPtr == IntPtr.Zero; } }

	void NullRefCheck()
	{
		if (IsNull) throw new NullReferenceException("The RawBuffer you are trying to access is NULL.");
	}

	/// <summary>
	/// Matches the byte count passed to AllocHGlobal in Alloc.
	/// </summary>
	int TotalSize { get { return Size + headerSize; } }

	/// <summary>
	/// Returns 0 for a null buffer instead of throwing, which ToString and ToArray rely on to read
	/// the count; Length is the checked public form.
	/// </summary>
	int Size { get { return IsNull ? 0 : Marshal.ReadInt32(realPtr, 0); } set { NullRefCheck(); Marshal.WriteInt32(realPtr, 0, value); } }
	public int Length { get { NullRefCheck(); return Size; } }
	public int StreamPosition { get { NullRefCheck(); return Marshal.ReadInt32(realPtr, 4); } set { NullRefCheck(); Marshal.WriteInt32(realPtr, 4, value); } }
	public int RemainingStreamBytes { get { NullRefCheck(); return Size - StreamPosition; } }
	int RefCounter { get { NullRefCheck(); return Marshal.ReadInt32(realPtr, 8); } set { NullRefCheck(); Marshal.WriteInt32(realPtr, 8, value); } }

	void Initialize(int cb)
	{
		// Clearing the pointer first means Alloc never sees a leftover pointer, so every
		// constructor allocates a fresh block.
		PtrDeref(); // NEVER reuse the RawBuffer!
		Alloc(cb); // Buffers are allocated with a 12 bytes header to hold Size, StreamPosition and RefCounter
		if (IsNull) throw new OutOfMemoryException(string.Format("Could not allocate RawBuffer of size: {0}", cb));
	}

	static IntPtr AddPtr(IntPtr ptr, long size)
	{
		return new IntPtr(ptr.ToInt64() + size);
	}

	unsafe void* OffsetDataPtr(int ofs)
	{
		return AddPtr(realPtr, headerSize + ofs).ToPointer();
	}

	void SetPointer(IntPtr ptr)
	{
		realPtr = ptr;
	}

	void Alloc(int cb)
	{
		IntPtr ptr = realPtr;
		int size = headerSize + cb;
		if (ptr == IntPtr.Zero)
		{
			// allocate
			ptr = Marshal.AllocHGlobal(size);
			SetPointer(ptr);

			if (ptr != IntPtr.Zero)
			{
				// Zeroes the header as well as the data, so a new buffer starts with cursor 0 and
				// count 0 before Size is written.
				for (int i = 0; i < size; ++i) Marshal.WriteByte(ptr, i, 0);
				Size = cb;
			}
		}
		else
		{
			throw new InvalidOperationException("Cannot ReAlloc a RawBuffer, this will lead to memory corruption!");
		}
	}

	void Free()
	{
		// The header is cleared through realPtr, so these writes must come before PtrDeref; the
		// pointer is saved in ptr so it can still be freed afterwards.
		Size = 0;
		StreamPosition = 0;
		RefCounter = 0;
		// free
		var ptr = realPtr;
		PtrDeref();
		Marshal.FreeHGlobal(ptr);
	}

	public void ZeroOut()
	{
		NullRefCheck();
		int count = Size;
		for (int i = 0; i < count; ++i) Marshal.WriteByte(realPtr, headerSize + i, 0);
	}

	public RawBuffer Retain()
	{
		NullRefCheck();
		++RefCounter;
		// The returned copy shares the same native block and header as this one.
		return this;
	}

	public void Release()
	{
		NullRefCheck();
		// RefCounter counts the holders that retained the buffer: a new one has none, and the
		// Release that takes it back to 0 frees it, so one Retain is undone by one Release.
		if (--RefCounter <= 0) Free();
	}

	void PtrDeref()
	{
		SetPointer(IntPtr.Zero);
	}

	public override string ToString()
	{
		NullRefCheck();
		int count = Size;
		// Reserves two hex characters per data byte plus room for the header line.
		StringBuilder sb = new StringBuilder(2 * count + 128);
		sb.AppendFormat("Length: {0} StreamPosition: {1} RefCounter: {2} IsNull: {3}\n", Length, StreamPosition, RefCounter, IsNull);
		for (int i = 0; i < count; ++i)
		{
			// Each data byte is shown as two uppercase hex digits with no separator, e.g. 10 and
			// 255 become 0AFF.
			sb.Append(Marshal.ReadByte(realPtr, i + headerSize).ToString("X2"));
		}
		return sb.ToString();
	}

	public byte this[int index]
	{
		get { NullRefCheck(); if (0 > index || index >= Size) throw new IndexOutOfRangeException(); return Marshal.ReadByte(AddPtr(realPtr, headerSize + index)); }
		set { NullRefCheck(); if (0 > index || index >= Size) throw new IndexOutOfRangeException(); Marshal.WriteByte(realPtr, headerSize + index, value); }
	}

	// Serialize and Unserialize

	public void Serialize(byte val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 1;
		// The bound is checked before writing, so a failed call leaves both data and cursor
		// unchanged; e.g. with Size 6 and cursor 4, Serialize(int) would need 8 and throws.
		if (newofs > Size) throw new IndexOutOfRangeException();
		Marshal.WriteByte(realPtr, headerSize + ofs, val);
		StreamPosition = newofs;
	}

	public void Unserialize(ref byte val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 1;
		if (newofs > Size) throw new IndexOutOfRangeException();
		val = Marshal.ReadByte(realPtr, headerSize + ofs);
		StreamPosition = newofs;
	}

	public void Serialize(bool val)
	{
		Serialize((byte)(val ? 1 : 0));
	}

	public void Unserialize(ref bool val)
	{
		// A ref argument must be definitely assigned, so tmp is initialized; the value read
		// replaces it, and any nonzero byte reads back as true.
		byte tmp = (byte)(val ? 1 : 0);
		Unserialize(ref tmp);
		val = (tmp > 0);
	}

	public void Serialize(short val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 2;
		if (newofs > Size) throw new IndexOutOfRangeException();
		Marshal.WriteInt16(realPtr, headerSize + ofs, val);
		StreamPosition = newofs;
	}

	public void Unserialize(ref short val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 2;
		if (newofs > Size) throw new IndexOutOfRangeException();
		val = Marshal.ReadInt16(realPtr, headerSize + ofs);
		StreamPosition = newofs;
	}

	public void Serialize(ushort val)
	{
		// The cast keeps the bit pattern, e.g. 65535 is written as the short -1, and
		// Unserialize(ref ushort) casts back to 65535.
		Serialize((short)val);
	}

	public void Unserialize(ref ushort val)
	{
		short tmp = (short)val;
		Unserialize(ref tmp);
		val = (ushort)tmp;
	}

	public void Serialize(int val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 4;
		if (newofs > Size) throw new IndexOutOfRangeException();
		Marshal.WriteInt32(realPtr, headerSize + ofs, val);
		StreamPosition = newofs;
	}

	public void Unserialize(ref int val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 4;
		if (newofs > Size) throw new IndexOutOfRangeException();
		val = Marshal.ReadInt32(realPtr, headerSize + ofs);
		StreamPosition = newofs;
	}

	public void Serialize(uint val)
	{
		Serialize((int)val);
	}

	public void Unserialize(ref uint val)
	{
		int tmp = (int)val;
		Unserialize(ref tmp);
		val = (uint)tmp;
	}

	public void Serialize(long val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 8;
		if (newofs > Size) throw new IndexOutOfRangeException();
		Marshal.WriteInt64(realPtr, headerSize + ofs, val);
		StreamPosition = newofs;
	}

	public void Unserialize(ref long val)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + 8;
		if (newofs > Size) throw new IndexOutOfRangeException();
		val = Marshal.ReadInt64(realPtr, headerSize + ofs);
		StreamPosition = newofs;
	}

	public void Serialize(ulong val)
	{
		Serialize((long)val);
	}

	public void Unserialize(ref ulong val)
	{
		long tmp = (long)val;
		Unserialize(ref tmp);
		val = (ulong)tmp;
	}

	public static unsafe void memcpy(void* dst, void* src, int cb)
	{
		// Copies forward one byte at a time; a cb of zero or less copies nothing.
		for (int i = 0; i < cb; ++i) *((byte*)dst + i) = *((byte*)src + i);
	}

	public void Serialize(Vector3 val)
	{
		// Components go in x, y, z order, and Unserialize reads them in the same order.
		Serialize(val.x);
		Serialize(val.y);
		Serialize(val.z);
	}

	public void Unserialize(ref Vector3 val)
	{
		Unserialize(ref val.x);
		Unserialize(ref val.y);
		Unserialize(ref val.z);
	}

	public void Serialize(Quaternion val)
	{
		Serialize(val.x);
		Serialize(val.y);
		Serialize(val.z);
		Serialize(val.w);
	}

	public void Unserialize(ref Quaternion val)
	{
		Unserialize(ref val.x);
		Unserialize(ref val.y);
		Unserialize(ref val.z);
		Unserialize(ref val.w);
	}

	public void Serialize(Color val)
	{
		// Each channel is scaled to 0..255 and rounded, e.g. 0.2 gives 51. Outside 0..1 the
		// int-to-byte cast keeps only the low 8 bits.
		Serialize((byte)Mathf.RoundToInt(val.r*255f));
		Serialize((byte)Mathf.RoundToInt(val.g*255f));
		Serialize((byte)Mathf.RoundToInt(val.b*255f));
		Serialize((byte)Mathf.RoundToInt(val.a*255f));
	}

	public void Serialize(string srcString)
	{
		NullRefCheck();
		// A null string is written the same as an empty one: a length of 0 and no characters.
		int count = srcString != null ? srcString.Length : 0;
		Serialize((short)count); // write length as a 16 bit int
		int ofs = StreamPosition;
		// Each char is one 16-bit code unit, so "hi" takes 2 bytes of length plus 4 bytes of data.
		// The length prefix is already written when this bound is checked.
		int newofs = ofs + count * 2;
		if (newofs > Size) throw new IndexOutOfRangeException();
		for (int i = 0; i < count; ++i)
		{
			Marshal.WriteInt16(realPtr, headerSize + ofs + i * 2, (short)srcString[i]);
		}
		StreamPosition = newofs;
	}

	public void Unserialize(ref string dstString)
	{
		NullRefCheck();
		short count = 0;
		Unserialize(ref count);
		// For a count of 0 or less dstString is left untouched, so a serialized null or empty
		// string keeps whatever the caller passed in.
		if (count > 0)
		{
			int ofs = StreamPosition;
			int newofs = ofs + count * 2;
			if (newofs > Size) throw new IndexOutOfRangeException(string.Format("StreamPosition: {0} + count: {1} * sizeof(char): {2} > Size: {3}", ofs, count, 2, Size));
			char[] tmp = new char[count];
			for (int i = 0; i < count; ++i)
			{
				tmp[i] = (char)Marshal.ReadInt16(realPtr, headerSize + ofs + i * 2);
			}
			dstString = new string(tmp);
			StreamPosition = newofs;
		}
	}

	public void Serialize(byte[] srcArray, int srcOffset, int count)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + count;
		if (newofs > Size) throw new IndexOutOfRangeException();
		// Only the buffer side is bounds-checked here. If srcArray runs out, the managed array
		// throws after the earlier bytes are written, and the cursor is not advanced.
		for (int i = ofs; i < newofs; ++i)
		{
			Marshal.WriteByte(realPtr, headerSize + i, srcArray[srcOffset]);
			++srcOffset;
		}
		StreamPosition = newofs;
	}

	public void Unserialize(byte[] dstArray, int dstOffset, int count)
	{
		NullRefCheck();
		int ofs = StreamPosition;
		int newofs = ofs + count;
		if (newofs > Size) throw new IndexOutOfRangeException();
		for (int i = ofs; i < newofs; ++i)
		{
			dstArray[dstOffset] = Marshal.ReadByte(realPtr, headerSize + i);
			++dstOffset;
		}
		StreamPosition = newofs;
	}

	public void CopyTo(byte[] dstArray, int dstOffset, int srcOffset, int count)
	{
		NullRefCheck();
		int newofs = srcOffset + count;
		// Random access: CopyTo and CopyFrom take explicit offsets and never read or move
		// StreamPosition.
		if (newofs > Size) throw new IndexOutOfRangeException();
		for (int i = srcOffset; i < newofs; ++i)
		{
			dstArray[dstOffset] = Marshal.ReadByte(realPtr, headerSize + i);
			++dstOffset;
		}
	}

	public void CopyFrom(byte[] srcArray, int srcOffset, int dstOffset, int count)
	{
		NullRefCheck();
		int newofs = dstOffset + count;
		if (newofs > Size) throw new IndexOutOfRangeException();
		for (int i = dstOffset; i < newofs; ++i)
		{
			Marshal.WriteByte(realPtr, headerSize + i, srcArray[srcOffset]);
			++srcOffset;
		}
	}

	public void CopyTo(RawBuffer dstBuffer, int dstOffset, int srcOffset, int count)
	{
		NullRefCheck();
		int newofs = srcOffset + count;
		if (newofs > Size) throw new IndexOutOfRangeException();
		for (int i = srcOffset; i < newofs; ++i)
		{
			// Writes go through the destination's indexer, so each byte is bounds-checked against
			// dstBuffer's own Size and lands in its native block.
			dstBuffer[dstOffset] = Marshal.ReadByte(realPtr, headerSize + i);
			++dstOffset;
		}
	}

	public void CopyFrom(RawBuffer srcBuffer, int srcOffset, int dstOffset, int count)
	{
		NullRefCheck();
		int newofs = dstOffset + count;
		if (newofs > Size) throw new IndexOutOfRangeException();
		for (int i = dstOffset; i < newofs; ++i)
		{
			Marshal.WriteByte(realPtr, headerSize + i, srcBuffer[srcOffset]);
			++srcOffset;
		}
	}

	public byte[] ToArray()
	{
		// For a null buffer Size is 0, but CopyTo still runs its null check and throws.
		int count = Size;
		byte[] array = new byte[count];
		CopyTo(array, 0, 0, count);
		return array;
	}

	public override bool Equals(object obj)
	{
		if (obj is RawBuffer)
			return (RawBuffer)obj == this;
		else
			return false;
	}

	public bool Equals(RawBuffer obj)
	{
		return this == obj;
	}

	public override int GetHashCode()
	{
		// Hashes the pointer, in step with == comparing pointers, so copies of one buffer are
		// equal and hash alike.
		return realPtr.GetHashCode();
	}

	public void Dispose()
	{
		Dispose(true);
	}

	private void Dispose(bool disposing)
	{
		if (!this.disposed)
		{
			if (disposing)
			{
				// Dispose managed resources
			}

			// Drops one reference; if nothing was retained, the count goes from 0 to -1 and the
			// memory is freed.
			Release(); // release native buffer
			this.disposed = true;
		}
	}

	public static bool operator ==(RawBuffer lhs, RawBuffer rhs)
	{
		return lhs.realPtr == rhs.realPtr;
	}

	public static bool operator !=(RawBuffer lhs, RawBuffer rhs)
	{
		return !(lhs == rhs);
	}
}
