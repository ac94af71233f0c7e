internal partial class Module1
{
    /// <summary>
    /// Zeroes the first 4 bytes of the flags object and hands back the same pointer, so a call can
    /// be used directly as an initializer or chained into another call.
    /// </summary>
    internal static unsafe Stellar.RenderDriverFlags* ClearKe(Stellar.RenderDriverFlags* flags)
    {
        *((int*) flags) = 0;
        return flags;
    }
    /// <summary>
    /// No offset is applied: the owner pointer and the returned progress pointer are the same
    /// address, so the progress object is read from the very start of the owner.
    /// </summary>
    internal static unsafe Stellar.RenderProgress* GetRenderProgress(Stellar.detail.RenderProgressOwner* owner)
    {
        return (Stellar.RenderProgress*) owner;
    }
    /// <summary>
    /// Reads the first 4 bytes of the flags object as a plain int. This is the counterpart of
    /// ClearRendererFlags, which writes 0 to those same 4 bytes.
    /// </summary>
    internal static unsafe int ReadInt(Stellar.RendererFlags* flags)
    {
        return *((int*) flags);
    }
    internal static unsafe Stellar.RenderProgress* AsRenderProgress(Stellar.detail.RenderProgressOwner* owner)
    {
        return (Stellar.RenderProgress*) owner;
    }
    /// <summary>
    /// Identity pass-through. It returns the argument unchanged so that callers written in a
    /// forwarding style compile to a plain pointer copy.
    /// </summary>
    internal static unsafe Stellar.Renderer* ForwardRenderer(Stellar.Renderer* _Arg)
    {
        return _Arg;
    }
    internal static unsafe void DestroyRendererMutex(Stellar.RendererMutex* mutex)
    {
    }
    /// <summary>
    /// Destroys only the contents, by passing the owner to mlp as a RenderProgress at the same
    /// address. Unlike ReleaseRenderProgress, it never touches the storage itself.
    /// </summary>
    internal static unsafe void DestroyRenderProgressOwner(Stellar.detail.RenderProgressOwner* owner)
    {
        mlp((Stellar.RenderProgress*) owner);
    }
    internal static unsafe void DestroyRenderProgressStorage(Stellar.detail.RenderProgressStorage* storage)
    {
    }
    /// <summary>
    /// Tears down a render progress object, and frees its storage only on request. mlp always runs
    /// first; only bit 0 of flags then decides whether the 72-byte block is handed to delete, and
    /// every other bit is ignored.
    /// </summary>
    internal static unsafe void* ReleaseRenderProgress(Stellar.RenderProgress* progress, uint flags)
    {
        mlp(progress);
        if ((flags & 1u) != 0u)
        {
            // This runs only after mlp has finished with the object. The returned pointer is still
            // the original address even when the block was freed here, so a caller that passed bit
            // 0 must not dereference it.
            delete((void*) progress, 72ul);
        }
        return (void*) progress;
    }
    /// <summary>
    /// Reinterprets the storage as a RenderId at offset zero; no memory is read.
    /// </summary>
    internal static unsafe Stellar.RenderId* GetRenderId(Stellar.detail.RenderProgressStorage* storage)
    {
        return (Stellar.RenderId*) storage;
    }
    /// <summary>
    /// Placement form of new. The size is ignored and no allocation happens; the object is built at
    /// _Where, which is returned as given. The matching delete below deliberately does nothing,
    /// because the memory belongs to whoever supplied _Where.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* _Where, NativeScopeA.__clr_placement_new_t tag)
    {
        return _Where;
    }
    internal static unsafe void delete(void* memory, void* _Where, NativeScopeA.__clr_placement_new_t tag)
    {
    }
    /// <summary>
    /// Passes the owner to iwd as a GpuHandle at the same address. The owner holds the handle in
    /// its first 8 bytes, as MoveSx and ClearSx show.
    /// </summary>
    internal static unsafe void DestroyGpuHandleOwner(Stellar.GpuHandleOwner* owner)
    {
        iwd((Stellar.GpuHandle*) owner);
    }
    /// <summary>
    /// Runs iwk on the holder first, then returns the holder's own address typed as a Renderer.
    /// Callers can therefore initialize the holder and get the renderer view in one expression.
    /// </summary>
    internal static unsafe Stellar.Renderer* InitRendererHolder(Stellar.RendererHolder* holder)
    {
        iwk(holder);
        return (Stellar.Renderer*) holder;
    }
    internal static unsafe Stellar.Renderer* AsRenderer(Stellar.RendererHolder* holder)
    {
        return (Stellar.Renderer*) holder;
    }
    /// <summary>
    /// Transfers the 8-byte value from source to target and then zeroes source, so afterwards only
    /// target holds it. For example, if target is 0 and source is 0x10, the result is target 0x10
    /// and source 0. Any value target held before is overwritten without being released.
    /// </summary>
    internal static unsafe Stellar.GpuHandleOwner* MoveSx(Stellar.GpuHandleOwner* target, Stellar.GpuHandleOwner* source)
    {
        *((long*) target) = *((long*) source);
        *((long*) source) = 0L;
        return target;
    }
    internal static unsafe Stellar.GpuHandleOwner* ClearSx(Stellar.GpuHandleOwner* target)
    {
        *((long*) target) = 0L;
        return target;
    }
    /// <summary>
    /// Releases the block held by the id array and leaves it empty. Zeroing the slot afterwards
    /// means a second call sees 0 and skips mgv, so the same block is never passed to mgv twice.
    /// </summary>
    internal static unsafe void ReleaseGpuDeviceIds(Stellar.GpuDeviceIdArray* ids)
    {
        ulong current = *((ulong*) ids);
        // A null slot is skipped, so calling this on an already-cleared array is harmless.
        if (current != 0ul)
        {
            mgv((void*) current);
        }
        *((long*) ids) = 0L;
    }
    /// <summary>
    /// Writes 0 to the same 4 bytes that ReadInt reads, so ReadInt returns 0 afterwards.
    /// </summary>
    internal static unsafe Stellar.RendererFlags* ClearRendererFlags(Stellar.RendererFlags* flags)
    {
        *((int*) flags) = 0;
        return flags;
    }
    internal static unsafe Stellar.Renderer* AsRenderer(Stellar.RendererRef* reference)
    {
        return (Stellar.Renderer*) reference;
    }
    /// <summary>
    /// Move for a GpuHandle, with the same ownership rule as MoveSx: the 8 bytes are copied and the
    /// source is cleared, leaving exactly one holder.
    /// </summary>
    internal static unsafe Stellar.GpuHandle* MoveGpuHandle(Stellar.GpuHandle* target, Stellar.GpuHandle* other)
    {
        *((long*) target) = *((long*) other);
        *((long*) other) = 0L;
        return target;
    }
    /// <summary>
    /// Sets the handle to 0 without releasing whatever it held. It is meant for fresh storage, or
    /// for a handle that has just been moved out of.
    /// </summary>
    internal static unsafe Stellar.GpuHandle* ClearGpuHandle(Stellar.GpuHandle* target)
    {
        *((long*) target) = 0L;
        return target;
    }
    /// <summary>
    /// Unlike MoveAssignGpuDeviceIds, there is no check that ptr differs from the current block.
    /// The old block is passed to mgv whenever it is non-null, and then ptr is stored.
    /// </summary>
    internal static unsafe void ResetGpuDeviceIds(Stellar.GpuDeviceIdArray* ids, Stellar.GPUDeviceId* ptr)
    {
        ulong current = *((ulong*) ids);
        if (current != 0ul)
        {
            mgv((void*) current);
        }
        *((Stellar.GPUDeviceId**) ids) = ptr;
    }
    /// <summary>
    /// Only stores 0; it does not pass the old block to mgv. Use it on uninitialized storage, and
    /// use ReleaseGpuDeviceIds to give up a held block.
    /// </summary>
    internal static unsafe Stellar.GpuDeviceIdArray* ClearGpuDeviceIds(Stellar.GpuDeviceIdArray* ids)
    {
        *((long*) ids) = 0L;
        return ids;
    }
    internal static unsafe Stellar.Renderer* AsRenderer(Stellar.detail.RendererOwner* owner)
    {
        return (Stellar.Renderer*) owner;
    }
    /// <summary>
    /// Indexes the stored array with a 4-byte stride. For example, i = 3 gives base + 12. The index
    /// is not checked against any length.
    /// </summary>
    internal static unsafe Stellar.GPUDeviceId* GpuDeviceIdAt(Stellar.GpuDeviceIdArray* ids, ulong i)
    {
        // The multiplication is done in ulong and then cast to long before the base is added. For
        // in-range indices the arithmetic wraps back to the right address.
        return (Stellar.GPUDeviceId*) ((long) (i * 4ul) + *((long*) ids));
    }
    /// <summary>
    /// Returns the raw base pointer stored in the first 8 bytes; this is the same value
    /// GpuDeviceIdAt adds its offsets to.
    /// </summary>
    internal static unsafe Stellar.GPUDeviceId* GetGpuDeviceIds(Stellar.GpuDeviceIdArray* ids)
    {
        return *((Stellar.GPUDeviceId**) ids);
    }
    internal static unsafe Stellar.Renderer* GetOwnedRenderer(Stellar.detail.RendererOwner* owner)
    {
        return (Stellar.Renderer*) owner;
    }
    /// <summary>
    /// Swaps the two ints through a temporary. If both pointers are the same, the value is left
    /// unchanged.
    /// </summary>
    internal static unsafe void SwapInts(int* _Left, int* _Right)
    {
        int temp = (*_Left);
        *_Left = (*_Right);
        *_Right = temp;
    }
    internal static unsafe void DestroyGpuInfo(Stellar.GpuInfo* info)
    {
    }
    internal static unsafe Stellar.GpuHandle* ForwardGpuHandle(Stellar.GpuHandle* _Arg)
    {
        return _Arg;
    }
    internal static unsafe Stellar.GPUDeviceId* ForwardGpuDeviceId(Stellar.GPUDeviceId* _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Delegates to iyf with the half-open range [_First, _Last) and the destination, and returns
    /// whatever iyf returns. CopyGpuDeviceIdRange makes the same call.
    /// </summary>
    internal static unsafe Stellar.GPUDeviceId* CopyGpuDeviceIds(Stellar.GPUDeviceId* _First, Stellar.GPUDeviceId* _Last, Stellar.GPUDeviceId* _Dest)
    {
        return iyf(_First, _Last, _Dest);
    }
    internal static unsafe Stellar.GPUDeviceId* UnwrapGpuDeviceIdIterator(Stellar.GPUDeviceId** _It)
    {
        return (*_It);
    }
    /// <summary>
    /// Counts the elements between two iterators. It subtracts the stored addresses and shifts
    /// right by 2, which divides by the 4-byte element size. For example, a 40-byte gap gives 10.
    /// If _Last is before _First, the result is negative.
    /// </summary>
    internal static unsafe long GpuDeviceIdDistance(Stellar.GPUDeviceId** _First, Stellar.GPUDeviceId** _Last)
    {
        return (*((long*) _Last) - *((long*) _First)) >> 2;
    }
    internal static unsafe Stellar.GPUDeviceId* OffsetGpuDeviceIdIterator(Stellar.GPUDeviceId** _It, long _Off)
    {
        return (*_It);
    }
    /// <summary>
    /// Returns a pointer to the larger int, and ties go to the left operand. For example, with
    /// *_Left = 5 and *_Right = 5, _Left is returned; with 4 and 7, _Right is returned.
    /// </summary>
    internal static unsafe int* MaxIntPointer(int* _Left, int* _Right)
    {
        int* larger;
        if ((*_Left >= (*_Right)))
        {
            larger = _Left;
        }
        else
        {
            larger = _Right;
        }
        return larger;
    }
    /// <summary>
    /// Hands _Ptr straight to mgv, the same call the id-array release paths use, so blocks from
    /// this allocator and from those arrays end up at the same routine.
    /// </summary>
    internal static unsafe void DeallocateGpuDeviceIds(StdLib.GpuDeviceIdAllocator* allocator, Stellar.GPUDeviceId* _Ptr)
    {
        mgv((void*) _Ptr);
    }
    /// <summary>
    /// Delegates to iyj over [_First, _Last) into _Dest. MoveGpuDeviceIdSpan makes the same call.
    /// </summary>
    internal static unsafe Stellar.GPUDeviceId* MoveGpuDeviceIdRange(Stellar.GPUDeviceId* _First, Stellar.GPUDeviceId* _Last, Stellar.GPUDeviceId* _Dest)
    {
        return iyj(_First, _Last, _Dest);
    }
    internal static unsafe Stellar.GPUDeviceId* UnwrapGpuDeviceIdPointer(Stellar.GPUDeviceId** _It)
    {
        return (*_It);
    }
    /// <summary>
    /// Same arithmetic as GpuDeviceIdDistance: the byte difference shifted right by 2 gives the
    /// element count.
    /// </summary>
    internal static unsafe long GpuDeviceIdCount(Stellar.GPUDeviceId** _First, Stellar.GPUDeviceId** _Last)
    {
        return (*((long*) _Last) - *((long*) _First)) >> 2;
    }
    internal static unsafe void DestroyRenderStatusAtomic(Stellar.detail.RenderStatusAtomic* status)
    {
    }
    /// <summary>
    /// Passes the owner, as a Renderer at the same address, to mgs. This is the same teardown
    /// ReleaseRenderer runs before any free.
    /// </summary>
    internal static unsafe void DestroyRendererOwner(Stellar.detail.RendererOwner* owner)
    {
        mgs((Stellar.Renderer*) owner);
    }
    /// <summary>
    /// Move assignment for the id array. Target takes source's block, target's previous block goes
    /// to mgv, and source ends up empty.
    /// </summary>
    internal static unsafe Stellar.GpuDeviceIdArray* MoveAssignGpuDeviceIds(Stellar.GpuDeviceIdArray* target, Stellar.GpuDeviceIdArray* other)
    {
        ulong incoming = *((ulong*) other);
        ulong current = *((ulong*) target);
        // This guard handles self-move or a shared pointer. When both slots already hold the same
        // value, nothing is released and source is not cleared; without it, the block being kept
        // would be passed to mgv.
        if (incoming != current)
        {
            // The incoming pointer is captured before target's old block is released, so releasing
            // it cannot affect what gets stored.
            Stellar.GPUDeviceId* moved = (Stellar.GPUDeviceId*) incoming;
            if (current != 0ul)
            {
                mgv((void*) current);
            }
            *((Stellar.GPUDeviceId**) target) = moved;
            *((long*) other) = 0L;
        }
        return target;
    }
    /// <summary>
    /// Plain move construction. Source's pointer is copied and source is zeroed, but target's old
    /// contents are neither compared nor released, so target must not already own a block.
    /// </summary>
    internal static unsafe Stellar.GpuDeviceIdArray* MoveGpuDeviceIds(Stellar.GpuDeviceIdArray* target, Stellar.GpuDeviceIdArray* other)
    {
        *((long*) target) = *((long*) other);
        *((long*) other) = 0L;
        return target;
    }
    /// <summary>
    /// Same shape as ReleaseRenderProgress. mgs always runs, and bit 0 of flags adds a delete of
    /// the 8-byte block. The pointer is returned either way, even after it has been freed.
    /// </summary>
    internal static unsafe void* ReleaseRenderer(Stellar.Renderer* renderer, uint flags)
    {
        mgs(renderer);
        if ((flags & 1u) != 0u)
        {
            delete((void*) renderer, 8ul);
        }
        return (void*) renderer;
    }
    internal static unsafe Stellar.RenderStatus* GetRenderStatus(Stellar.detail.RenderStatusAtomic* status)
    {
        return (Stellar.RenderStatus*) status;
    }
    internal static unsafe int* ForwardInt(int* _Arg)
    {
        return _Arg;
    }
    internal static unsafe void VerifyGpuDeviceIdRange(Stellar.GPUDeviceId** _First, Stellar.GPUDeviceId** _Last)
    {
    }
    internal static unsafe Stellar.GPUDeviceId* CopyGpuDeviceIdRange(Stellar.GPUDeviceId* _First, Stellar.GPUDeviceId* _Last, Stellar.GPUDeviceId* _Dest)
    {
        return iyf(_First, _Last, _Dest);
    }
    /// <summary>
    /// Overwrites the iterator with the unwrapped one. For raw pointers this is a plain 8-byte
    /// copy.
    /// </summary>
    internal static unsafe void SeekGpuDeviceIdIterator(Stellar.GPUDeviceId** _It, Stellar.GPUDeviceId** _UIt)
    {
        *_It = *_UIt;
    }
    internal static unsafe Stellar.GpuDeviceIdArray* ForwardGpuDeviceIds(Stellar.GpuDeviceIdArray* _Arg)
    {
        return _Arg;
    }
    internal static unsafe void CheckGpuDeviceIdRange(Stellar.GPUDeviceId** _First, Stellar.GPUDeviceId** _Last)
    {
    }
    internal static unsafe Stellar.GPUDeviceId* MoveGpuDeviceIdSpan(Stellar.GPUDeviceId* _First, Stellar.GPUDeviceId* _Last, Stellar.GPUDeviceId* _Dest)
    {
        return iyj(_First, _Last, _Dest);
    }
    /// <summary>
    /// Compares the 8-byte pointers held by the two arrays, not the ids they point to. Two distinct
    /// arrays with equal contents compare unequal, and two empty arrays compare equal.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AreEqualHandles(Stellar.GpuDeviceIdArray* first, Stellar.GpuDeviceIdArray* second)
    {
        return *((long*) first) == *((long*) second);
    }
    internal static unsafe Stellar.GPUDeviceId* DereferenceGpuDeviceIdTuple(Stellar.GPUDeviceId** _Val)
    {
        return (*_Val);
    }
    internal static unsafe Stellar.GPUDeviceId* DereferenceGpuDeviceId(Stellar.GPUDeviceId** _Val)
    {
        return (*_Val);
    }
    internal static unsafe Stellar.GPUDeviceId** ForwardGpuDeviceIdPointer(Stellar.GPUDeviceId** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Another placement-new overload, identical in behavior, keyed on a different tag type so that
    /// each native scope resolves to its own overload.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* _Where, NativeScopeB.__clr_placement_new_t tag)
    {
        return _Where;
    }
    internal static unsafe void delete(void* memory, void* _Where, NativeScopeB.__clr_placement_new_t tag)
    {
    }
    internal static unsafe void* PlacementNew(ulong size, void* _Where, NativeScopeC.__clr_placement_new_t tag)
    {
        return _Where;
    }
    internal static unsafe void delete(void* memory, void* _Where, NativeScopeC.__clr_placement_new_t tag)
    {
    }
    /// <summary>
    /// Absolute value through System.Math.Abs. For example, -2.5f gives 2.5f.
    /// </summary>
    internal static float fabsf(float _X)
    {
        return global::System.Math.Abs(_X);
    }
    /// <summary>
    /// Writes 0.0f into the first 4 bytes of the luminance object and returns the same pointer.
    /// </summary>
    internal static unsafe Stellar.Luminance* ZeroLuminance(Stellar.Luminance* luminance)
    {
        *((float*) luminance) = 0f;
        return luminance;
    }
    /// <summary>
    /// Stores v unchanged, without clamping or validation, so negative or NaN values are kept as
    /// given.
    /// </summary>
    internal static unsafe Stellar.Luminance* SetLuminance(Stellar.Luminance* luminance, float v)
    {
        *((float*) luminance) = v;
        return luminance;
    }
    /// <summary>
    /// Indexes spectral bands with an 8-byte stride from the base pointer in the first 8 bytes. For
    /// example, i = 2 gives base + 16. No bounds check is done.
    /// </summary>
    internal static unsafe Stellar.SpectralData.Band* SpectralBandAt(Stellar.SpectralData* spectrum, ulong i)
    {
        return (Stellar.SpectralData.Band*) ((long) (i * 8ul) + *((long*) spectrum));
    }
    /// <summary>
    /// Reinterprets both objects as StdLib.StdLr and lets pao do the assignment, so SpectralData's
    /// layout must begin with that container.
    /// </summary>
    internal static unsafe Stellar.SpectralData* AssignSpectralData(Stellar.SpectralData* target, Stellar.SpectralData* source)
    {
        pao((StdLib.StdLr*) target, (StdLib.StdLr*) source);
        return target;
    }
    /// <summary>
    /// Sets the first 8 bytes of storage to 0 without releasing anything they referred to.
    /// </summary>
    internal static unsafe Stellar.Storage* ClearStorage(Stellar.Storage* storage)
    {
        *((long*) storage) = 0L;
        return storage;
    }
    /// <summary>
    /// Returns false only when bit 24 is clear and either the 0x80080000 mask (bits 31 and 19) is
    /// empty or bit 16 is set. Examples: 0x01000000 gives true through bit 24; 0x00080000 gives
    /// true (mask hit, bit 16 clear); 0x00090000 gives false (bit 16 set); 0 gives false.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsFlag24SetOrUnmasked(Stellar.DataType t)
    {
        bool result;
        // The short-circuit order matters. When the masked bits are zero, bit 16 is not examined,
        // and bit 24 alone decides the result.
        if ((((((uint) t) & 0x80080000u) == 0) || (byte) ((((uint) t) >> 16) & 1) != 0) && (byte) ((((uint) t) >> 24) & 1) == 0)
        {
            result = false;
        }
        else
        {
            result = true;
        }
        return result;
    }
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsFlag24Set(Stellar.DataType t)
    {
        // Extracts bit 24 only. For example, 0x01000000 gives true and 0x00FFFFFF gives false.
        return (byte) ((((uint) t) >> 24) & 1) != 0;
    }
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool IsFlag16Set(Stellar.DataType t)
    {
        // Extracts bit 16 only. For example, 0x00010000 gives true and 0x00020000 gives false.
        return (byte) ((((uint) t) >> 16) & 1) != 0;
    }
    /// <summary>
    /// The sentinel index; -1 can never collide with a valid zero-based slot.
    /// </summary>
    internal static int InvalidIndex()
    {
        return -1;
    }
    /// <summary>
    /// Copy construction for a ValueData. A null source produces a null target; otherwise target
    /// gets its own stlrValueCopy. Whatever target held before is overwritten without being
    /// destroyed, so this is for fresh storage only.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe Stellar.data.ValueData* CopyValueData(Stellar.data.ValueData* target, Stellar.data.ValueData* source)
    {
        stlrValue_t* copy;
        stlrValue_t* value = *((stlrValue_t**) source);
        if (value == null)
        {
            copy = null;
        }
        else
        {
            copy = stlrValueCopy(value);
        }
        *((stlrValue_t**) target) = copy;
        return target;
    }
    /// <summary>
    /// Copy assignment. The new copy is made before the old value is destroyed, so assigning an
    /// object to itself still works: the copy is taken from the live value, and only then is the
    /// previous pointer released.
    /// </summary>
    internal static unsafe Stellar.data.ValueData* AssignValueData(Stellar.data.ValueData* target, Stellar.data.ValueData* source)
    {
        stlrValue_t* copy;
        stlrValue_t* value = *((stlrValue_t**) source);
        if (value == null)
        {
            copy = null;
        }
        else
        {
            copy = stlrValueCopy(value);
        }
        // The previous value is read and replaced before stlrValueDestroy runs. The target
        // therefore never points at a destroyed value, even briefly.
        stlrValue_t* previous;
        previous = *((stlrValue_t**) target);
        *((stlrValue_t**) target) = copy;
        // A null previous value means target was empty; stlrValueDestroy is skipped, which makes
        // assigning into an empty ValueData valid.
        if (previous != null)
        {
            stlrValueDestroy(previous);
        }
        return target;
    }
    /// <summary>
    /// Passes v straight to stlrValueDestroy, with no null test here, unlike DestroyValueData and
    /// DestroyValueOwner.
    /// </summary>
    internal static unsafe void InvokeValueDeleter(Stellar.data.ValueData.DestroyValue* deleter, stlrValue_t* v)
    {
        stlrValueDestroy(v);
    }
    /// <summary>
    /// Destroys the held value only if one is present. The slot itself is not cleared, so the
    /// object must not be used afterwards.
    /// </summary>
    internal static unsafe void DestroyValueData(Stellar.data.ValueData* data)
    {
        stlrValue_t* value = *((stlrValue_t**) data);
        if (value != null)
        {
            stlrValueDestroy(value);
        }
    }
    /// <summary>
    /// Resets the allocator's first 4-byte counter to 0.
    /// </summary>
    internal static unsafe Stellar.data.SlotIndexAllocator* ClearSlotIndexAllocator(Stellar.data.SlotIndexAllocator* allocator)
    {
        *((int*) allocator) = 0;
        return allocator;
    }
    /// <summary>
    /// Each DestroyMetadataPart overload reinterprets the part as a StdLib container and calls the
    /// same routine the matching DestroyContainer overload uses. This one and the MetadataScope
    /// overload both go through jjh.
    /// </summary>
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataNodeQueryList* part)
    {
        jjh((StdLib.ValueDataSlot*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.detail.MetadataScope* part)
    {
        jjh((StdLib.ValueDataSlot*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataScopeList* part)
    {
        jjf((StdLib.NamedIndexList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataScopeArrayOwner* part)
    {
        jjd((StdLib.IndexList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataScopeArrayStorage* part)
    {
        jjb((StdLib.IntListTable*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataScopeEntry* part)
    {
        jiz((StdLib.LayerList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataScopeEntryList* part)
    {
        jix((StdLib.AnnotationList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataScopeEntryBuffer* part)
    {
        jiv((StdLib.AnnotationTable*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataIndexList* part)
    {
        jit((StdLib.WeightedIndexTuple*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataIndexBuffer* part)
    {
        jir((StdLib.WeightedIndexTupleList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.MetadataQueryProgramRef* part)
    {
        jip((StdLib.ValueDataOwner*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryRefCountA* part)
    {
        jin((StdLib.ValueDataList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryRefCountB* part)
    {
        jil((StdLib.ValueDataTable*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryRefCountC* part)
    {
        jij((StdLib.IndexedLayer*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryProgramRefCount* part)
    {
        jih((StdLib.IndexedLayerList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryProgramRefCountB* part)
    {
        jif((StdLib.IntList*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryRefCountD* part)
    {
        jid((StdLib.IndexedIntListRef*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryRefCountE* part)
    {
        jib((StdLib.IndexedIntListRefs*) part);
    }
    internal static unsafe void DestroyMetadataPart(Stellar.data.QueryRefCountF* part)
    {
        jhz((StdLib.IndexedStringList*) part);
    }
    /// <summary>
    /// Scope assignment is delegated to jpj by viewing both scopes as MetadataNodeQueryList at the
    /// same addresses.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe Stellar.data.detail.MetadataScope* AssignMetadataScope(Stellar.data.detail.MetadataScope* target, Stellar.data.detail.MetadataScope* source)
    {
        jpj((Stellar.data.MetadataNodeQueryList*) target, (Stellar.data.MetadataNodeQueryList*) source);
        return target;
    }
    internal static unsafe Stellar.MaterialGraphAnnotation* AsAnnotation(Stellar.AnnotationVector* annotations)
    {
        return (Stellar.MaterialGraphAnnotation*) annotations;
    }
    /// <summary>
    /// Releases the held material and leaves the pointer empty. juw is called with 3u only when the
    /// slot is non-null, and the slot is zeroed on every path, so a second call does nothing.
    /// </summary>
    internal static unsafe void ReleaseAgqPointer(Stellar.AgqPointer* pointer)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            juw((Stellar.AxFMaterial*) current, 3u);
        }
        *((long*) pointer) = 0L;
    }
    /// <summary>
    /// Runs jhs on the handle first, then returns the same address viewed as an AgoBuffer.
    /// </summary>
    internal static unsafe Stellar.AgoBuffer* InitAcbHandle(Stellar.AcbHandle* handle)
    {
        jhs(handle);
        return (Stellar.AgoBuffer*) handle;
    }
    /// <summary>
    /// Unlike AsAgoBuffer, the returned address comes from pbv rather than being the handle's own
    /// address.
    /// </summary>
    internal static unsafe Stellar.AgoBuffer* GetAgoBuffer(Stellar.AcbHandle* handle)
    {
        return (Stellar.AgoBuffer*) pbv(handle);
    }
    internal static unsafe Stellar.Texture* InitTextureSlot(Stellar.TextureSlot* slot)
    {
        jhw(slot);
        return (Stellar.Texture*) slot;
    }
    /// <summary>
    /// The DestroyContainer overloads form a one-to-one table from StdLib container types to their
    /// teardown routines. The DestroyMetadataPart overloads reuse exactly these routines.
    /// </summary>
    internal static unsafe void DestroyContainer(StdLib.IndexedStringList* container)
    {
        jhz(container);
    }
    internal static unsafe void DestroyContainer(StdLib.IndexedIntListRefs* container)
    {
        jib(container);
    }
    internal static unsafe void DestroyContainer(StdLib.IndexedIntListRef* container)
    {
        jid(container);
    }
    internal static unsafe void DestroyContainer(StdLib.IntList* container)
    {
        jif(container);
    }
    internal static unsafe void DestroyContainer(StdLib.IndexedLayerList* container)
    {
        jih(container);
    }
    internal static unsafe void DestroyContainer(StdLib.IndexedLayer* container)
    {
        jij(container);
    }
    internal static unsafe void DestroyContainer(StdLib.ValueDataTable* container)
    {
        jil(container);
    }
    internal static unsafe void DestroyContainer(StdLib.ValueDataList* container)
    {
        jin(container);
    }
    internal static unsafe void DestroyContainer(StdLib.ValueDataOwner* container)
    {
        jip(container);
    }
    internal static unsafe void DestroyContainer(StdLib.WeightedIndexTupleList* container)
    {
        jir(container);
    }
    internal static unsafe void DestroyContainer(StdLib.WeightedIndexTuple* container)
    {
        jit(container);
    }
    internal static unsafe void DestroyContainer(StdLib.AnnotationTable* container)
    {
        jiv(container);
    }
    internal static unsafe void DestroyContainer(StdLib.AnnotationList* container)
    {
        jix(container);
    }
    internal static unsafe void DestroyContainer(StdLib.LayerList* container)
    {
        jiz(container);
    }
    internal static unsafe void DestroyContainer(StdLib.IntListTable* container)
    {
        jjb(container);
    }
    internal static unsafe void DestroyContainer(StdLib.IndexList* container)
    {
        jjd(container);
    }
    internal static unsafe void DestroyContainer(StdLib.NamedIndexList* container)
    {
        jjf(container);
    }
    internal static unsafe void DestroyContainer(StdLib.ValueDataSlot* container)
    {
        jjh(container);
    }
    /// <summary>
    /// Takes ownership of _Ptr. The new pointer is stored first, and only then is the old one
    /// destroyed if it was non-null, so the owner is never left holding a destroyed value.
    /// </summary>
    internal static unsafe void ResetValueOwner(StdLib.ValueOwner* owner, stlrValue_t* _Ptr)
    {
        stlrValue_t* previous = *((stlrValue_t**) owner);
        *((stlrValue_t**) owner) = _Ptr;
        if (previous != null)
        {
            stlrValueDestroy(previous);
        }
    }
    /// <summary>
    /// Returns the held pointer without giving up ownership; the owner still destroys it later.
    /// </summary>
    internal static unsafe stlrValue_t* GetOwnedValue(StdLib.ValueOwner* owner)
    {
        return *((stlrValue_t**) owner);
    }
    /// <summary>
    /// Destroys the held value if present but does not zero the slot, so the owner must not be used
    /// again.
    /// </summary>
    internal static unsafe void DestroyValueOwner(StdLib.ValueOwner* owner)
    {
        stlrValue_t* value = *((stlrValue_t**) owner);
        if (value != null)
        {
            stlrValueDestroy(value);
        }
    }
    /// <summary>
    /// Initializes the slot with jjk and returns its own address as an AiqBuffer.
    /// </summary>
    internal static unsafe Stellar.AiqBuffer* InitMaterialSlot(Stellar.MaterialSlot* slot)
    {
        jjk(slot);
        return (Stellar.AiqBuffer*) slot;
    }
    /// <summary>
    /// Same release-then-zero pattern as ReleaseAgqPointer, here through jlh with 3u. A null slot
    /// skips the call but is still zeroed.
    /// </summary>
    internal static unsafe void ReleaseRepresentationInfo(Stellar.RepresentationInfoPointer* pointer)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            jlh((Stellar.AxFMaterialRepresentationInfo*) current, 3u);
        }
        *((long*) pointer) = 0L;
    }
    /// <summary>
    /// Release-then-zero through jlk with 3u. Zeroing makes repeated calls safe.
    /// </summary>
    internal static unsafe void ReleaseMetadataDocument(Stellar.MetadataDocumentPointer* pointer)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            jlk((Stellar.AxFMaterialMetadataDocument*) current, 3u);
        }
        *((long*) pointer) = 0L;
    }
    /// <summary>
    /// Release-then-zero through jll with 3u.
    /// </summary>
    internal static unsafe void ReleaseMetadataProperty(Stellar.MetadataPropertyPointer* pointer)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            jll((Stellar.AxFMaterialMetadataProperty*) current, 3u);
        }
        *((long*) pointer) = 0L;
    }
    /// <summary>
    /// Release-then-zero through hqg with 3u.
    /// </summary>
    internal static unsafe void ReleaseString(Stellar.StringPointer* pointer)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            hqg((Stellar.String*) current, 3u);
        }
        *((long*) pointer) = 0L;
    }
    /// <summary>
    /// Initializes the slot with jkk and returns the slot's own address as a PBRMaterial.
    /// </summary>
    internal static unsafe Stellar.PBRMaterial* InitPbrMaterialSlot(Stellar.PbrMaterialSlot* slot)
    {
        jkk(slot);
        return (Stellar.PBRMaterial*) slot;
    }
    /// <summary>
    /// Initializes the slot with jkp and returns the slot's own address as a ReBuffer.
    /// </summary>
    internal static unsafe Stellar.ReBuffer* InitCameraMaterialSlot(Stellar.CameraMaterialSlot* slot)
    {
        jkp(slot);
        return (Stellar.ReBuffer*) slot;
    }
    /// <summary>
    /// Returns the first stored pointer, the start of the name array. GetNameListData does the
    /// same.
    /// </summary>
    internal static unsafe sbyte** GetNameList(StdLib.NameListPointer* names)
    {
        return *((sbyte***) names);
    }
    /// <summary>
    /// Appending is delegated entirely to jrw; _Val is the address of the name pointer to add.
    /// </summary>
    internal static unsafe void AppendName(StdLib.NameListPointer* names, sbyte** _Val)
    {
        jrw(names, _Val);
    }
    internal static unsafe void DestroyNameList(StdLib.NameListPointer* names)
    {
        jkt(names);
    }
    /// <summary>
    /// The handle is resolved through jkw, so the result need not equal the handle's own address;
    /// compare AsTextureHandle, which is a plain cast.
    /// </summary>
    internal static unsafe Stellar.TextureHandle* GetTextureHandle(Stellar.JpHandle* handle)
    {
        return (Stellar.TextureHandle*) jkw(handle);
    }
    [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool HasRenderOptions(Stellar.KlValue* options)
    {
        return jla(options);
    }
    /// <summary>
    /// Writes the bitwise AND of the stored options and option into result, leaving options
    /// unchanged. For example, options = 6 and option = 2 gives result = 2; option = 1 gives 0.
    /// </summary>
    internal static unsafe Stellar.KlValue* MaskRenderOptions(Stellar.KlValue* options, Stellar.KlValue* result, Stellar.RenderOption option)
    {
        *((int*) result) = *((int*) options) & (int) option;
        return result;
    }
    /// <summary>
    /// Overwrites all 4 bytes with option rather than OR-ing it in, so any previously set options
    /// are lost.
    /// </summary>
    internal static unsafe Stellar.KlValue* SetRenderOption(Stellar.KlValue* options, Stellar.RenderOption option)
    {
        *((int*) options) = (int) option;
        return options;
    }
    internal static unsafe Stellar.KlValue* ClearKlValue(Stellar.KlValue* options)
    {
        *((int*) options) = 0;
        return options;
    }
    /// <summary>
    /// inv fills textureRef from the handle; the caller's buffer is returned so the call can be
    /// used inline.
    /// </summary>
    internal static unsafe Stellar.TextureRef* GetTextureRef(Stellar.LkHandle* handle, Stellar.TextureRef* textureRef)
    {
        inv(handle, textureRef);
        return textureRef;
    }
    internal static unsafe ulong GetTypeInfoValue(StdLib.TypeInfo* info)
    {
        return 61ul;
    }
    /// <summary>
    /// Returns the base float pointer stored in the array's first 8 bytes.
    /// </summary>
    internal static unsafe float* GetFloatData(StdLib.FloatArray* array)
    {
        return *((float**) array);
    }
    internal static unsafe void DestroyFloatArray(StdLib.FloatArray* array)
    {
        jlg(array);
    }
    internal static unsafe StdLib.FloatReverseIterator* ForwardFloatReverseIterator(StdLib.FloatReverseIterator* iterator)
    {
        return iterator;
    }
    /// <summary>
    /// 4-byte stride over the quad's base pointer. For example, i = 3 gives base + 12; nothing
    /// keeps i below 4.
    /// </summary>
    internal static unsafe float* FloatAt(Stellar.FloatQuad* quad, ulong i)
    {
        return (float*) ((long) (i * 4ul) + *((long*) quad));
    }
    /// <summary>
    /// Same 8-byte band stride as SpectralBandAt, but applied to the raw StdLr container rather
    /// than to SpectralData.
    /// </summary>
    internal static unsafe Stellar.SpectralData.Band* SpectralBandAtIndex(StdLib.StdLr* bands, ulong _Pos)
    {
        return (Stellar.SpectralData.Band*) ((long) (_Pos * 8ul) + *((long*) bands));
    }
    /// <summary>
    /// Move assignment for a byte-string pointer, with the same self-move guard as
    /// MoveAssignGpuDeviceIds. Equal pointers leave both sides untouched; otherwise target's old
    /// string goes to mgv, target takes the incoming pointer, and source is zeroed.
    /// </summary>
    internal static unsafe Stellar.LuValue* MoveAssignLuValue(Stellar.LuValue* target, Stellar.LuValue* other)
    {
        ulong incoming = *((ulong*) other);
        ulong current = *((ulong*) target);
        if (incoming != current)
        {
            sbyte* moved = (sbyte*) incoming;
            if (current != 0ul)
            {
                mgv((void*) current);
            }
            *((sbyte**) target) = moved;
            *((long*) other) = 0L;
        }
        return target;
    }
    /// <summary>
    /// Scene teardown: mqf always runs, and bit 0 of flags also frees the 16-byte block.
    /// DestroySceneContents runs only the first step.
    /// </summary>
    internal static unsafe void* DestroyScene(StellarSceneUnman* scene, uint flags)
    {
        mqf((Stellar.Scene*) scene);
        if ((flags & 1u) != 0u)
        {
            delete((void*) scene, 16ul);
        }
        return (void*) scene;
    }
    /// <summary>
    /// Mesh teardown: mnp always runs, and bit 0 of flags also frees the 40-byte block.
    /// DestroyMeshContents runs only the first step.
    /// </summary>
    internal static unsafe void* DestroyMesh(StellarMeshUnman* mesh, uint flags)
    {
        mnp((Stellar.Mesh*) mesh);
        if ((flags & 1u) != 0u)
        {
            delete((void*) mesh, 40ul);
        }
        return (void*) mesh;
    }
    internal static unsafe void DestroySceneContents(StellarSceneUnman* scene)
    {
        mqf((Stellar.Scene*) scene);
    }
    internal static unsafe void DestroyMeshContents(StellarMeshUnman* mesh)
    {
        mnp((Stellar.Mesh*) mesh);
    }
    internal static unsafe Stellar.MaterialGraphAnnotation* AsAnnotation(Stellar.detail.AnnotationMap* map)
    {
        return (Stellar.MaterialGraphAnnotation*) map;
    }
    /// <summary>
    /// Releases any existing material through juw with 3u, then stores ptr. There is no check that
    /// ptr differs from the current value.
    /// </summary>
    internal static unsafe void ResetAgqPointer(Stellar.AgqPointer* pointer, Stellar.AxFMaterial* ptr)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            juw((Stellar.AxFMaterial*) current, 3u);
        }
        *((Stellar.AxFMaterial**) pointer) = ptr;
    }
    internal static unsafe Stellar.AxFMaterial* GetAxFMaterial(Stellar.AgqPointer* pointer)
    {
        return *((Stellar.AxFMaterial**) pointer);
    }
    /// <summary>
    /// Only zeroes the slot and does not release anything; use it on fresh storage or after
    /// ownership has moved elsewhere.
    /// </summary>
    internal static unsafe Stellar.AgqPointer* ClearAgqPointer(Stellar.AgqPointer* pointer)
    {
        *((long*) pointer) = 0L;
        return pointer;
    }
    internal static unsafe Stellar.AgoBuffer* AsAgoBuffer(Stellar.AcbHandle* handle)
    {
        return (Stellar.AgoBuffer*) handle;
    }
    internal static unsafe Stellar.AgoBuffer* ToAgoBuffer(Stellar.AcbHandle* handle)
    {
        return (Stellar.AgoBuffer*) handle;
    }
    internal static unsafe Stellar.Texture* AsTexture(Stellar.TextureSlot* slot)
    {
        return (Stellar.Texture*) slot;
    }
    /// <summary>
    /// These ToIterator overloads only reinterpret the container address as its iterator type. They
    /// do not read memory and do not point at any element.
    /// </summary>
    internal static unsafe StdLib.IndexedStringListIterator* ToIterator(StdLib.IndexedStringList* container)
    {
        return (StdLib.IndexedStringListIterator*) container;
    }
    internal static unsafe StdLib.IndexedIntListRefsIterator* ToIterator(StdLib.IndexedIntListRefs* container)
    {
        return (StdLib.IndexedIntListRefsIterator*) container;
    }
    internal static unsafe StdLib.IndexedIntListRefIterator* ToIterator(StdLib.IndexedIntListRef* container)
    {
        return (StdLib.IndexedIntListRefIterator*) container;
    }
    internal static unsafe StdLib.IntListIterator* ToIterator(StdLib.IntList* container)
    {
        return (StdLib.IntListIterator*) container;
    }
    internal static unsafe StdLib.IndexedLayerListIterator* ToIterator(StdLib.IndexedLayerList* container)
    {
        return (StdLib.IndexedLayerListIterator*) container;
    }
    internal static unsafe StdLib.IndexedLayerIterator* ToIterator(StdLib.IndexedLayer* container)
    {
        return (StdLib.IndexedLayerIterator*) container;
    }
    internal static unsafe StdLib.ValueDataTableIterator* ToIterator(StdLib.ValueDataTable* container)
    {
        return (StdLib.ValueDataTableIterator*) container;
    }
    internal static unsafe StdLib.ValueDataListIterator* ToIterator(StdLib.ValueDataList* container)
    {
        return (StdLib.ValueDataListIterator*) container;
    }
    internal static unsafe StdLib.ValueDataOwnerIterator* ToIterator(StdLib.ValueDataOwner* container)
    {
        return (StdLib.ValueDataOwnerIterator*) container;
    }
    internal static unsafe StdLib.WeightedIndexTupleListIterator* ToIterator(StdLib.WeightedIndexTupleList* container)
    {
        return (StdLib.WeightedIndexTupleListIterator*) container;
    }
    internal static unsafe StdLib.WeightedIndexTupleIterator* ToIterator(StdLib.WeightedIndexTuple* container)
    {
        return (StdLib.WeightedIndexTupleIterator*) container;
    }
    internal static unsafe StdLib.AnnotationTableIterator* ToIterator(StdLib.AnnotationTable* container)
    {
        return (StdLib.AnnotationTableIterator*) container;
    }
    internal static unsafe StdLib.AnnotationListIterator* ToIterator(StdLib.AnnotationList* container)
    {
        return (StdLib.AnnotationListIterator*) container;
    }
    internal static unsafe StdLib.LayerListIterator* ToIterator(StdLib.LayerList* container)
    {
        return (StdLib.LayerListIterator*) container;
    }
    internal static unsafe StdLib.IntListTableIterator* ToIterator(StdLib.IntListTable* container)
    {
        return (StdLib.IntListTableIterator*) container;
    }
    internal static unsafe StdLib.IndexListIterator* ToIterator(StdLib.IndexList* container)
    {
        return (StdLib.IndexListIterator*) container;
    }
    internal static unsafe StdLib.NamedIndexListIterator* ToIterator(StdLib.NamedIndexList* container)
    {
        return (StdLib.NamedIndexListIterator*) container;
    }
    internal static unsafe StdLib.ValueDataSlotIterator* ToIterator(StdLib.ValueDataSlot* container)
    {
        return (StdLib.ValueDataSlotIterator*) container;
    }
    /// <summary>
    /// The deleter is viewed at offset zero inside the owner's storage, so the deleter and the
    /// storage share an address.
    /// </summary>
    internal static unsafe Stellar.data.ValueData.DestroyValue* GetValueDeleter(StdLib.ValueOwnerStorage* storage)
    {
        return (Stellar.data.ValueData.DestroyValue*) storage;
    }
    internal static unsafe Stellar.AxFMaterialInfo* GetAxFMaterialInfo(Stellar.AjqPointer* pointer)
    {
        return *((Stellar.AxFMaterialInfo**) pointer);
    }
    internal static unsafe Stellar.AiqBuffer* AsAiqBuffer(Stellar.MaterialSlot* slot)
    {
        return (Stellar.AiqBuffer*) slot;
    }
    /// <summary>
    /// Release-then-store: jlh with 3u runs on the old non-null pointer before ptr takes its place.
    /// </summary>
    internal static unsafe void ResetRepresentationInfo(Stellar.RepresentationInfoPointer* pointer, Stellar.AxFMaterialRepresentationInfo* ptr)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            jlh((Stellar.AxFMaterialRepresentationInfo*) current, 3u);
        }
        *((Stellar.AxFMaterialRepresentationInfo**) pointer) = ptr;
    }
    internal static unsafe Stellar.RepresentationInfoPointer* ClearRepresentationInfo(Stellar.RepresentationInfoPointer* pointer)
    {
        *((long*) pointer) = 0L;
        return pointer;
    }
    /// <summary>
    /// Release-then-store for metadata documents through jlk with 3u.
    /// </summary>
    internal static unsafe void ResetMetadataDocument(Stellar.MetadataDocumentPointer* pointer, Stellar.AxFMaterialMetadataDocument* ptr)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            jlk((Stellar.AxFMaterialMetadataDocument*) current, 3u);
        }
        *((Stellar.AxFMaterialMetadataDocument**) pointer) = ptr;
    }
    internal static unsafe Stellar.AxFMaterialMetadataDocument* GetMetadataDocument(Stellar.MetadataDocumentPointer* pointer)
    {
        return *((Stellar.AxFMaterialMetadataDocument**) pointer);
    }
    internal static unsafe Stellar.MetadataDocumentPointer* ClearMetadataDocument(Stellar.MetadataDocumentPointer* pointer)
    {
        *((long*) pointer) = 0L;
        return pointer;
    }
    /// <summary>
    /// Release-then-store for metadata properties through jll with 3u.
    /// </summary>
    internal static unsafe void ResetMetadataProperty(Stellar.MetadataPropertyPointer* pointer, Stellar.AxFMaterialMetadataProperty* ptr)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            jll((Stellar.AxFMaterialMetadataProperty*) current, 3u);
        }
        *((Stellar.AxFMaterialMetadataProperty**) pointer) = ptr;
    }
    internal static unsafe Stellar.AxFMaterialMetadataProperty* GetMetadataProperty(Stellar.MetadataPropertyPointer* pointer)
    {
        return *((Stellar.AxFMaterialMetadataProperty**) pointer);
    }
    internal static unsafe Stellar.MetadataPropertyPointer* ClearMetadataProperty(Stellar.MetadataPropertyPointer* pointer)
    {
        *((long*) pointer) = 0L;
        return pointer;
    }
    /// <summary>
    /// Release-then-store for strings through hqg with 3u. Passing null leaves the slot empty.
    /// </summary>
    internal static unsafe void ResetString(Stellar.StringPointer* pointer, Stellar.String* ptr)
    {
        ulong current = *((ulong*) pointer);
        if (current != 0ul)
        {
            hqg((Stellar.String*) current, 3u);
        }
        *((Stellar.String**) pointer) = ptr;
    }
    internal static unsafe Stellar.StringPointer* ClearString(Stellar.StringPointer* pointer)
    {
        *((long*) pointer) = 0L;
        return pointer;
    }
    internal static unsafe Stellar.PBRMaterial* AsPbrMaterial(Stellar.PbrMaterialSlot* slot)
    {
        return (Stellar.PBRMaterial*) slot;
    }
    internal static unsafe Stellar.NamedMaterial* GetNamedMaterial(Stellar.RhPointer* pointer)
    {
        return *((Stellar.NamedMaterial**) pointer);
    }
    internal static unsafe Stellar.ReBuffer* AsReBuffer(Stellar.CameraMaterialSlot* slot)
    {
        return (Stellar.ReBuffer*) slot;
    }
    internal static unsafe sbyte** GetNameListData(StdLib.NameListPointer* names)
    {
        return *((sbyte***) names);
    }
    internal static unsafe Stellar.TextureHandle* AsTextureHandle(Stellar.JpHandle* handle)
    {
        return (Stellar.TextureHandle*) handle;
    }
    /// <summary>
    /// 32-byte stride over the material array. For example, i = 2 gives base + 64; the index is not
    /// validated.
    /// </summary>
    internal static unsafe Stellar.IndexedMaterial* IndexedMaterialAt(Stellar.AjrPointer* materials, ulong i)
    {
        return (Stellar.IndexedMaterial*) ((long) (i * 32ul) + *((long*) materials));
    }
    internal static unsafe Stellar.IndexedMaterial* GetIndexedMaterials(Stellar.AjrPointer* materials)
    {
        return *((Stellar.IndexedMaterial**) materials);
    }
    internal static unsafe StdLib.FloatReverseIterator* AsFloatReverseIterator(StdLib.FloatArray* array)
    {
        return (StdLib.FloatReverseIterator*) array;
    }
    internal static unsafe Stellar.MaterialGraphAnnotation* ToAnnotation(Stellar.detail.AnnotationMap* map)
    {
        return (Stellar.MaterialGraphAnnotation*) map;
    }
    internal static unsafe Stellar.AgoBuffer* AsAgoBuffer(Stellar.GeometryNode* node)
    {
        return (Stellar.AgoBuffer*) node;
    }
    internal static unsafe Stellar.Texture* AsTexture(Stellar.TextureNode* node)
    {
        return (Stellar.Texture*) node;
    }
    /// <summary>
    /// The node overloads mirror the container overloads: each reinterprets the node's address as
    /// the iterator type, without any offset.
    /// </summary>
    internal static unsafe StdLib.IndexedStringListIterator* ToIterator(StdLib.IndexedStringListNode* node)
    {
        return (StdLib.IndexedStringListIterator*) node;
    }
    internal static unsafe StdLib.IndexedIntListRefsIterator* ToIterator(StdLib.IndexedIntListRefsNode* node)
    {
        return (StdLib.IndexedIntListRefsIterator*) node;
    }
    internal static unsafe StdLib.IndexedIntListRefIterator* ToIterator(StdLib.IndexedIntListRefNode* node)
    {
        return (StdLib.IndexedIntListRefIterator*) node;
    }
    internal static unsafe StdLib.IntListIterator* ToIterator(StdLib.IntListNode* node)
    {
        return (StdLib.IntListIterator*) node;
    }
    internal static unsafe StdLib.IndexedLayerListIterator* ToIterator(StdLib.IndexedLayerListNode* node)
    {
        return (StdLib.IndexedLayerListIterator*) node;
    }
    internal static unsafe StdLib.IndexedLayerIterator* ToIterator(StdLib.IndexedLayerNode* node)
    {
        return (StdLib.IndexedLayerIterator*) node;
    }
    internal static unsafe StdLib.ValueDataTableIterator* ToIterator(StdLib.ValueDataTableNode* node)
    {
        return (StdLib.ValueDataTableIterator*) node;
    }
    internal static unsafe StdLib.ValueDataListIterator* ToIterator(StdLib.ValueDataListNode* node)
    {
        return (StdLib.ValueDataListIterator*) node;
    }
    internal static unsafe StdLib.ValueDataOwnerIterator* ToIterator(StdLib.ValueDataOwnerNode* node)
    {
        return (StdLib.ValueDataOwnerIterator*) node;
    }
    internal static unsafe StdLib.WeightedIndexTupleListIterator* ToIterator(StdLib.WeightedIndexTupleListNode* node)
    {
        return (StdLib.WeightedIndexTupleListIterator*) node;
    }
    internal static unsafe StdLib.WeightedIndexTupleIterator* ToIterator(StdLib.WeightedIndexTupleNode* node)
    {
        return (StdLib.WeightedIndexTupleIterator*) node;
    }
    internal static unsafe StdLib.AnnotationTableIterator* ToIterator(StdLib.AnnotationTableNode* node)
    {
        return (StdLib.AnnotationTableIterator*) node;
    }
    internal static unsafe StdLib.AnnotationListIterator* ToIterator(StdLib.AnnotationListNode* node)
    {
        return (StdLib.AnnotationListIterator*) node;
    }
    internal static unsafe StdLib.LayerListIterator* ToIterator(StdLib.LayerListNode* node)
    {
        return (StdLib.LayerListIterator*) node;
    }
    internal static unsafe StdLib.IntListTableIterator* ToIterator(StdLib.IntListTableNode* node)
    {
        return (StdLib.IntListTableIterator*) node;
    }
    internal static unsafe StdLib.IndexListIterator* ToIterator(StdLib.IndexListNode* node)
    {
        return (StdLib.IndexListIterator*) node;
    }
    internal static unsafe StdLib.NamedIndexListIterator* ToIterator(StdLib.NamedIndexListNode* node)
    {
        return (StdLib.NamedIndexListIterator*) node;
    }
    internal static unsafe StdLib.ValueDataSlotIterator* ToIterator(StdLib.ValueDataSlotNode* node)
    {
        return (StdLib.ValueDataSlotIterator*) node;
    }
    internal static unsafe Stellar.AiqBuffer* AsAiqBuffer(Stellar.RepresentationInfoNode* node)
    {
        return (Stellar.AiqBuffer*) node;
    }
    internal static unsafe Stellar.AxFMaterialRepresentationInfo* GetRepresentationInfo(Stellar.RepresentationInfoPointer* pointer)
    {
        return *((Stellar.AxFMaterialRepresentationInfo**) pointer);
    }
    internal static unsafe Stellar.String* GetString(Stellar.StringPointer* pointer)
    {
        return *((Stellar.String**) pointer);
    }
    internal static unsafe Stellar.PBRMaterial* AsPbrMaterial(Stellar.PbrMaterialEntry* entry)
    {
        return (Stellar.PBRMaterial*) entry;
    }
    internal static unsafe Stellar.ReBuffer* AsReBuffer(Stellar.CameraMaterialEntry* entry)
    {
        return (Stellar.ReBuffer*) entry;
    }
    internal static unsafe StdLib.NameListEntry* AsNameListEntry(StdLib.NameListPointer* names)
    {
        return (StdLib.NameListEntry*) names;
    }
    internal static unsafe Stellar.TextureHandle* AsTextureHandle(Stellar.UserMaterialEntry* entry)
    {
        return (Stellar.TextureHandle*) entry;
    }
    /// <summary>
    /// Stores materialType as the raw 4-byte value, with no check against RenderOption values.
    /// </summary>
    internal static unsafe Stellar.KlValue* SetKlValue(Stellar.KlValue* value, int materialType)
    {
        *((int*) value) = materialType;
        return value;
    }
    /// <summary>
    /// Reinterprets the range storage at offset zero as a reverse iterator; no memory is read.
    /// </summary>
    internal static unsafe StdLib.FloatReverseIterator* AsFloatReverseIterator(StdLib.FloatRangeStorage* storage)
    {
        return (StdLib.FloatReverseIterator*) storage;
    }
    internal static unsafe Stellar.AgoBuffer* AsAgoBuffer(Stellar.detail.GeometryPair* pair)
    {
        return (Stellar.AgoBuffer*) pair;
    }
    internal static unsafe Stellar.Texture* AsTexture(Stellar.detail.TexturePair* pair)
    {
        return (Stellar.Texture*) pair;
    }
    internal static unsafe Stellar.AiqBuffer* AsAiqBuffer(Stellar.detail.RepresentationInfoPair* pair)
    {
        return (Stellar.AiqBuffer*) pair;
    }
    internal static unsafe Stellar.PBRMaterial* AsPbrMaterial(Stellar.detail.PbrMaterialPair* pair)
    {
        return (Stellar.PBRMaterial*) pair;
    }
    internal static unsafe Stellar.ReBuffer* AsReBuffer(Stellar.detail.CameraMaterialPair* pair)
    {
        return (Stellar.ReBuffer*) pair;
    }
    /// <summary>
    /// Reinterprets the pair's address as its first element, a NameListEntry.
    /// </summary>
    internal static unsafe StdLib.NameListEntry* AsNameListEntry(StdLib.NameListPair* pair)
    {
        return (StdLib.NameListEntry*) pair;
    }
}
