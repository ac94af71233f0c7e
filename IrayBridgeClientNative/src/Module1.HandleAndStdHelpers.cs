/*
 * Treats native memory as typed slots for the rest of the class. Most methods work on the single
 * 64-bit pointer stored in the first eight bytes of a handle struct: a Get reads it back as an
 * interface pointer, a Set overwrites it and returns the handle for chaining, a Has tests it
 * against zero, and a Reset or Swap clears or exchanges it, with no reference counts touched along
 * the way. A second group backs node and string containers with raw memory from AllocateRaw and
 * DeallocateRaw at fixed element sizes (32 bytes per node, 1 byte per character), fixed size
 * limits, and iterator comparisons done on stored addresses. The rest covers exit-handler
 * registration, open-mode flag translation, a bit rotation and byte swap, and deleting two native
 * objects. No state is kept here, so call order only matters as the caller's memory demands.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Hands the address of OnModuleExit to _atexit_m, the registration point for code that runs
    /// when the module exits.
    /// </summary>
    internal unsafe static void InstallExitHandler()
    {
        Module1._atexit_m((delegate*<void>)(&OnModuleExit));
    }
    /// <summary>
    /// The handle holds one native pointer in its first eight bytes, and this returns it
    /// reinterpreted as the host-properties interface. Zero comes back as a null pointer, so
    /// callers check with HasHostProperties first when the slot may be empty.
    /// </summary>
    internal unsafe static mi.neuraylib.IHost_properties* GetHostProperties(mi.@base.BitMask* self)
    {
        return (mi.neuraylib.IHost_properties*)(*(long*)self);
    }
    /// <summary>
    /// Overwrites the stored pointer without releasing whatever was there, so a previous owned
    /// pointer must be dealt with before calling. Returning self lets the call be chained.
    /// </summary>
    internal unsafe static mi.@base.BitMask* SetHostProperties(mi.@base.BitMask* self, mi.neuraylib.IHost_properties* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Same one-slot layout as GetHostProperties, read as an import-result pointer.
    /// </summary>
    internal unsafe static mi.neuraylib.IImport_result* GetImportResult(mi.@base.BitSet* self)
    {
        return (mi.neuraylib.IImport_result*)(*(long*)self);
    }
    /// <summary>
    /// A stored value of zero means the handle is empty; any other bit pattern counts as present.
    /// </summary>
    internal unsafe static bool HasImportResult(mi.@base.BitSet* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// Plain store of the import result; the old value is lost, not released.
    /// </summary>
    internal unsafe static mi.@base.BitSet* SetImportResult(mi.@base.BitSet* self, mi.neuraylib.IImport_result* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Reads the SamplerHandle slot that SetTransactionPointer writes.
    /// </summary>
    internal unsafe static bool HasTransaction(SamplerHandle* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// Computes the address of element _Pos from the base pointer stored at self, using a 32-byte
    /// stride: with base 0x1000 and _Pos 3 the result is 0x1000 + 96 = 0x1060. _Pos must be below
    /// the element count, since no range is checked here.
    /// </summary>
    internal unsafe static std.NodePointer* GetNodeAt(std.NativeRef24* self, ulong _Pos)
    {
        return (std.NodePointer*)((long)(_Pos * 32UL) + *(long*)self);
    }
    /// <summary>
    /// Delegates all clearing to TidyNodes.
    /// </summary>
    internal unsafe static void ClearNodes(std.NativeRef24* self)
    {
        Module1.TidyNodes(self);
    }
    /// <summary>
    /// The general, plugin, debug, rendering, logging and scheduling configuration accessors below
    /// all share this layout: one pointer read from or written to the first eight bytes of self.
    /// </summary>
    internal unsafe static mi.neuraylib.IGeneral_configuration* GetGeneralConfiguration(mi.@base.BitWriter* self)
    {
        return (mi.neuraylib.IGeneral_configuration*)(*(long*)self);
    }
    internal unsafe static mi.@base.BitWriter* SetGeneralConfiguration(mi.@base.BitWriter* self, mi.neuraylib.IGeneral_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.IPlugin_configuration* GetPluginConfiguration(mi.@base.BezierSegment* self)
    {
        return (mi.neuraylib.IPlugin_configuration*)(*(long*)self);
    }
    internal unsafe static mi.@base.BezierSegment* SetPluginConfiguration(mi.@base.BezierSegment* self, mi.neuraylib.IPlugin_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.IDebug_configuration* GetDebugConfiguration(mi.@base.CacheLine* self)
    {
        return (mi.neuraylib.IDebug_configuration*)(*(long*)self);
    }
    internal unsafe static mi.@base.CacheLine* SetDebugConfiguration(mi.@base.CacheLine* self, mi.neuraylib.IDebug_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.IRendering_configuration* GetRenderingConfiguration(mi.@base.ColorCurve* self)
    {
        return (mi.neuraylib.IRendering_configuration*)(*(long*)self);
    }
    /// <summary>
    /// True when SetRenderingConfiguration has stored a non-zero pointer.
    /// </summary>
    internal unsafe static bool HasRenderingConfiguration(mi.@base.ColorCurve* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.ColorCurve* SetRenderingConfiguration(mi.@base.ColorCurve* self, mi.neuraylib.IRendering_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.ILogging_configuration* GetLoggingConfiguration(mi.@base.ControlElement* self)
    {
        return (mi.neuraylib.ILogging_configuration*)(*(long*)self);
    }
    internal unsafe static mi.@base.ControlElement* SetLoggingConfiguration(mi.@base.ControlElement* self, mi.neuraylib.ILogging_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.IScheduling_configuration* GetSchedulingConfiguration(mi.@base.CompressedFrame* self)
    {
        return (mi.neuraylib.IScheduling_configuration*)(*(long*)self);
    }
    /// <summary>
    /// Non-zero test on the scheduling-configuration slot.
    /// </summary>
    internal unsafe static bool HasSchedulingConfiguration(mi.@base.CompressedFrame* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.CompressedFrame* SetSchedulingConfiguration(mi.@base.CompressedFrame* self, mi.neuraylib.IScheduling_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Writes zero into the slot without releasing the old pointer, so Has-style checks on it then
    /// return false.
    /// </summary>
    internal unsafe static mi.@base.ChannelMask* ResetHandle(mi.@base.ChannelMask* self)
    {
        *(long*)self = 0L;
        return self;
    }
    /// <summary>
    /// Reads the GPU-description pointer stored by SetGpuDescription.
    /// </summary>
    internal unsafe static mi.neuraylib.IGpu_description* GetGpuDescription(mi.@base.AlignmentPad* self)
    {
        return (mi.neuraylib.IGpu_description*)(*(long*)self);
    }
    internal unsafe static mi.@base.AlignmentPad* SetGpuDescription(mi.@base.AlignmentPad* self, mi.neuraylib.IGpu_description* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// The four Assign methods store a value-interface pointer into a differently typed handle;
    /// only the first eight bytes change.
    /// </summary>
    internal unsafe static TimerHandle* AssignFloat32(TimerHandle* self, mi.IFloat32* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static ThreadHandle* AssignFloat64(ThreadHandle* self, mi.IFloat64* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static FileHandle* AssignUint32(FileHandle* self, mi.IUint32* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static MutexHandle* AssignSint32(MutexHandle* self, mi.ISint32* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    /// <summary>
    /// Zero test on the slot that SetHostProperties fills.
    /// </summary>
    internal unsafe static bool HasHostProperties(mi.@base.BitMask* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// The four Set*Ref methods write the same value-interface pointers into the mi.@base wrapper
    /// types.
    /// </summary>
    internal unsafe static mi.@base.ObjectHeader* SetFloat32Ref(mi.@base.ObjectHeader* self, mi.IFloat32* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.@base.ListCell* SetFloat64Ref(mi.@base.ListCell* self, mi.IFloat64* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.@base.ByteRange* SetUint32Ref(mi.@base.ByteRange* self, mi.IUint32* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.@base.RouteTable* SetSint32Ref(mi.@base.RouteTable* self, mi.ISint32* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Reinterprets the list base as a pointer to its first field, so the node array pointer is
    /// read from offset zero; GetNodeArrayAlias does the same.
    /// </summary>
    internal unsafe static std.NodePointer** GetNodeArray(std.NodeListBase* self)
    {
        return (std.NodePointer**)self;
    }
    internal unsafe static std.NodePointer** GetNodeArrayAlias(std.NodeListBase* self)
    {
        return (std.NodePointer**)self;
    }
    /// <summary>
    /// Pointer cast only; the list and its base share a starting address.
    /// </summary>
    internal unsafe static std.NodeList* GetNodeList(std.NodeListBase* self)
    {
        return (std.NodeList*)self;
    }
    internal unsafe static void SwapNodes(std.NativeRef24* self, std.NodePointer* first, std.NodePointer* second)
    {
    }
    /// <summary>
    /// Zero test on the general-configuration slot.
    /// </summary>
    internal unsafe static bool HasGeneralConfiguration(mi.@base.BitWriter* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static bool HasGpuDescription(mi.@base.AlignmentPad* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// Zero test on the slot that SetTransactionRef writes.
    /// </summary>
    internal unsafe static bool HasTransactionRef(mi.@base.ChunkQueue* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// Stores the character pointer as the iterator's position in the first eight bytes;
    /// GetStringPointer later reads it back.
    /// </summary>
    internal unsafe static std.Block8F* InitString(std.Block8F* self, sbyte* _Parg, std._Container_base0* _Pstring)
    {
        *(long*)self = (long)_Parg;
        return self;
    }
    internal unsafe static sbyte* GetStringValue(std.StringAllocator* self, sbyte* _Val)
    {
        return _Val;
    }
    internal unsafe static sbyte* ReturnCString(sbyte* _Val)
    {
        return _Val;
    }
    /// <summary>
    /// Casts the 24-byte block to the node list that starts at the same address.
    /// </summary>
    internal unsafe static std.NodeList* GetListNode(std.Block24E* self)
    {
        return (std.NodeList*)self;
    }
    /// <summary>
    /// Frees _Count elements of 32 bytes; _Count must match the count given to AllocateNodes so the
    /// byte size passed to DeallocateRaw matches.
    /// </summary>
    internal unsafe static void DestroyNodes(std.NodeList* self, std.NodePointer* _Ptr, ulong _Count)
    {
        Module1.DeallocateRaw((void*)_Ptr, _Count, 32UL);
    }
    internal unsafe static std.ListHead* GetDequeHead(std.NodeListBase* self)
    {
        return (std.ListHead*)self;
    }
    internal unsafe static std.ListHead* GetDequeHeadAlias(std.NodeListBase* self)
    {
        return (std.ListHead*)self;
    }
    internal unsafe static void ClearDeque(std.NodeListBase* self)
    {
    }
    /// <summary>
    /// Returns 2^59 − 1. Multiplied by the 32-byte node size that gives 2^64 − 32, the largest such
    /// product that still fits in a ulong, so a byte count computed from any count up to this limit
    /// cannot overflow.
    /// </summary>
    internal unsafe static ulong GetMaxNodeCount(std.NativeRef24* self)
    {
        return 576460752303423487UL;
    }
    /// <summary>
    /// Same store as InitString, into the Block8E iterator type that AreIteratorsEqual and
    /// GetIteratorDistance compare.
    /// </summary>
    internal unsafe static std.Block8E* InitIterator(std.Block8E* self, sbyte* _Parg, std._Container_base0* _Pstring)
    {
        *(long*)self = (long)_Parg;
        return self;
    }
    internal unsafe static std.ListHead* GetListHead(std.Block24E* self)
    {
        return (std.ListHead*)self;
    }
    internal unsafe static std.ListHead* GetListHeadAlias(std.Block24E* self)
    {
        return (std.ListHead*)self;
    }
    /// <summary>
    /// Same 2^59 − 1 node limit as GetMaxNodeCount; GetAllocatorMaxSize and GetAllocatorCapacity
    /// return it as well.
    /// </summary>
    internal unsafe static ulong GetNilMaxSize(std.NodeList* self, std._Nil nil)
    {
        return 576460752303423487UL;
    }
    /// <summary>
    /// Requests _Count elements of 32 bytes; DestroyNodes or DestroyAllocatedNodes must free them
    /// with the same count.
    /// </summary>
    internal unsafe static std.NodePointer* AllocateNodes(std.NodeList* self, ulong _Count)
    {
        return (std.NodePointer*)Module1.AllocateRaw(_Count, 32UL, true);
    }
    internal unsafe static std.NodeList* GetListFromDeque(std.NodeListBase* self)
    {
        return (std.NodeList*)self;
    }
    /// <summary>
    /// Allocator-typed counterpart of DestroyNodes, with the same 32-byte stride.
    /// </summary>
    internal unsafe static void DestroyAllocatedNodes(std.NodeAllocator* self, std.NodePointer* _Ptr, ulong _Count)
    {
        Module1.DeallocateRaw((void*)_Ptr, _Count, 32UL);
    }
    internal unsafe static std.NodeList* GetListAsNodeList(std.Block24E* self)
    {
        return (std.NodeList*)self;
    }
    internal unsafe static ulong GetAllocatorMaxSize(std.NodeAllocator* _Al)
    {
        return 576460752303423487UL;
    }
    /// <summary>
    /// Allocator-typed counterpart of AllocateNodes.
    /// </summary>
    internal unsafe static std.NodePointer* AllocateAllocatorNodes(std.NodeAllocator* self, ulong _Count)
    {
        return (std.NodePointer*)Module1.AllocateRaw(_Count, 32UL, true);
    }
    internal unsafe static ulong GetAllocatorCapacity(std.NodeAllocator* self)
    {
        return 576460752303423487UL;
    }
    internal unsafe static std.NodePointer* ReturnNode(std.NodePointer* _Val)
    {
        return _Val;
    }
    internal unsafe static std.NodePointer* ReturnNodePointer(std.NodePointer* _Ptr)
    {
        return _Ptr;
    }
    internal unsafe static sbyte* ReturnBytePointer(sbyte* _Val)
    {
        return _Val;
    }
    /// <summary>
    /// Moves the nodes in [_First, _Last) into storage at _Ptr through UninitializedMoveNodes,
    /// passing self cast to the node list, and returns whatever that call returns.
    /// </summary>
    internal unsafe static std.NodePointer* InsertNodeRange(std.NativeRef24* self, std.NodePointer* _First, std.NodePointer* _Last, std.NodePointer* _Ptr)
    {
        return Module1.UninitializedMoveNodes(_First, _Last, _Ptr, (std.NodeList*)self);
    }
    /// <summary>
    /// Stores a transaction pointer into an OpaqueHandle's first eight bytes.
    /// </summary>
    internal unsafe static OpaqueHandle* SetTransactionHandle(OpaqueHandle* self, mi.neuraylib.ITransaction* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static std.NodeList* ReturnListAllocator(std.NodeList* self)
    {
        return self;
    }
    /// <summary>
    /// Logging configuration stored into a ResourceHandle; the old value is overwritten.
    /// </summary>
    internal unsafe static ResourceHandle* SetLoggingHandle(ResourceHandle* self, mi.neuraylib.ILogging_configuration* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static SemaphoreHandle* SetStringHandle(SemaphoreHandle* self, mi.IString* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    /// <summary>
    /// Fills the SamplerHandle slot that HasTransaction tests.
    /// </summary>
    internal unsafe static SamplerHandle* SetTransactionPointer(SamplerHandle* self, mi.neuraylib.ITransaction* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static std.NodeAllocator* ReturnAllocator(std.NodeAllocator* self)
    {
        return self;
    }
    /// <summary>
    /// Writes the transaction pointer that GetTransaction and HasTransactionRef read.
    /// </summary>
    internal unsafe static mi.@base.ChunkQueue* SetTransactionRef(mi.@base.ChunkQueue* self, mi.neuraylib.ITransaction* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static std.NodePointer* ReturnNodeArg(std.NodePointer* _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Reads back the character pointer stored by InitString.
    /// </summary>
    internal unsafe static sbyte* GetStringPointer(std.Block8F* self)
    {
        return (sbyte*)(*(long*)self);
    }
    internal unsafe static sbyte* ReturnStringPointer(sbyte* _Ptr)
    {
        return _Ptr;
    }
    internal unsafe static std.NodePointer* ReturnSourceNode(std.NodePointer* _Src)
    {
        return _Src;
    }
    /// <summary>
    /// Writes _Src into the pointer slot at _Dest and returns _Dest.
    /// </summary>
    internal unsafe static std.NodePointer** AssignNodePointer(std.NodePointer** _Dest, std.NodePointer* _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }
    internal unsafe static std._Any_tag* ReturnAnyTag(std._Any_tag* self, std.AllocatorTag* source)
    {
        return self;
    }
    /// <summary>
    /// Stores a string-interface pointer into the FrameCounter slot.
    /// </summary>
    internal unsafe static mi.@base.FrameCounter* SetStringRef(mi.@base.FrameCounter* self, mi.IString* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static void ResetIterator(std._Iterator_base0* self, void* container)
    {
    }
    internal unsafe static void ResetContainer(std._Container_base0* self)
    {
    }
    /// <summary>
    /// Builds the result bit by bit from _Mode. It starts at 4 unless bit 1 is set, adds 2 when bit
    /// 2 is clear, copies bit 8 through as 8, and turns bit 4 into 16. Traced: _Mode 1 gives 0 | 2
    /// = 2; _Mode 2 gives 4; _Mode 3 gives 0; _Mode 9 gives 0 | 2 | 8 = 10; _Mode 4 gives 4 | 2 |
    /// 16 = 22.
    /// </summary>
    internal unsafe static int ComputeOpenMode(std.FileBuffer* self, int _Mode)
    {
        int result = 0;
        int initial = ((_Mode & 1) != 0) ? result : 4;
        result = initial;
        if ((_Mode & 2) == 0)
        {
            result |= 2;
        }
        if ((_Mode & 8) != 0)
        {
            result |= 8;
        }
        if ((_Mode & 4) != 0)
        {
            result |= 16;
        }
        return result;
    }
    /// <summary>
    /// Compares exactly one character at each pointer, not whole strings.
    /// </summary>
    internal unsafe static bool AreCharsEqual(sbyte* _Left, sbyte* _Right)
    {
        return *_Left == *_Right;
    }
    /// <summary>
    /// Maps -1, the value GetEndOfFile returns, to 0 and passes every other value through, so 65
    /// stays 65 and -1 becomes 0.
    /// </summary>
    internal unsafe static int GetMetaValue(int* _Meta)
    {
        int value = *_Meta;
        return (value == -1) ? 0 : value;
    }
    /// <summary>
    /// Keeps only the low 8 bits as a signed byte: 0x141 becomes 0x41, and 200 becomes -56.
    /// </summary>
    internal unsafe static sbyte GetMetaAsChar(int* _Meta)
    {
        return (sbyte)(*_Meta);
    }
    internal unsafe static bool AreMetaEqual(int* _Left, int* _Right)
    {
        return *_Left == *_Right;
    }
    /// <summary>
    /// The cast through byte makes the code 0–255, so a character stored as -1 becomes 255 and is
    /// never confused with the -1 of GetEndOfFile.
    /// </summary>
    internal unsafe static int GetCharCode(sbyte* _Ch)
    {
        return (int)(byte)(*_Ch);
    }
    internal static int GetEndOfFile()
    {
        return -1;
    }
    internal unsafe static std.NodePointer* ReturnNodeCopy(std.NodePointer* _Arg)
    {
        return _Arg;
    }
    internal unsafe static std.StringAllocator* ReturnStringIterator(std.StringAllocator* _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Returns self unchanged; _Right does not affect the result.
    /// </summary>
    internal unsafe static std.StringAllocator* AssignStringIterator(std.StringAllocator* self, std.StringAllocator* _Right)
    {
        return self;
    }
    internal unsafe static std.StringAllocator* ReturnStringIteratorCopy(std.StringAllocator* _Arg)
    {
        return _Arg;
    }
    internal unsafe static std.AllocatorBase* ReturnAllocatorRef(std.AllocatorBase* _Arg)
    {
        return _Arg;
    }
    internal unsafe static std.StringAllocator* AssignFromAllocator(std.StringAllocator* self, std.AllocatorBase* _Right)
    {
        return self;
    }
    [SpecialName]
    internal unsafe static std.AllocatorBase* AssignAllocator(std.AllocatorBase* self, std.AllocatorBase* other)
    {
        return self;
    }

    internal unsafe static std.AllocatorBase* AssignAllocatorFrom(std.AllocatorBase* self, std.AllocatorBase* _Al)
    {
        return self;
    }
    /// <summary>
    /// Returns the second argument, other.
    /// </summary>
    internal unsafe static std.StringAllocator* SelectStringIterator(std.StringAllocator* self, std.StringAllocator* other, std._Nil nil)
    {
        return other;
    }
    /// <summary>
    /// Reads the transaction pointer stored by SetTransactionRef.
    /// </summary>
    internal unsafe static mi.neuraylib.ITransaction* GetTransaction(mi.@base.ChunkQueue* self)
    {
        return (mi.neuraylib.ITransaction*)(*(long*)self);
    }
    internal unsafe static std.AllocatorBase* ReturnAllocatorSelf(std.AllocatorBase* self)
    {
        return self;
    }
    internal unsafe static std.StringAllocator* ReturnStringIteratorSelf(std.StringAllocator* self)
    {
        return self;
    }
    internal unsafe static std.BlockNode._Bxty* ReturnBlockPointer(std.BlockNode._Bxty* self)
    {
        return self;
    }
    internal unsafe static void ResetBlockPointer(std.BlockNode._Bxty* self)
    {
    }
    internal unsafe static void ResetBlock(std.BlockNode* self)
    {
    }
    internal unsafe static void ResetBlockIterator(std.Block32C* self)
    {
    }
    internal unsafe static void ResetNodeBase(std.Block32E* self)
    {
    }
    /// <summary>
    /// A zero count returns the destination without calling memmove. Otherwise memmove copies
    /// _Count bytes, handles overlapping ranges, and returns the destination.
    /// </summary>
    internal unsafe static sbyte* CopyBytes(sbyte* _First1, sbyte* _First2, ulong _Count)
    {
        return (_Count == 0UL) ? _First1 : ((sbyte*)Module1.memmove((void*)_First1, (void*)_First2, _Count));
    }
    /// <summary>
    /// These byte-level limits return ulong.MaxValue, since one-byte elements cannot overflow the
    /// count-to-size product.
    /// </summary>
    internal unsafe static ulong GetAllocatorMaxCount(std.AllocatorBase* self)
    {
        return 18446744073709551615UL;
    }
    internal unsafe static ulong GetAllocatorMaxBytes(std.AllocatorBase* _Al)
    {
        return 18446744073709551615UL;
    }
    internal unsafe static ulong GetStringMaxSize(std.StringAllocator* self, std._Nil nil)
    {
        return 18446744073709551615UL;
    }
    /// <summary>
    /// Pointer casts only; the 32-byte blocks and the string allocator or block node start at the
    /// same address.
    /// </summary>
    internal unsafe static std.StringAllocator* GetStringFromBlock(std.Block32C* self)
    {
        return (std.StringAllocator*)self;
    }

    internal unsafe static std.StringAllocator* GetStringFromNode(std.Block32E* self)
    {
        return (std.StringAllocator*)self;
    }
    /// <summary>
    /// One below ulong.MaxValue.
    /// </summary>
    internal unsafe static ulong GetNodeMaxOffset(std.NodePointer* self)
    {
        return 18446744073709551614UL;
    }
    /// <summary>
    /// One-byte elements, so _Count is both the element count and the byte count;
    /// FillAllocatorBytes frees this memory with the same count.
    /// </summary>
    internal unsafe static sbyte* AllocateBytes(std.AllocatorBase* self, ulong _Count)
    {
        return (sbyte*)Module1.AllocateRaw(_Count, 1UL, true);
    }
    internal unsafe static sbyte* AllocateStringBytes(std.StringAllocator* self, ulong _Count)
    {
        return (sbyte*)Module1.AllocateRaw(_Count, 1UL, true);
    }
    /// <summary>
    /// Returns the given address; nothing is allocated.
    /// </summary>
    internal unsafe static void* PlacementNew(ulong _Size, void* _Where)
    {
        return _Where;
    }
    /// <summary>
    /// A null destination is skipped; otherwise eight bytes are copied from value, which must point
    /// at readable memory.
    /// </summary>
    internal unsafe static void MoveAllocatorPointer(std.AllocatorBase* self, sbyte** _Ptr, sbyte** value)
    {
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }
    internal unsafe static void CopyAllocatorPointer(std.AllocatorBase* _Al, sbyte** _Ptr, sbyte** value)
    {
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }
    internal unsafe static sbyte** ReturnBytePointerRef(sbyte** _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Same guarded pointer copy as MoveAllocatorPointer, on the string allocator type.
    /// </summary>
    internal unsafe static void CopyStringPointer(std.StringAllocator* self, sbyte** _Ptr, sbyte** value)
    {
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }
    internal unsafe static void ResetAllocatorPointer(std.AllocatorBase* self, sbyte** _Ptr)
    {
    }
    internal unsafe static void ReleaseAllocatorPointer(std.AllocatorBase* _Al, sbyte** _Ptr)
    {
    }
    internal unsafe static void ReleaseStringPointer(std.StringAllocator* self, sbyte** _Ptr)
    {
    }
    internal unsafe static sbyte** ReturnBytePointerAlias(sbyte** _Val)
    {
        return _Val;
    }
    internal unsafe static std.BlockNode._Bxty* GetBlockFromNode(std.Block32E* self)
    {
        return (std.BlockNode._Bxty*)self;
    }
    /// <summary>
    /// Frees _Count one-byte elements at _Ptr through DeallocateRaw; the count must match the one
    /// used in AllocateBytes.
    /// </summary>
    internal unsafe static void FillAllocatorBytes(std.AllocatorBase* self, sbyte* _Ptr, ulong _Count)
    {
        Module1.DeallocateRaw((void*)_Ptr, _Count, 1UL);
    }
    /// <summary>
    /// String-allocator counterpart of FillAllocatorBytes.
    /// </summary>
    internal unsafe static void FillStringBytes(std.StringAllocator* self, sbyte* _Ptr, ulong _Count)
    {
        Module1.DeallocateRaw((void*)_Ptr, _Count, 1UL);
    }
    internal unsafe static std.StringAllocator* GetStringFromBlockAlias(std.Block32C* self)
    {
        return (std.StringAllocator*)self;
    }
    internal unsafe static std.StringAllocator* GetStringFromNodeAlias(std.Block32E* self)
    {
        return (std.StringAllocator*)self;
    }
    internal unsafe static std.BlockNode* GetListFromBlock(std.Block32C* self)
    {
        return (std.BlockNode*)self;
    }
    internal unsafe static std.BlockNode* GetListFromNode(std.Block32E* self)
    {
        return (std.BlockNode*)self;
    }
    /// <summary>
    /// Copies a single byte from _Right to _Left.
    /// </summary>
    internal unsafe static void AssignByte(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }
    internal unsafe static sbyte* ReturnBytePointerCopy(sbyte* _Ptr)
    {
        return _Ptr;
    }
    internal unsafe static std.BlockNode* GetListFromBlockAlias(std.Block32C* self)
    {
        return (std.BlockNode*)self;
    }
    internal unsafe static std.BlockNode* GetListFromNodeAlias(std.Block32E* self)
    {
        return (std.BlockNode*)self;
    }
    /// <summary>
    /// Forwards both arguments to kbf and returns its result unchanged.
    /// </summary>
    internal unsafe static sbyte* FindLastChar(sbyte* _String, int _Ch)
    {
        return Module1.kbf(_String, _Ch);
    }
    internal static void DoNothing()
    {
    }
    /// <summary>
    /// Stores the library-authenticator pointer; HasLibraryAuthenticator and
    /// GetLibraryAuthenticator read the same slot.
    /// </summary>
    internal unsafe static mi.@base.HashAlgorithm* SetLibraryAuthenticator(mi.@base.HashAlgorithm* self, mi.neuraylib.ILibrary_authenticator* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static bool HasLibraryAuthenticator(mi.@base.HashAlgorithm* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// Shifts right by y and wraps the low y bits to the top: x 0x00000001 with y 1 gives (1
    /// &lt;&lt; 31) | (1 &gt;&gt; 1) = 0x80000000. C# masks uint shift counts to five bits, so y 0
    /// yields x &lt;&lt; 0 | x &gt;&gt; 0 = x.
    /// </summary>
    internal static uint RotateLeft(uint x, uint y)
    {
        return x << 32 - (int)y | x >> (int)y;
    }
    /// <summary>
    /// Reverses byte order. For 0x11223344 the left half is (0x3300 | 0x33440000) &lt;&lt; 8 =
    /// 0x44330000 and the right half is (0x220000 | 0x1122) &gt;&gt; 8 = 0x2211, which combine to
    /// 0x44332211.
    /// </summary>
    internal static uint ReverseBytes(uint x)
    {
        return (x & 0xFF00u | x << 16) << 8 | (x & 0xFF0000u | x >> 16) >> 8;
    }
    internal unsafe static mi.neuraylib.ILibrary_authenticator* GetLibraryAuthenticator(mi.@base.HashAlgorithm* self)
    {
        return (mi.neuraylib.ILibrary_authenticator*)(*(long*)self);
    }
    /// <summary>
    /// Always destroys the members first, then frees the 176-byte object only when bit 0 of flags
    /// is set. The pointer is returned either way, so after a freeing call it must not be
    /// dereferenced.
    /// </summary>
    internal unsafe static void* DeleteVcaCluster(VcaCluster_unmanaged* cluster, uint flags)
    {
        Module1.DestroyVcaClusterMembers(cluster);
        if ((flags & 1U) != 0U)
        {
            Module1.delete(cluster, 176uL);
        }
        return cluster;
    }
    /// <summary>
    /// Same pattern as DeleteVcaCluster for a 16-byte object.
    /// </summary>
    internal unsafe static void* DeleteClusterManager(ClusterManager_Unmanaged* manager, uint flags)
    {
        Module1.DestroyClusterManagerMembers(manager);
        if ((flags & 1U) != 0U)
        {
            Module1.delete(manager, 16uL);
        }
        return manager;
    }
    internal unsafe static mi.neuraylib.INeuray* GetNeuray(mi.@base.HandlePool* self)
    {
        return (mi.neuraylib.INeuray*)(*(long*)self);
    }
    /// <summary>
    /// Zeroes the INeuray slot without releasing the pointer it held.
    /// </summary>
    internal unsafe static mi.@base.HandlePool* ResetNeuray(mi.@base.HandlePool* self)
    {
        *(long*)self = 0L;
        return self;
    }
    internal unsafe static mi.bridge.IClient_session* GetClientSession(mi.@base.HandleTable* self)
    {
        return (mi.bridge.IClient_session*)(*(long*)self);
    }
    /// <summary>
    /// Tests the slot that SetClientSessionHandle writes.
    /// </summary>
    internal unsafe static bool HasClientSession(ContextHandle* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static ContextHandle* SetClientSessionHandle(ContextHandle* self, mi.bridge.IClient_session* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    /// <summary>
    /// Stores a logger pointer into a ModuleHandle.
    /// </summary>
    internal unsafe static ModuleHandle* SetLoggerHandle(ModuleHandle* self, mi.@base.ILogger* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static mi.bridge.IBridge_client* GetBridgeClient(mi.@base.HeapRegion* self)
    {
        return (mi.bridge.IBridge_client*)(*(long*)self);
    }
    /// <summary>
    /// Tests the slot that SetBridgeClientHandle writes.
    /// </summary>
    internal unsafe static bool HasBridgeClient(ProcessHandle* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static ProcessHandle* SetBridgeClientHandle(ProcessHandle* self, mi.bridge.IBridge_client* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static bool HasIrayBridgeClient(DeviceHandle* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// Stores the Iray bridge client pointer that HasIrayBridgeClient tests.
    /// </summary>
    internal unsafe static DeviceHandle* SetIrayBridgeClientHandle(DeviceHandle* self, mi.bridge.IIray_bridge_client* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    internal unsafe static StreamHandle* SetClusterNodeHandle(StreamHandle* self, mi.neuraylib.ICluster_manager_node* p)
    {
        *(long*)self = (long)p;
        return self;
    }
    /// <summary>
    /// Software-package slot, read here and written by SetSoftwarePackage.
    /// </summary>
    internal unsafe static mi.neuraylib.ISoftware_package* GetSoftwarePackage(mi.@base.HttpTunnel* self)
    {
        return (mi.neuraylib.ISoftware_package*)(*(long*)self);
    }
    internal unsafe static mi.@base.HttpTunnel* SetSoftwarePackage(mi.@base.HttpTunnel* self, mi.neuraylib.ISoftware_package* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.ICluster_manager_cluster* GetClusterCluster(mi.@base.HintSet* self)
    {
        return (mi.neuraylib.ICluster_manager_cluster*)(*(long*)self);
    }
    /// <summary>
    /// Zero test on the cluster slot that SetClusterCluster fills.
    /// </summary>
    internal unsafe static bool HasClusterCluster(mi.@base.HintSet* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.HintSet* SetClusterCluster(mi.@base.HintSet* self, mi.neuraylib.ICluster_manager_cluster* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.ICluster_manager_node* GetClusterNode(mi.@base.HeaderVersion* self)
    {
        return (mi.neuraylib.ICluster_manager_node*)(*(long*)self);
    }
    /// <summary>
    /// Reads exactly the same slot as GetClusterNode.
    /// </summary>
    internal unsafe static mi.neuraylib.ICluster_manager_node* GetClusterNodeAlias(mi.@base.HeaderVersion* self)
    {
        return (mi.neuraylib.ICluster_manager_node*)(*(long*)self);
    }
    internal unsafe static bool HasClusterNode(mi.@base.HeaderVersion* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.HeaderVersion* SetClusterNode(mi.@base.HeaderVersion* self, mi.neuraylib.ICluster_manager_node* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Pool-information slot with the usual one-pointer layout.
    /// </summary>
    internal unsafe static mi.neuraylib.ICluster_pool_information* GetClusterPoolInformation(mi.@base.HandleWrapper* self)
    {
        return (mi.neuraylib.ICluster_pool_information*)(*(long*)self);
    }
    internal unsafe static mi.@base.HandleWrapper* SetClusterPoolInformation(mi.@base.HandleWrapper* self, mi.neuraylib.ICluster_pool_information* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static mi.neuraylib.ICluster_manager_connection* GetClusterConnection(mi.@base.HexDigitCache* self)
    {
        return (mi.neuraylib.ICluster_manager_connection*)(*(long*)self);
    }
    /// <summary>
    /// Non-zero test on the connection slot.
    /// </summary>
    internal unsafe static bool HasClusterConnection(mi.@base.HexDigitCache* self)
    {
        return *(long*)self != 0L;
    }
    /// <summary>
    /// Clears the connection slot without releasing it; ownership of the old pointer stays with the
    /// caller.
    /// </summary>
    internal unsafe static mi.@base.HexDigitCache* ResetClusterConnection(mi.@base.HexDigitCache* self)
    {
        *(long*)self = 0L;
        return self;
    }
    internal unsafe static mi.neuraylib.ICluster_manager_configuration* GetClusterConfiguration(mi.@base.HyperlinkRef* self)
    {
        return (mi.neuraylib.ICluster_manager_configuration*)(*(long*)self);
    }
    internal unsafe static mi.neuraylib.ICluster_manager_configuration* GetClusterConfigurationAlias(mi.@base.HyperlinkRef* self)
    {
        return (mi.neuraylib.ICluster_manager_configuration*)(*(long*)self);
    }
    /// <summary>
    /// Non-zero test on the cluster configuration slot.
    /// </summary>
    internal unsafe static bool HasClusterConfiguration(mi.@base.HyperlinkRef* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.HyperlinkRef* ResetClusterConfiguration(mi.@base.HyperlinkRef* self)
    {
        *(long*)self = 0L;
        return self;
    }
    /// <summary>
    /// Reinterprets self as IInterface and defers the lookup to QueryInterfaceStatic;
    /// QueryInterfaceAlias does the same through QueryInterfaceStaticAlias.
    /// </summary>
    internal unsafe static mi.@base.IInterface* QueryInterface(mi.@base.InterfaceBase* self, mi.@base.Uuid* interface_id)
    {
        return Module1.QueryInterfaceStatic((mi.@base.IInterface*)self, interface_id);
    }
    internal unsafe static mi.@base.IInterface* QueryInterfaceAlias(mi.@base.InterfaceBase* self, mi.@base.Uuid* interface_id)
    {
        return Module1.QueryInterfaceStaticAlias((mi.@base.IInterface*)self, interface_id);
    }
    /// <summary>
    /// Reads the logger pointer stored by SetLoggerRef.
    /// </summary>
    internal unsafe static mi.@base.ILogger* GetLoggerHandle(mi.@base.IndexRecord* self)
    {
        return (mi.@base.ILogger*)(*(long*)self);
    }
    /// <summary>
    /// Releases self's contents through TidyNode, then copies from _Right. The identity check keeps
    /// a self-assignment from tidying the source before it is copied.
    /// </summary>
    internal unsafe static std.NodePointer* AssignNode(std.NodePointer* self, std.NodePointer* _Right)
    {
        if (self != _Right)
        {
            Module1.TidyNode(self, true, 0UL);
            Module1.CopyNodeFrom(self, _Right);
        }
        return self;
    }
    /// <summary>
    /// Exchanges the two raw pointers. No reference counts change, so ownership moves with the
    /// values.
    /// </summary>
    internal unsafe static void SwapNeuray(mi.@base.HandlePool* self, mi.@base.HandlePool* other)
    {
        mi.neuraylib.INeuray* ptr = (mi.neuraylib.INeuray*)(*(long*)self);
        *(long*)self = *(long*)other;
        *(long*)other = (long)ptr;
    }
    internal unsafe static mi.@base.HandlePool* SetNeuray(mi.@base.HandlePool* self, mi.neuraylib.INeuray* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Zero test on the client-session slot that SetClientSessionRef writes.
    /// </summary>
    internal unsafe static bool HasClientSessionRef(mi.@base.HandleTable* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.HandleTable* SetClientSessionRef(mi.@base.HandleTable* self, mi.bridge.IClient_session* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Zero test on the slot written by SetBridgeClientRef.
    /// </summary>
    internal unsafe static bool HasBridgeClientRef(mi.@base.HeapRegion* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.HeapRegion* SetBridgeClientRef(mi.@base.HeapRegion* self, mi.bridge.IBridge_client* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static bool HasIrayBridgeClientRef(mi.@base.HashSeed* self)
    {
        return *(long*)self != 0L;
    }
    internal unsafe static mi.@base.HashSeed* SetIrayBridgeClientRef(mi.@base.HashSeed* self, mi.bridge.IIray_bridge_client* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Same raw exchange as SwapNeuray, on connection pointers.
    /// </summary>
    internal unsafe static void SwapClusterConnection(mi.@base.HexDigitCache* self, mi.@base.HexDigitCache* other)
    {
        mi.neuraylib.ICluster_manager_connection* ptr = (mi.neuraylib.ICluster_manager_connection*)(*(long*)self);
        *(long*)self = *(long*)other;
        *(long*)other = (long)ptr;
    }
    internal unsafe static mi.@base.HexDigitCache* SetClusterConnection(mi.@base.HexDigitCache* self, mi.neuraylib.ICluster_manager_connection* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Raw exchange of configuration pointers with no release or retain.
    /// </summary>
    internal unsafe static void SwapClusterConfiguration(mi.@base.HyperlinkRef* self, mi.@base.HyperlinkRef* other)
    {
        mi.neuraylib.ICluster_manager_configuration* ptr = (mi.neuraylib.ICluster_manager_configuration*)(*(long*)self);
        *(long*)self = *(long*)other;
        *(long*)other = (long)ptr;
    }
    internal unsafe static mi.@base.HyperlinkRef* SetClusterConfiguration(mi.@base.HyperlinkRef* self, mi.neuraylib.ICluster_manager_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    /// <summary>
    /// Stores the logger pointer that GetLoggerHandle reads.
    /// </summary>
    internal unsafe static mi.@base.IndexRecord* SetLoggerRef(mi.@base.IndexRecord* self, mi.@base.ILogger* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }
    internal unsafe static void ResetNodeWithAllocator(std.Block32E* self, std.StringAllocator* _Al)
    {
    }
    /// <summary>
    /// CompareNodeToString returns 0 for a match, so only that result counts as equal.
    /// </summary>
    internal unsafe static bool IsNodeEqualToString(std.NodePointer* _Left, sbyte* _Right)
    {
        return Module1.CompareNodeToString(_Left, _Right) == 0;
    }
    internal unsafe static void ResetStringIterator(std.StringAllocator* _Left, std.StringAllocator* _Right)
    {
    }
    /// <summary>
    /// Iterators are equal when they hold the same address.
    /// </summary>
    internal unsafe static bool AreIteratorsEqual(std.Block8E* self, std.Block8E* _Right)
    {
        return *(long*)self == *(long*)_Right;
    }
    /// <summary>
    /// Character pointers, so the byte difference equals the character distance: addresses 0x2010
    /// and 0x2000 give 16.
    /// </summary>
    internal unsafe static long GetIteratorDistance(std.Block8E* self, std.Block8E* _Right)
    {
        return *(long*)self - *(long*)_Right;
    }
    /// <summary>
    /// Subtracts a Block8E position from a Block8F one; both store an address in their first eight
    /// bytes.
    /// </summary>
    internal unsafe static long GetStringIteratorDistance(std.Block8F* self, std.Block8E* _Right)
    {
        return *(long*)self - *(long*)_Right;
    }
    internal unsafe static sbyte* GetStringPointerValue(std.Block8F* self)
    {
        return (sbyte*)(*(long*)self);
    }
    internal unsafe static void ResetIteratorPair(std.Block8E* self, std.Block8E* other)
    {
    }
    /// <summary>
    /// Returns the address the iterator currently holds.
    /// </summary>
    internal unsafe static sbyte* GetIteratorPointer(std.Block8E* self)
    {
        return (sbyte*)(*(long*)self);
    }
    internal unsafe static void ResetStringIteratorWithTag(std.StringAllocator* _Left, std.StringAllocator* _Right, std.AllocatorTag tag)
    {
    }
    internal unsafe static std.StringAllocator* AssignStringIteratorCopy(std.StringAllocator* self, std.StringAllocator* _Right)
    {
        return self;
    }
    internal unsafe static std.StringAllocator* AssignStringFromAllocator(std.StringAllocator* self, std.AllocatorBase* _Right)
    {
        return self;
    }
    internal unsafe static std.AllocatorBase* ReturnAllocatorCopy(std.AllocatorBase* _Arg)
    {
        return _Arg;
    }
    /// <summary>
    /// Returns true for every pair; AreStringAllocatorsEqual also returns true, and
    /// AreStringAllocatorsDifferent returns false.
    /// </summary>
    internal unsafe static bool AreAllocatorsEqual(std.AllocatorBase* left, std.AllocatorBase* right)
    {
        return true;
    }
    internal unsafe static bool AreStringAllocatorsEqual(std.StringAllocator* _Left, std.StringAllocator* _Right)
    {
        return true;
    }
    internal unsafe static bool AreStringAllocatorsDifferent(std.StringAllocator* _Left, std.StringAllocator* _Right)
    {
        return false;
    }
    /// <summary>
    /// Returns the allocator argument; the node is not read.
    /// </summary>
    internal unsafe static std.AllocatorBase* SelectNodeAllocator(std.NodePointer* node, std.AllocatorBase* allocator)
    {
        return allocator;
    }
    /// <summary>
    /// When the values are equal the right one is returned, which has the same value: 5 and 5 give
    /// 5.
    /// </summary>
    internal static ulong GetMinimum(ulong left, ulong right)
    {
        return (left < right) ? left : right;
    }
    /// <summary>
    /// Reads bytes up to the first zero byte to build a managed string; a null pointer yields
    /// String.Empty.
    /// </summary>
    internal unsafe static string GetStringFromCString(sbyte* sz)
    {
        return new string(sz);
    }
}
