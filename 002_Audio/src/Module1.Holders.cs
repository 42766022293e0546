internal partial class Module1 {
    /// <summary>
    /// Compares up to count bytes lexicographically and returns -1, 0 or 1 at the first byte that
    /// differs, or 0 if none differ. A count of 0 returns 0 without reading either pointer. For
    /// example, "ab" against "ac" with count 2 matches at index 0 and returns -1 at index 1,
    /// because 'b' is less than 'c'.
    /// </summary>
    internal static unsafe int CompareBytes(sbyte* left, sbyte* right, uint count) {
        if (count == 0u) {
            return 0;
        }
        // Only the right pointer is advanced. Each left byte is read at current plus this fixed
        // distance, so both sides stay in step without a second cursor.
        int offset = (int)((nint)left - (nint)right);
        sbyte* current = right;
        uint remaining = count;
        while (true) {
            // Both sides are read as byte, not sbyte, so a value such as 0x80 sorts above 0x7F
            // even though the parameters are sbyte pointers.
            byte leftByte = *(byte*)((nint)current + offset);
            byte rightByte = *(byte*)current;
            if (leftByte < rightByte) {
                return -1;
            }
            if (leftByte > rightByte) {
                return 1;
            }
            // The loop stops after the last byte has been compared. It does not scan for a
            // terminator, so embedded zero bytes are compared like any other value.
            if (remaining == 1u) {
                return 0;
            }
            remaining = remaining - 1u;
            current = (sbyte*)((nint)current + 1);
        }
    }
    internal static unsafe sbyte** AsPointerArray(sbyte** values) {
        return values;
    }
    internal static unsafe sbyte** ToPointerArray(sbyte** values) {
        return values;
    }
    /// <summary>
    /// Copies the raw bytes from first up to, but not including, last into destination. It returns
    /// the destination address just past the copied data, so a caller can chain further copies
    /// after it.
    /// </summary>
    internal static unsafe ObjectRef** CopyBlock(ObjectRef** first, ObjectRef** last, ObjectRef** destination) {
        uint byteCount = (uint)(int)((nint)last - (nint)first);
        CopyMemoryBlock((void*)destination, (void*)first, byteCount);
        return (ObjectRef**)((int)byteCount + (nint)destination);
    }
    /// <summary>
    /// Allocates size plus 35 bytes and returns an address rounded up to a multiple of 32. The
    /// original block address is stored in the 4 bytes just below the returned pointer, so the
    /// matching release must read it from aligned minus 4.
    /// </summary>
    internal static unsafe void* AllocateAlignedMemory(uint size) {
        uint total = size + 35u;
        // If adding 35 wraps around 32 bits, total ends up no larger than size. That case is sent
        // to ResetState before the allocation is attempted.
        if (total <= size) {
            ResetState();
        }
        uint block = (uint)AllocateHeapBlock(total);
        if (block == 0u) {
            apx();
        }
        // Clearing the low five bits rounds block + 35 down to a multiple of 32, which always
        // leaves at least 4 bytes below it inside the block. For example, block 0x1004 gives
        // 0x1027, which is masked to 0x1020, and the original address sits at 0x101C.
        void* aligned = (void*)(block + 35u & 4294967264u);
        *(int*)((nint)aligned - 4) = (int)block;
        return aligned;
    }
    internal static unsafe void* SelectPointer(uint size, void* pointer) {
        return pointer;
    }
    /// <summary>
    /// Two records count as equal when CompareTextSpans reports 0 for the spans that begin 4 bytes
    /// into each record. Whatever is stored in the first 4 bytes is not compared.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasEqualKey(KeyRecord* left, KeyRecord* right) {
        return CompareTextSpans((KeyEntry*)((nint)left + 4), (KeyEntry*)((nint)right + 4)) == 0;
    }
    internal static unsafe void DoNothing(RefCounter* counter) {
    }
    /// <summary>
    /// Sets the two 32-bit counts at offsets 4 and 8 to 1 and leaves the first word untouched.
    /// </summary>
    internal static unsafe RefCounter* InitializeCounters(RefCounter* counter) {
        *(int*)((nint)counter + 4) = 1;
        *(int*)((nint)counter + 8) = 1;
        return counter;
    }
    /// <summary>
    /// Used as a native packet callback. The handle must come from GCHandle.ToIntPtr for a live
    /// HttpSessionContext, otherwise the cast of Target fails. Each call increments the session's
    /// packet count and then raises OnHTTPPacket with the raw data pointer, its length and
    /// session.bnx.
    /// </summary>
    internal static unsafe int DispatchHttpPacket(void* handle, byte* data, int length) {
        nint handlePointer = new System.IntPtr(handle);
        System.Runtime.InteropServices.GCHandle gcHandle = System.Runtime.InteropServices.GCHandle.FromIntPtr(handlePointer);
        HttpSessionContext session = (HttpSessionContext)gcHandle.Target;
        session.PacketCount = session.PacketCount + 1;
        Pelvenia.FFMPEG.HTTPPacketEventArgs args = new Pelvenia.FFMPEG.HTTPPacketEventArgs((System.IntPtr)(void*)data, length, session.bnx);
        session.OnHTTPPacket(args);
        // Returning length reports every byte of the packet as handled, whatever the event
        // handlers did with it.
        return length;
    }
    /// <summary>
    /// Calls aua on the value held at offset 4 only when it is non-zero, so a holder still zeroed
    /// by InitializeWithName is skipped. The field is not cleared afterwards.
    /// </summary>
    internal static unsafe void ReleaseNestedHandle(NamedHolder* holder) {
        uint value = (uint)(*(int*)((nint)holder + 4));
        if (value != 0u) {
            aua(value);
        }
    }
    internal static unsafe sbyte* GetPointer(Holder* holder) {
        return *(sbyte**)holder;
    }
    internal static unsafe void ReleaseNestedBuffer(Holder* holder) {
        uint value = (uint)(*(int*)((nint)holder + 4));
        if (value != 0u) {
            aua(value);
        }
    }
    /// <summary>
    /// Both words are zeroed before auj runs, so auj always starts from an empty holder.
    /// </summary>
    internal static unsafe NamedHolder* InitializeWithName(NamedHolder* holder, sbyte* name) {
        *(int*)holder = 0;
        *(int*)((nint)holder + 4) = 0;
        StringWrapper wrapper = default;
        auj(holder, name, wrapper);
        return holder;
    }
    internal static unsafe Holder* InitializeEmptyPair(Holder* holder) {
        *(int*)holder = 0;
        *(int*)((nint)holder + 4) = 0;
        return holder;
    }
    /// <summary>
    /// Frees the pointer stored 12 bytes into the slot. The slot itself is not cleared.
    /// </summary>
    internal static unsafe void DisposeSlotObject(OwnedSlot* slot) {
        FreeMemoryBlock(*(void**)((nint)slot + 12));
    }
    /// <summary>
    /// The byte at offset 8 marks ownership. Only references with that byte set free their name
    /// pointer, and InitializeOwnedRef always sets it to 1.
    /// </summary>
    internal static unsafe void FreeIfOwned(OwnedRef* reference) {
        if (*(byte*)((nint)reference + 8) != 0) {
            FreeMemoryBlock(*(void**)reference);
        }
    }
    /// <summary>
    /// Stores the name at offset 0, the wrapper at offset 4 and the ownership flag at offset 8.
    /// This is the layout that FreeIfOwned relies on.
    /// </summary>
    internal static unsafe OwnedRef* InitializeOwnedRef(OwnedRef* reference, sbyte* name, StringWrapper* wrapper) {
        *(sbyte**)reference = name;
        *(StringWrapper**)((nint)reference + 4) = wrapper;
        *(sbyte*)((nint)reference + 8) = 1;
        return reference;
    }
    internal static unsafe void NoOpRelease(OwnedSlot* slot) {
    }
    internal static unsafe StringWrapper* AsWrapper(WrapperRef* reference) {
        return (StringWrapper*)reference;
    }
    internal static unsafe StringWrapper* AsWrapperCopy(WrapperRef* reference) {
        return (StringWrapper*)reference;
    }
    internal static unsafe StringWrapper* IdentityWrapper(StringWrapper* wrapper) {
        return wrapper;
    }
    internal static unsafe void SetNameAndOwner(NamedHolder* holder, sbyte* name, RefCounter* owner) {
        *(sbyte**)holder = name;
        *(RefCounter**)((nint)holder + 4) = owner;
    }
    internal static unsafe void FreeName(StringWrapper* wrapper, sbyte* name) {
        FreeMemoryBlock((void*)name);
    }
    internal static unsafe StringWrapper* ReturnWrapper(StringWrapper* wrapper) {
        return wrapper;
    }
    /// <summary>
    /// Only the first 32-bit word of values is copied into reference. The context and wrapper
    /// arguments are not read.
    /// </summary>
    internal static unsafe WrapperRef* CopyFirstValue(WrapperRef* reference, Context context, StringWrapper* wrapper, sbyte** values) {
        *(int*)reference = *(int*)values;
        return reference;
    }
    internal static unsafe StringWrapper* ReturnWrapperAlt(StringWrapper* wrapper) {
        return wrapper;
    }
    internal static unsafe sbyte** ReturnRefArray(sbyte** values) {
        return values;
    }
    /// <summary>
    /// Writes the result of GetNextUnit for the object at source offset 4 into the 32-bit field at
    /// target offset 880. It returns true in every case.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SetConfigFromSource(ConfigSource* source, ConfigTarget* target) {
        *(int*)((nint)target + 880) = GetNextUnit(*(ue**)((nint)source + 4));
        return true;
    }
    /// <summary>
    /// The payload begins 21 bytes into the block, so it is not guaranteed to be aligned.
    /// </summary>
    internal static unsafe sbyte* GetPayloadStart(DataBlock* block) {
        return (sbyte*)((nint)block + 21);
    }
    /// <summary>
    /// Writes the decimal form of value backwards, ending just before end, and returns a pointer to
    /// its first digit. The caller must leave up to 10 bytes of room before end, which is the
    /// length of the largest uint.
    /// </summary>
    internal static unsafe sbyte* WriteDecimalDigits(sbyte* end, uint value) {
        uint remaining = value;
        // A do-while loop is used so that a value of 0 still writes a single '0'. For 305, the
        // loop writes '5', then '0', then '3', and returns a pointer to the '3'.
        do {
            end = (sbyte*)((nint)end - 1);
            uint quotient = remaining / 10u;
            *end = (sbyte)((int)remaining - (int)quotient * 10 + 48);
            remaining = quotient;
        } while (remaining != 0u);
        return end;
    }
    internal static unsafe sbyte* GetFirstElement(sbyte** values) {
        return *values;
    }
    internal static unsafe void NoOpPointers(sbyte** first, sbyte** second) {
    }
    internal static unsafe StringView* ReturnSelf(StringView* view) {
        return view;
    }
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe BinaryOperand* SelectFirst(BinaryOperand* left, BinaryOperand* right) {
        return left;
    }
    internal static void FailIfNegative(int status) {
        if (status < 0) {
            RaiseStatusFlag(status);
        }
    }
    /// <summary>
    /// Releases the value currently held by target, then calls CompareRangeValues with source. A
    /// negative status goes to RaiseStatusFlag, and target is returned so calls can be chained.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe ComparableValue* CompareValues(ComparableValue* target, ComparableValue* source) {
        // The release must come first so that the value target held before is let go before
        // CompareRangeValues writes into it.
        ReleaseRangeValue((ComparableHandle*)target);
        int status = CompareRangeValues((ComparableHandle*)target, (ComparableHandle*)source);
        if (status < 0) {
            RaiseStatusFlag(status);
        }
        return target;
    }
    /// <summary>
    /// Only kind codes 0 and 12 return true. The holder argument is not read.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsActiveKind(KindHolder* holder, KindCode kind) {
        return (int)kind == 0 || (int)kind == 12;
    }
    /// <summary>
    /// Passes the address 4 bytes into the object that the holder points to, together with item, to
    /// ayq. Any non-zero result counts as found.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ContainsItem(TargetHolder* holder, Item* item) {
        return ayq(*(int*)holder + 4, item) != 0;
    }
    internal static unsafe TargetHolder* SetTarget(TargetHolder* holder, ItemRef* target) {
        *(ItemRef**)holder = target;
        return holder;
    }
    internal static unsafe NativeHandleHolder* SetHandle(NativeHandleHolder* holder, NativeHandle* handle) {
        *(NativeHandle**)holder = handle;
        return holder;
    }
    internal static unsafe SlotHolder* ClearPointer(SlotHolder* holder) {
        *(int*)holder = 0;
        return holder;
    }
    internal static unsafe PointerHolder* ResetPointer(PointerHolder* holder) {
        *(int*)holder = 0;
        return holder;
    }
    internal static unsafe ValueHolder* ResetHolder(ValueHolder* holder) {
        *(int*)holder = 0;
        return holder;
    }
    /// <summary>
    /// Frees the held block if one is present, then zeroes the slot, so a second release sees 0 and
    /// frees nothing. It returns the holder's own address, not the freed value.
    /// </summary>
    internal static unsafe Entry** ReleaseHolderPointer(ValueHolder* holder) {
        uint value = (uint)(*(int*)holder);
        if (value != 0u) {
            FreeLocalBlock((void*)value);
        }
        *(int*)holder = 0;
        return (Entry**)holder;
    }
    internal static unsafe Entry* GetHolderValue(ValueHolder* holder) {
        return *(Entry**)holder;
    }
    internal static unsafe void ReleaseHolderValue(ValueHolder* holder) {
        uint value = (uint)(*(int*)holder);
        if (value != 0u) {
            FreeLocalBlock((void*)value);
        }
        *(int*)holder = 0;
    }
    internal static unsafe NativeHandle* GetPointerTarget(PointerHolder* holder) {
        return *(NativeHandle**)holder;
    }
    /// <summary>
    /// Follows the same free-then-zero pattern as ReleaseHolderPointer. After this call
    /// GetPointerTarget returns null.
    /// </summary>
    internal static unsafe NativeHandle** DetachPointerTarget(PointerHolder* holder) {
        uint value = (uint)(*(int*)holder);
        if (value != 0u) {
            FreeLocalBlock((void*)value);
        }
        *(int*)holder = 0;
        return (NativeHandle**)holder;
    }
    internal static unsafe void ReleaseAndResetPointer(PointerHolder* holder) {
        uint value = (uint)(*(int*)holder);
        if (value != 0u) {
            FreeLocalBlock((void*)value);
        }
        *(int*)holder = 0;
    }
    internal static unsafe Item* GetFirstPointer(SlotHolder* holder) {
        return *(Item**)holder;
    }
    internal static unsafe Item** DetachPointerSlot(SlotHolder* holder) {
        uint value = (uint)(*(int*)holder);
        if (value != 0u) {
            FreeLocalBlock((void*)value);
        }
        *(int*)holder = 0;
        return (Item**)holder;
    }
    internal static unsafe void ReleaseAndResetSlot(SlotHolder* holder) {
        uint value = (uint)(*(int*)holder);
        if (value != 0u) {
            FreeLocalBlock((void*)value);
        }
        *(int*)holder = 0;
    }
    /// <summary>
    /// A range stores its start at offset 0 and its end at offset 4.
    /// </summary>
    internal static unsafe RangeHolder* SetStartAndEnd(RangeHolder* range, ItemRef* start, ItemRef* end) {
        *(ItemRef**)range = start;
        *(ItemRef**)((nint)range + 4) = end;
        return range;
    }
    /// <summary>
    /// A collection keeps three pointers: the start at offset 0, the end of the used items at
    /// offset 4, and the end of capacity at offset 8.
    /// </summary>
    internal static unsafe ItemRef* GetEndItem(Collection* collection) {
        return *(ItemRef**)((nint)collection + 4);
    }
    internal static unsafe ItemRef* GetStartItem(Collection* collection) {
        return *(ItemRef**)collection;
    }
    internal static unsafe void ResetContents(Collection* collection) {
        axl(collection);
    }
    internal static unsafe CollectionView* ReturnCollection(CollectionView* view) {
        return view;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasValue(FlagHolder* holder) {
        return *(int*)holder != 0;
    }
    /// <summary>
    /// Returns the held pointer. When the pointer is 0, it first passes a fixed negative status to
    /// RaiseStatusFlag.
    /// </summary>
    internal static unsafe FlagRef* GetValueOrThrow(FlagHolder* holder) {
        uint value = (uint)(*(int*)holder);
        if (value == 0u) {
            RaiseStatusFlag(-2147467261);
        }
        return (FlagRef*)value;
    }
    /// <summary>
    /// Stores the new value before freeing the old one. If the same pointer is assigned again,
    /// nothing is freed, so the held block stays valid.
    /// </summary>
    internal static unsafe ValueHolder* ReplaceHolderValue(ValueHolder* holder, Entry* value) {
        uint previous = (uint)(*(int*)holder);
        if (previous != (uint)value) {
            *(Entry**)holder = value;
            if (previous != 0u) {
                FreeLocalBlock((void*)previous);
            }
        }
        return holder;
    }
    /// <summary>
    /// Unlike ReplaceHolderValue, this frees the previous pointer before the new one is stored. It
    /// still skips the free when the new pointer is the same as the old one, and when the old one
    /// is 0.
    /// </summary>
    internal static unsafe PointerHolder* ReplacePointer(PointerHolder* holder, NativeHandle* handle) {
        uint previous = (uint)(*(int*)holder);
        if (previous != (uint)handle && previous != 0u) {
            FreeLocalBlock((void*)previous);
        }
        *(NativeHandle**)holder = handle;
        return holder;
    }
    internal static unsafe SlotHolder* ReplaceSlot(SlotHolder* holder, Item* item) {
        uint previous = (uint)(*(int*)holder);
        if (previous != (uint)item && previous != 0u) {
            FreeLocalBlock((void*)previous);
        }
        *(Item**)holder = item;
        return holder;
    }
    internal static unsafe ItemRef* GetRangeEnd(RangeHolder* range) {
        return *(ItemRef**)((nint)range + 4);
    }
    internal static unsafe ItemRef* GetRangeStart(RangeHolder* range) {
        return *(ItemRef**)range;
    }
    internal static unsafe CollectionView* AsCollection(Collection* collection) {
        return (CollectionView*)collection;
    }
    internal static unsafe void NoOpRange(Collection* collection, ItemRef* start, ItemRef* end) {
    }
    internal static unsafe CollectionView* AsCollectionView(CollectionState* state) {
        return (CollectionView*)state;
    }
    internal static unsafe Item* GetFirstValue(Item** values) {
        return *values;
    }
    internal static unsafe NativeHandle* GetFirstHandle(NativeHandle** handles) {
        return *handles;
    }
    /// <summary>
    /// Zeroes the start, end and capacity pointers to make an empty collection. The context and
    /// view arguments are ignored.
    /// </summary>
    internal static unsafe CollectionState* InitializeEmptyCollection(CollectionState* state, Context context, CollectionView* view) {
        *(int*)state = 0;
        *(int*)((nint)state + 4) = 0;
        *(int*)((nint)state + 8) = 0;
        return state;
    }
    internal static unsafe void NoOpAttach(ItemRef* start, ItemRef* end, CollectionView* view) {
    }
    /// <summary>
    /// Calls axl on the collection the owner points to only if that pointer is non-zero. The
    /// owner's pointer is left unchanged.
    /// </summary>
    internal static unsafe void FreeIfAllocated(SlotOwner* owner) {
        uint value = (uint)(*(int*)owner);
        if (value != 0u) {
            axl((Collection*)value);
        }
    }
    internal static unsafe CounterHolder* InitializeZeroed(CounterHolder* holder) {
        *(int*)holder = 0;
        *(int*)((nint)holder + 4) = 0;
        *(int*)((nint)holder + 8) = 0;
        return holder;
    }
    /// <summary>
    /// 153391689 is the largest count whose 28-byte entries still fit in 32 bits, since 153391689 ×
    /// 28 = 4294967292. Larger counts go to ayb before any memory is requested.
    /// </summary>
    internal static unsafe void ReserveCapacity(Collection* collection, uint count) {
        if (count > 153391689u) {
            ayb();
        }
        AllocateEntries(collection, count);
    }
    /// <summary>
    /// Start and end both point to the new storage, so the collection begins empty, and the
    /// capacity end is placed count × 28 bytes later. For example, a count of 3 puts the capacity
    /// end 84 bytes past the start.
    /// </summary>
    internal static unsafe void AllocateEntries(Collection* collection, uint count) {
        ItemRef* first = ayf((CollectionView*)collection, count);
        *(ItemRef**)collection = first;
        *(ItemRef**)((nint)collection + 4) = first;
        *(ItemRef**)((nint)collection + 8) = (ItemRef*)((int)count * 28 + (nint)first);
    }
    /// <summary>
    /// Returns the same limit that ReserveCapacity checks. The collection argument is not read.
    /// </summary>
    internal static unsafe uint GetMaxCapacity(Collection* collection) {
        return 153391689u;
    }
    internal static unsafe CollectionView* AsReadOnlyCollection(Collection* collection) {
        return (CollectionView*)collection;
    }
    internal static unsafe uint GetMaxCount(CollectionView* view) {
        return 153391689u;
    }
}
