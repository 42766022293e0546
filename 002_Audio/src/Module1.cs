using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static int MaxCount()
	{
		return int.MaxValue;
	}

	internal unsafe static void FreeBlock(BlockRef* r)
	{
		bei(r);
	}

	[SpecialName]
	internal unsafe static BlockRef* AssignPointer(BlockRef* r, BlockRef* @as)
	{
		beh(r, @as);
		return r;
	}

	internal unsafe static void* AllocateBlock(uint r)
	{
		return atq(r);
	}

	internal static uint Identity(uint r)
	{
		return r;
	}

	internal unsafe static void Touch(NodeRef* r)
	{
	}

	internal unsafe static void Bind(NodeRef* r, AllocatorRef* @as)
	{
	}

	/// <summary>
	/// A null source stores 0 rather than reading through it.
	/// </summary>
	internal unsafe static void CopyFirst(PairRef* r, SourceRef* @as)
	{
		if (@as == null)
		{
			*(int*)r = 0;
		}
		else
		{
			*(int*)r = *(int*)@as;
		}
	}

	internal unsafe static MapRef* Compose(MapRef* r, AllocatorRef* @as, NodeRef* by)
	{
		return r;
	}

	internal unsafe static void Settle(MapRef* r)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsEmpty(VectorBase* r)
	{
		return *(int*)r == *(int*)((byte*)r + 4);
	}

	internal unsafe static ObjectRef** GetEnd(VectorBase* r)
	{
		return *(ObjectRef***)((byte*)r + 4);
	}

	internal unsafe static ObjectRef** GetBegin(VectorBase* r)
	{
		return *(ObjectRef***)r;
	}

	/// <summary>
	/// Empties the vector by moving end back to begin, leaving the storage and capacity in place.
	/// </summary>
	internal unsafe static void ResetEnd(VectorBase* r)
	{
		*(int*)((byte*)r + 4) = *(int*)r;
	}

	internal unsafe static void SetBuffer(VectorBase* r, ObjectRef** @as)
	{
		aqo(r, @as);
	}

	internal unsafe static void ClearStorage(VectorBase* r)
	{
		ara(r);
	}

	internal unsafe static VectorBase* InitEmptyVector(VectorBase* r)
	{
		*(int*)r = 0;
		*(int*)((byte*)r + 4) = 0;
		*(int*)((byte*)r + 8) = 0;
		return r;
	}

	internal unsafe static sbyte* GetData(StringBase* r)
	{
		sbyte* array = (sbyte*)(void*)r;
		if (*(uint*)((byte*)r + 20) >= 16u)
		{
			array = *(sbyte**)(void*)r;
		}
		return array;
	}

	internal unsafe static StringBase* AssignString(StringBase* r, sbyte* @as)
	{
		sbyte* ptr = @as;
		while (*ptr != 0)
		{
			ptr++;
		}
		int num = (int)(ptr - @as);
		return arh(r, @as, (uint)num);
	}

	internal unsafe static void Drop(MapBase* r)
	{
	}

	internal unsafe static void DropString(ShortString* r)
	{
	}

	internal unsafe static SliceBase* AsSlice(VectorBase* r)
	{
		return (SliceBase*)r;
	}

	internal unsafe static void EraseRange(VectorBase* r, ObjectRef** @as, ObjectRef** by)
	{
	}

	internal unsafe static void ReserveRange(VectorBase* r, ObjectRef** @as, ObjectRef** by)
	{
	}

	internal unsafe static StringView* AsView(StringBase* r)
	{
		return (StringView*)r;
	}

	/// <summary>
	/// Sets size 0 and capacity 15, the largest inline capacity, and writes the terminator into the
	/// inline buffer.
	/// </summary>
	internal unsafe static void InitSmall(StringBase* r)
	{
		*(int*)((byte*)r + 16) = 0;
		*(int*)((byte*)r + 20) = 15;
		*(sbyte*)r = 0;
	}

	internal unsafe static StringBase* AssignCString(StringBase* r, sbyte* @as)
	{
		sbyte* ptr = @as;
		while (*ptr != 0)
		{
			ptr++;
		}
		return arf(r, @as, (uint)(int)(ptr - @as));
	}

	internal unsafe static StringBase* AssignCStringTo(StringBase* r, sbyte* @as)
	{
		sbyte* ptr = @as;
		while (*ptr != 0)
		{
			ptr++;
		}
		int num = (int)(ptr - @as);
		return arh(r, @as, (uint)num);
	}

	internal unsafe static void ResetRecord(ShortString.ShortStringRecord* r)
	{
	}

	/// <summary>
	/// The string layout keeps its size at offset 16 and its capacity at offset 20. A capacity of
	/// 16 or more means offset 0 holds a pointer to heap data. Otherwise the characters sit inline
	/// in the first 16 bytes.
	/// </summary>
	internal unsafe static sbyte* GetStringData(ShortString* r)
	{
		sbyte* array = (sbyte*)(void*)r;
		if (*(uint*)((byte*)r + 20) >= 16u)
		{
			array = *(sbyte**)(void*)r;
		}
		return array;
	}

	internal unsafe static sbyte* GetBufferPtr(ShortString* r)
	{
		sbyte* array = (sbyte*)(void*)r;
		if (*(uint*)((byte*)r + 20) >= 16u)
		{
			array = *(sbyte**)(void*)r;
		}
		return array;
	}

	internal unsafe static SliceBase* AsSpan(SpanBase* r)
	{
		return (SliceBase*)r;
	}

	/// <summary>
	/// On a tie the first pointer is returned.
	/// </summary>
	internal unsafe static uint* MaxRef(uint* r, uint* @as)
	{
		if (*r >= *@as)
		{
			return r;
		}
		return @as;
	}

	internal unsafe static StringView* AsMapView(MapBase* r)
	{
		return (StringView*)r;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsHeapAllocated(ShortString* r)
	{
		return *(uint*)((byte*)r + 20) >= 16u;
	}

	internal unsafe static void CopyByte(sbyte* r, sbyte* @as)
	{
		*r = *@as;
	}

	internal unsafe static sbyte* CopyBytes(sbyte* r, sbyte* @as, uint by)
	{
		return (sbyte*)ben(r, @as, by);
	}

	internal unsafe static uint MeasureLength(sbyte* r)
	{
		sbyte* ptr = r;
		while (*ptr != 0)
		{
			ptr++;
		}
		return (uint)(int)(ptr - r);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ContentEquals(StringBase* r, sbyte* @as)
	{
		return EqualsCString(r, @as);
	}

	internal unsafe static ObjectRef** AsSelf(ObjectRef** r)
	{
		return r;
	}

	internal unsafe static ObjectRef** AsBase(ObjectRef** r)
	{
		return r;
	}

	internal unsafe static void CopyElement(SliceBase* r, ObjectRef** @as, ObjectRef** by)
	{
		*(int*)(void*)@as = *(int*)(void*)by;
	}

	internal unsafe static SpanBase* InitWith(SpanBase* r, Allocator @as)
	{
		*(int*)r = 0;
		*(int*)((byte*)r + 4) = 0;
		*(int*)((byte*)r + 8) = 0;
		return r;
	}

	internal unsafe static void Detach(ObjectRef** r, ObjectRef** @as, SliceBase* by)
	{
	}

	internal unsafe static void ReleaseRef(sbyte** r)
	{
	}

	internal unsafe static sbyte* Forward(sbyte* r)
	{
		return r;
	}

	internal unsafe static TripleBase* InitTriple(TripleBase* r)
	{
		*(int*)r = 0;
		*(int*)((byte*)r + 4) = 0;
		*(int*)((byte*)r + 8) = 0;
		return r;
	}

	/// <summary>
	/// Computes the next capacity in elements, treating the word at offset 8 minus the word at
	/// offset 0 as a byte span of 4-byte slots. It grows by half, so capacity 10 gives 15, and a
	/// request of 20 against capacity 10 gives 20. If adding half would pass the 1073741823 element
	/// limit, the request is returned as is.
	/// </summary>
	internal unsafe static uint GetGrowCapacity(VectorBase* r, uint @as)
	{
		uint num = (uint)(*(int*)((byte*)r + 8) - *(int*)r >> 2);
		uint num2 = num >> 1;
		// Checked as old > limit - half, so old + half never wraps.
		if (num > 1073741823u - num2)
		{
			return @as;
		}
		uint num4 = num2 + num;
		if (num4 < @as)
		{
			return @as;
		}
		return num4;
	}

	internal unsafe static void MoveRange(VectorBase* r, ObjectRef** @as, ObjectRef** by, ObjectRef** @do)
	{
		ben(@do, @as, (uint)((byte*)(void*)by - (byte*)(void*)@as));
	}

	/// <summary>
	/// Copies the byte span and returns the destination advanced by the number of whole 4-byte
	/// elements copied. For example, 12 bytes advances 3 slots.
	/// </summary>
	internal unsafe static ObjectRef** MoveRangeEnd(VectorBase* r, ObjectRef** @as, ObjectRef** by, ObjectRef** @do)
	{
		int num = (int)((byte*)(void*)by - (byte*)(void*)@as);
		ben(@do, @as, (uint)num);
		return (ObjectRef**)((byte*)(void*)@do + (num >> 2) * 4);
	}

	internal unsafe static uint MaxSize(VectorBase* r)
	{
		return 1073741823u;
	}

	/// <summary>
	/// Counts above 1073741823 go to apx before multiplying, which keeps count * 4 within a uint.
	/// Blocks of 4096 bytes or more go through atp and smaller ones through atq. A count of zero
	/// yields null and allocates nothing.
	/// </summary>
	internal unsafe static ObjectRef** AllocateElements(SliceBase* r, uint @as)
	{
		if (@as > 1073741823u)
		{
			apx();
		}
		uint num = @as * 4u;
		void* ptr;
		if (num >= 4096u)
		{
			ptr = atp(num);
		}
		else if (num != 0u)
		{
			ptr = atq(num);
		}
		else
		{
			ptr = null;
		}
		return (ObjectRef**)ptr;
	}

	internal unsafe static SliceBase* AsSliceSelf(SliceBase* r)
	{
		return r;
	}

	/// <summary>
	/// Measures the C string first, so mismatched lengths return false without reading any bytes.
	/// Bytes are compared as unsigned.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqualsCString(StringBase* r, sbyte* @as)
	{
		sbyte* ptr = @as;
		while (*ptr != 0)
		{
			ptr++;
		}
		int length = (int)(ptr - @as);
		sbyte* data = (sbyte*)(void*)r;
		if (*(uint*)((byte*)r + 20) >= 16u)
		{
			data = *(sbyte**)(void*)r;
		}
		uint size = *(uint*)((byte*)r + 16);
		if ((int)size != length)
		{
			return false;
		}
		for (uint i = 0u; i < size; i++)
		{
			if ((byte)data[i] != (byte)@as[i])
			{
				return false;
			}
		}
		return true;
	}

	internal unsafe static uint MaxLength(StringBase* r)
	{
		return 2147483647u;
	}

	/// <summary>
	/// Uses the same size split as element allocation: 4096 bytes or more through atp, smaller
	/// through atq, and zero yields null.
	/// </summary>
	internal unsafe static sbyte* AllocateChars(StringView* r, uint @as)
	{
		void* ptr;
		if (@as >= 4096u)
		{
			ptr = atp(@as);
		}
		else if (@as != 0u)
		{
			ptr = atq(@as);
		}
		else
		{
			ptr = null;
		}
		return (sbyte*)ptr;
	}

	internal unsafe static StringView* AsViewSelf(StringView* r)
	{
		return r;
	}

	internal unsafe static SliceBase* AsSpanOf(VectorBase* r)
	{
		return (SliceBase*)r;
	}

	internal unsafe static void MoveRangeWith(VectorBase* r, ObjectRef** @as, ObjectRef** by, ObjectRef** @do, Comparer @if)
	{
		ben(@do, @as, (uint)((byte*)(void*)by - (byte*)(void*)@as));
	}

	internal unsafe static uint GetCount(VectorBase* r)
	{
		return (uint)(*(int*)((byte*)r + 8) - *(int*)r >> 2);
	}

	internal unsafe static uint MaxElements(SliceBase* r)
	{
		return 1073741823u;
	}

	internal unsafe static StringView* AsStringView(StringBase* r)
	{
		return (StringView*)r;
	}

	/// <summary>
	/// Picks a new string capacity. The request is rounded up so its low four bits are set, so 20
	/// becomes 31. The old capacity grows by half, so 30 becomes 45. The larger of the two wins,
	/// capped at the limit in the third argument.
	/// </summary>
	internal static uint ClampIndex(uint r, uint @as, uint by)
	{
		uint num4 = r | 0xFu;
		if (num4 > by)
		{
			return by;
		}
		uint num2 = @as >> 1;
		// Written as a subtraction so that old + half cannot overflow.
		if (@as > by - num2)
		{
			return by;
		}
		uint num = @as + num2;
		if (num4 < num)
		{
			return num;
		}
		return num4;
	}

	internal unsafe static ShortString.ShortStringRecord* AsRecord(ShortString.ShortStringRecord* r)
	{
		return r;
	}

	internal unsafe static uint MaxViewSize(StringView* r)
	{
		return uint.MaxValue;
	}

	internal unsafe static SliceBase* AsSliceView(SpanBase* r)
	{
		return (SliceBase*)r;
	}

	internal unsafe static StringView* AsMapSelf(MapBase* r)
	{
		return (StringView*)r;
	}

	internal unsafe static void AssignRef(sbyte** r, sbyte** @as)
	{
		*(int*)r = *(int*)@as;
	}

	/// <summary>
	/// The arguments are source begin, source end and destination. The result points just past the
	/// last element copied.
	/// </summary>
	internal unsafe static ObjectRef** RelocateRange(ObjectRef** r, ObjectRef** @as, ObjectRef** by, SliceBase* @do)
	{
		int num = (int)((byte*)(void*)@as - (byte*)(void*)r);
		ben(by, r, (uint)num);
		ObjectRef** result = (ObjectRef**)((byte*)(void*)by + (num >> 2) * 4);
		return result;
	}

	internal unsafe static ObjectRef** Dereference(ObjectRef*** r)
	{
		return *r;
	}

	/// <summary>
	/// On a tie the first pointer is returned.
	/// </summary>
	internal unsafe static uint* MinRef(uint* r, uint* @as)
	{
		if (*@as >= *r)
		{
			return r;
		}
		return @as;
	}

	/// <summary>
	/// Converts an element count to bytes. Counts above 1073741823 go to apx before the shift, so
	/// the shift cannot lose bits.
	/// </summary>
	internal static uint ToByteOffset(uint r)
	{
		if (r > 1073741823u)
		{
			apx();
		}
		return r << 2;
	}

	/// <summary>
	/// Uses the same size split: 4096 bytes or more through atp, smaller through atq, and zero
	/// returns null.
	/// </summary>
	internal unsafe static void* AllocateAligned(uint r)
	{
		if (r >= 4096u)
		{
			return atp(r);
		}
		if (r != 0u)
		{
			return atq(r);
		}
		return null;
	}

	/// <summary>
	/// Lengths are compared before any bytes, so a zero length with equal sizes returns true
	/// without touching either buffer.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CompareBytes(sbyte* r, uint @as, sbyte* by, uint @do)
	{
		if (@as != @do)
		{
			return false;
		}
		for (uint i = 0u; i < @as; i++)
		{
			if ((byte)r[i] != (byte)by[i])
			{
				return false;
			}
		}
		return true;
	}

	internal static uint Forward32(uint r)
	{
		return r;
	}
}
