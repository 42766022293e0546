/*
 * Low-level helpers over raw memory. They cover a three-word vector of 4-byte element pointers,
 * read at offsets 0, 4 and 8, and a string record that keeps its bytes inline at offset 0 until
 * its capacity at offset 20 reaches 16, with the length at offset 16. The allocation helpers share
 * one size split: AllocateAlignedMemory for 4096 bytes or more, AllocateHeapBlock for smaller
 * nonzero sizes, and null for zero. Growth helpers compute capacities, copy helpers move element
 * ranges through CopyMemoryBlock, and several members are empty or return their argument
 * unchanged.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static int MaxCount()
	{
		return int.MaxValue;
	}

	internal unsafe static void FreeBlock(BlockRef* block)
	{
		bei(block);
	}

	[SpecialName]
	internal unsafe static BlockRef* AssignPointer(BlockRef* block, BlockRef* source)
	{
		// Hands both pointers to beh, then returns the destination pointer rather than the source.
		beh(block, source);
		return block;
	}

	internal unsafe static void* AllocateBlock(uint size)
	{
		// Passes the size straight through, with none of the zero or 4096-byte checks that
		// AllocateAligned applies.
		return AllocateHeapBlock(size);
	}

	internal static uint Identity(uint value)
	{
		return value;
	}

	/// <summary>
	/// Touch and Bind have empty bodies, so calling them changes no memory.
	/// </summary>
	internal unsafe static void Touch(NodeRef* node)
	{
	}

	internal unsafe static void Bind(NodeRef* node, AllocatorRef* allocator)
	{
	}

	internal unsafe static void CopyFirst(PairRef* pair, SourceRef* source)
	{
		// A null source stores zero in the first 4 bytes of the pair; otherwise those 4 bytes are
		// copied from the source.
		if (source == null)
		{
			*(int*)pair = 0;
		}
		else
		{
			*(int*)pair = *(int*)source;
		}
	}

	internal unsafe static MapRef* Compose(MapRef* map, AllocatorRef* allocator, NodeRef* node)
	{
		// Returns the map unchanged and ignores the allocator and node arguments.
		return map;
	}

	internal unsafe static void Settle(MapRef* map)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(VectorBase* vector)
	{
		// The vector counts as empty when the words at offsets 0 and 4 match, so a vector zeroed
		// by InitEmptyVector reports empty.
		return *(int*)vector == *(int*)((byte*)vector + 4);
	}

	internal unsafe static ObjectRef** GetEnd(VectorBase* vector)
	{
		// Reads the word at offset 4 as the end pointer, the same word IsEmpty compares against
		// offset 0.
		return *(ObjectRef***)((byte*)vector + 4);
	}

	internal unsafe static ObjectRef** GetBegin(VectorBase* vector)
	{
		return *(ObjectRef***)vector;
	}

	/// <summary>
	/// Copies the word at offset 0 into offset 4, which makes IsEmpty true afterwards and leaves
	/// the word at offset 8 as it was.
	/// </summary>
	internal unsafe static void ResetEnd(VectorBase* vector)
	{
		*(int*)((byte*)vector + 4) = *(int*)vector;
	}

	internal unsafe static void SetBuffer(VectorBase* vector, ObjectRef** buffer)
	{
		aqo(vector, buffer);
	}

	internal unsafe static void ClearStorage(VectorBase* vector)
	{
		ara(vector);
	}

	/// <summary>
	/// Zeroes all three 4-byte words and returns the same pointer, so it can start an expression.
	/// </summary>
	internal unsafe static VectorBase* InitEmptyVector(VectorBase* vector)
	{
		*(int*)vector = 0;
		*(int*)((byte*)vector + 4) = 0;
		*(int*)((byte*)vector + 8) = 0;
		return vector;
	}

	internal unsafe static sbyte* GetData(StringBase* str)
	{
		sbyte* array = (sbyte*)str;
		// A capacity of 16 or more means the bytes live elsewhere and offset 0 holds their
		// pointer; after InitSmall the capacity is 15, so the record's own address is returned.
		if (*(uint*)((byte*)str + 20) >= 16u)
		{
			array = *(sbyte**)str;
		}
		return array;
	}

	internal unsafe static StringBase* AssignString(StringBase* str, sbyte* text)
	{
		sbyte* ptr = text;
		// Counts bytes up to the first zero byte, so "abc" gives 3, and that length goes to arh
		// without the terminator.
		while (*ptr != 0)
		{
			ptr++;
		}
		int length = (int)(ptr - text);
		return arh(str, text, (uint)length);
	}

	internal unsafe static void Drop(MapBase* map)
	{
	}

	internal unsafe static void DropString(ShortString* str)
	{
	}

	internal unsafe static SliceBase* AsSlice(VectorBase* vector)
	{
		return (SliceBase*)vector;
	}

	internal unsafe static void EraseRange(VectorBase* vector, ObjectRef** first, ObjectRef** last)
	{
	}

	internal unsafe static void ReserveRange(VectorBase* vector, ObjectRef** first, ObjectRef** last)
	{
	}

	internal unsafe static StringView* AsView(StringBase* str)
	{
		return (StringView*)str;
	}

	/// <summary>
	/// Sets length 0, capacity 15 and a zero first byte, the inline state that GetData and
	/// IsHeapAllocated recognise by capacity below 16.
	/// </summary>
	internal unsafe static void InitSmall(StringBase* str)
	{
		*(int*)((byte*)str + 16) = 0;
		*(int*)((byte*)str + 20) = 15;
		*(sbyte*)str = 0;
	}

	internal unsafe static StringBase* AssignCString(StringBase* str, sbyte* text)
	{
		sbyte* ptr = text;
		while (*ptr != 0)
		{
			ptr++;
		}
		// Measures the text the same way as AssignString, but passes the length to arf instead of
		// arh.
		return arf(str, text, (uint)(int)(ptr - text));
	}

	internal unsafe static StringBase* AssignCStringTo(StringBase* str, sbyte* text)
	{
		sbyte* ptr = text;
		while (*ptr != 0)
		{
			ptr++;
		}
		int length = (int)(ptr - text);
		return arh(str, text, (uint)length);
	}

	internal unsafe static void ResetRecord(ShortString.ShortStringRecord* record)
	{
	}

	internal unsafe static sbyte* GetStringData(ShortString* str)
	{
		sbyte* array = (sbyte*)str;
		// Uses the same capacity-16 test as GetData to choose between inline bytes and the stored
		// pointer.
		if (*(uint*)((byte*)str + 20) >= 16u)
		{
			array = *(sbyte**)str;
		}
		return array;
	}

	internal unsafe static sbyte* GetBufferPtr(ShortString* str)
	{
		sbyte* array = (sbyte*)str;
		if (*(uint*)((byte*)str + 20) >= 16u)
		{
			array = *(sbyte**)str;
		}
		return array;
	}

	internal unsafe static SliceBase* AsSpan(SpanBase* span)
	{
		return (SliceBase*)span;
	}

	/// <summary>
	/// On a tie the left pointer is returned, so 5 and 5 gives left.
	/// </summary>
	internal unsafe static uint* MaxRef(uint* left, uint* right)
	{
		if (*left >= *right)
		{
			return left;
		}
		return right;
	}

	internal unsafe static StringView* AsMapView(MapBase* map)
	{
		return (StringView*)map;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsHeapAllocated(ShortString* str)
	{
		return *(uint*)((byte*)str + 20) >= 16u;
	}

	internal unsafe static void CopyByte(sbyte* destination, sbyte* source)
	{
		*destination = *source;
	}

	internal unsafe static sbyte* CopyBytes(sbyte* destination, sbyte* source, uint count)
	{
		// Returns the CopyMemoryBlock result cast to a byte pointer, which lets callers use it as
		// the destination.
		return (sbyte*)CopyMemoryBlock(destination, source, count);
	}

	internal unsafe static uint MeasureLength(sbyte* text)
	{
		sbyte* ptr = text;
		while (*ptr != 0)
		{
			ptr++;
		}
		return (uint)(int)(ptr - text);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ContentEquals(StringBase* str, sbyte* text)
	{
		return EqualsCString(str, text);
	}

	internal unsafe static ObjectRef** AsSelf(ObjectRef** pointer)
	{
		return pointer;
	}

	internal unsafe static ObjectRef** AsBase(ObjectRef** pointer)
	{
		return pointer;
	}

	/// <summary>
	/// Copies one 4-byte word; the slice argument is not read.
	/// </summary>
	internal unsafe static void CopyElement(SliceBase* slice, ObjectRef** destination, ObjectRef** source)
	{
		*(int*)destination = *(int*)source;
	}

	/// <summary>
	/// Zeroes three words like InitEmptyVector; the allocator argument is not used.
	/// </summary>
	internal unsafe static SpanBase* InitWith(SpanBase* span, Allocator allocator)
	{
		*(int*)span = 0;
		*(int*)((byte*)span + 4) = 0;
		*(int*)((byte*)span + 8) = 0;
		return span;
	}

	internal unsafe static void Detach(ObjectRef** first, ObjectRef** last, SliceBase* slice)
	{
	}

	internal unsafe static void ReleaseRef(sbyte** pointer)
	{
	}

	internal unsafe static sbyte* Forward(sbyte* text)
	{
		return text;
	}

	internal unsafe static TripleBase* InitTriple(TripleBase* triple)
	{
		*(int*)triple = 0;
		*(int*)((byte*)triple + 4) = 0;
		*(int*)((byte*)triple + 8) = 0;
		return triple;
	}

	internal unsafe static uint GetGrowCapacity(VectorBase* vector, uint requested)
	{
		// The distance between the words at offsets 8 and 0 is shifted right by 2, counting 4-byte
		// elements: a 40-byte span gives 10.
		uint capacity = (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
		uint half = capacity >> 1;
		// If growing by half would pass 1073741823 elements, the requested count is returned
		// instead of an overflowing value.
		if (capacity > 1073741823u - half)
		{
			return requested;
		}
		uint grown = half + capacity;
		// Capacity 10 grows to 15, so a request of 12 gets 15 and a request of 20 gets 20.
		if (grown < requested)
		{
			return requested;
		}
		return grown;
	}

	internal unsafe static void MoveRange(VectorBase* vector, ObjectRef** first, ObjectRef** last, ObjectRef** destination)
	{
		// Copies the byte distance between first and last; the vector argument is not read.
		CopyMemoryBlock(destination, first, (uint)((byte*)last - (byte*)first));
	}

	internal unsafe static ObjectRef** MoveRangeEnd(VectorBase* vector, ObjectRef** first, ObjectRef** last, ObjectRef** destination)
	{
		int byteCount = (int)((byte*)last - (byte*)first);
		CopyMemoryBlock(destination, first, (uint)byteCount);
		// The returned pointer lies past the copied bytes, rounded down to whole 4-byte elements,
		// so 12 bytes gives destination plus 12.
		return (ObjectRef**)((byte*)destination + (byteCount >> 2) * 4);
	}

	internal unsafe static uint MaxSize(VectorBase* vector)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Counts above 1073741823 go to apx before multiplying, which keeps count * 4 within a uint.
	/// Blocks of 4096 bytes or more go through AllocateAlignedMemory and smaller ones through
	/// AllocateHeapBlock. A count of zero yields null and allocates nothing.
	/// </summary>
	internal unsafe static ObjectRef** AllocateElements(SliceBase* slice, uint count)
	{
		if (count > 1073741823u)
		{
			apx();
		}
		uint byteCount = count * 4u;
		void* ptr;
		if (byteCount >= 4096u)
		{
			ptr = AllocateAlignedMemory(byteCount);
		}
		else if (byteCount != 0u)
		{
			ptr = AllocateHeapBlock(byteCount);
		}
		else
		{
			ptr = null;
		}
		return (ObjectRef**)ptr;
	}

	internal unsafe static SliceBase* AsSliceSelf(SliceBase* slice)
	{
		return slice;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsCString(StringBase* str, sbyte* text)
	{
		sbyte* ptr = text;
		while (*ptr != 0)
		{
			ptr++;
		}
		int length = (int)(ptr - text);
		sbyte* data = (sbyte*)str;
		// Picks the inline or heap bytes with the capacity-16 test before comparing them.
		if (*(uint*)((byte*)str + 20) >= 16u)
		{
			data = *(sbyte**)str;
		}
		uint size = *(uint*)((byte*)str + 16);
		// A length mismatch returns false before any bytes are read.
		if ((int)size != length)
		{
			return false;
		}
		for (uint i = 0u; i < size; i++)
		{
			// Bytes are compared as unsigned values one by one, and the first difference ends the
			// loop.
			if ((byte)data[i] != (byte)text[i])
			{
				return false;
			}
		}
		return true;
	}

	internal unsafe static uint MaxLength(StringBase* str)
	{
		return 2147483647u;
	}

	/// <summary>
	/// Uses the same size split as element allocation: 4096 bytes or more through
	/// AllocateAlignedMemory, smaller through AllocateHeapBlock, and zero yields null.
	/// </summary>
	internal unsafe static sbyte* AllocateChars(StringView* view, uint size)
	{
		void* ptr;
		if (size >= 4096u)
		{
			ptr = AllocateAlignedMemory(size);
		}
		else if (size != 0u)
		{
			ptr = AllocateHeapBlock(size);
		}
		else
		{
			ptr = null;
		}
		return (sbyte*)ptr;
	}

	internal unsafe static StringView* AsViewSelf(StringView* view)
	{
		return view;
	}

	internal unsafe static SliceBase* AsSpanOf(VectorBase* vector)
	{
		return (SliceBase*)vector;
	}

	internal unsafe static void MoveRangeWith(VectorBase* vector, ObjectRef** first, ObjectRef** last, ObjectRef** destination, Comparer comparer)
	{
		CopyMemoryBlock(destination, first, (uint)((byte*)last - (byte*)first));
	}

	internal unsafe static uint GetCount(VectorBase* vector)
	{
		return (uint)(*(int*)((byte*)vector + 8) - *(int*)vector >> 2);
	}

	internal unsafe static uint MaxElements(SliceBase* slice)
	{
		return 1073741823u;
	}

	internal unsafe static StringView* AsStringView(StringBase* str)
	{
		return (StringView*)str;
	}

	internal static uint CalculateStringCapacity(uint requested, uint oldCapacity, uint maxCapacity)
	{
		// ORing with 0xF rounds up to the next value of the form 16k minus 1, so 20 becomes 31 and
		// 16 stays 31.
		uint rounded = requested | 0xFu;
		if (rounded > maxCapacity)
		{
			return maxCapacity;
		}
		uint half = oldCapacity >> 1;
		// If growing the old capacity by half would pass maxCapacity, the maximum is returned
		// instead.
		if (oldCapacity > maxCapacity - half)
		{
			return maxCapacity;
		}
		uint grown = oldCapacity + half;
		// With old capacity 15 the grown value is 22, so a request of 20 gets 31; with old
		// capacity 47 the grown value is 70, so a request of 40 gets 70.
		if (rounded < grown)
		{
			return grown;
		}
		return rounded;
	}

	internal unsafe static ShortString.ShortStringRecord* AsRecord(ShortString.ShortStringRecord* record)
	{
		return record;
	}

	internal unsafe static uint MaxViewSize(StringView* view)
	{
		return uint.MaxValue;
	}

	internal unsafe static SliceBase* AsSliceView(SpanBase* span)
	{
		return (SliceBase*)span;
	}

	internal unsafe static StringView* AsMapSelf(MapBase* map)
	{
		return (StringView*)map;
	}

	internal unsafe static void AssignRef(sbyte** destination, sbyte** source)
	{
		*(int*)destination = *(int*)source;
	}

	/// <summary>
	/// Behaves like MoveRangeEnd with its arguments in a different order.
	/// </summary>
	internal unsafe static ObjectRef** RelocateRange(ObjectRef** first, ObjectRef** last, ObjectRef** destination, SliceBase* slice)
	{
		int byteCount = (int)((byte*)last - (byte*)first);
		CopyMemoryBlock(destination, first, (uint)byteCount);
		return (ObjectRef**)((byte*)destination + (byteCount >> 2) * 4);
	}

	internal unsafe static ObjectRef** Dereference(ObjectRef*** pointer)
	{
		return *pointer;
	}

	internal unsafe static uint* MinRef(uint* left, uint* right)
	{
		// On a tie the left pointer is returned, matching MaxRef.
		if (*right >= *left)
		{
			return left;
		}
		return right;
	}

	internal static uint ToByteOffset(uint count)
	{
		// Counts above 1073741823 go to apx before the shift, keeping count times 4 within a uint.
		if (count > 1073741823u)
		{
			apx();
		}
		return count << 2;
	}

	/// <summary>
	/// Uses the same size split: 4096 bytes or more through AllocateAlignedMemory, smaller through
	/// AllocateHeapBlock, and zero returns null.
	/// </summary>
	internal unsafe static void* AllocateAligned(uint size)
	{
		if (size >= 4096u)
		{
			return AllocateAlignedMemory(size);
		}
		if (size != 0u)
		{
			return AllocateHeapBlock(size);
		}
		return null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CompareBytes(sbyte* left, uint leftLength, sbyte* right, uint rightLength)
	{
		// Unequal lengths fail at once, so the byte loop only runs over equal-length inputs, and
		// two zero lengths compare equal.
		if (leftLength != rightLength)
		{
			return false;
		}
		for (uint i = 0u; i < leftLength; i++)
		{
			if ((byte)left[i] != (byte)right[i])
			{
				return false;
			}
		}
		return true;
	}

	internal static uint Forward32(uint value)
	{
		return value;
	}
}
