/*
 * Static helpers over raw native memory: they copy and compare iterator node pointers, reach
 * values at fixed offsets inside list nodes, size and route allocations, copy fixed-length names,
 * test half-float bits, and do integer division with a non-negative remainder and shifts that
 * round half to even. Every iterator handled here is a single 64-bit node address in its first 8
 * bytes. The containers passed to End keep their head address in their own first 8 bytes; for
 * std.qk that slot is written by AllocateHead, so it must run before an end iterator is made.
 * Allocator, comparator and list views of a container are its own address cast to another type, so
 * the helpers share no state beyond the memory passed in. Many overloads only return their
 * argument or do nothing, which keeps call sites uniform across element types.
 */
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	/// <summary>
	/// Placement form: no memory is allocated, the size and tag are ignored, and the caller's
	/// address is returned for construction in place.
	/// </summary>
	internal static void* @new(ulong size, void* where, bt.__clr_placement_new_t tag)
	{
		return where;
	}

	/// <summary>
	/// Pairs with the placement new above and frees nothing, since that form never allocated.
	/// </summary>
	internal static void delete(void* pointer, void* where, bt.__clr_placement_new_t tag)
	{
	}

	internal static void* @new(ulong _Size, void* _Where)
	{
		return _Where;
	}

	internal static long LongLongMax()
	{
		return long.MaxValue;
	}

	internal static void DestroyExceptionPtr(std.exception_ptr* self)
	{
		__ExceptionPtrDestroy((void*)self);
	}

	internal static std.exception_ptr* Assign(std.exception_ptr* self, std.exception_ptr* _Rhs)
	{
		__ExceptionPtrCopy((void*)self, (void*)_Rhs);
		// Returning self lets assignments chain, as an assignment operator would.
		return self;
	}

	internal static void* AllocateDefault(ulong _Bytes)
	{
		// Goes straight to @new with no 4096-byte threshold, unlike AllocateBytes and the Allocate
		// overloads.
		return @new(_Bytes);
	}

	internal static void OrphanAll(std._Container_base0* self)
	{
	}

	internal static void SwapProxyAndIterators(std._Container_base0* self, std._Container_base0* right)
	{
	}

	internal static void AllocProxy(std._Container_base0* self, std._Fake_allocator* allocator)
	{
	}

	/// <summary>
	/// Copies only the first 8 bytes of _Right, the node address that these helpers treat as an
	/// iterator's whole state.
	/// </summary>
	internal static std._Iterator_base12* Assign(std._Iterator_base12* self, std._Iterator_base12* _Right)
	{
		*(long*)self = *(long*)_Right;
		return self;
	}

	internal static std._Fake_proxy_ptr_impl* ConstructFakeProxy(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container)
	{
		return self;
	}

	internal static void ReleaseFakeProxy(std._Fake_proxy_ptr_impl* self)
	{
	}

	internal static sbyte* NameText(Imf.Name* name)
	{
		// Name text begins at offset zero, so the Name pointer is already the C string pointer.
		return (sbyte*)name;
	}

	internal static std.hl* Assign(std.hl* self, std.hl* right)
	{
		// Copies nothing: self keeps its bytes and is returned for chaining.
		return self;
	}

	internal static Imf.Header.ConstIterator* IncrementIterator(Imf.Header.ConstIterator* it)
	{
		// The advance is done by irf on the same memory viewed as std.hw; the iterator is updated
		// in place and returned.
		irf((std.hw*)it);
		return it;
	}

	internal static sbyte* IteratorName(Imf.Header.ConstIterator* it)
	{
		// The first 8 bytes hold a node address, and the name starts 32 bytes into that node.
		// Example: a node at 0x1000 gives a name at 0x1020.
		return (sbyte*)(*(long*)it + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(Imf.Header.ConstIterator* x, Imf.Header.ConstIterator* y)
	{
		// Equal exactly when both hold the same node address; nothing past the first 8 bytes is
		// compared.
		return *(long*)x == *(long*)y;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsDiffer(Imf.Header.ConstIterator* x, Imf.Header.ConstIterator* y)
	{
		return *(long*)x != *(long*)y;
	}

	internal static void* DeletingDestructor(Imf.Header* header, uint flags)
	{
		// jvw runs first, before the memory can be released.
		jvw(header);
		// Bit 0 of flags selects whether the 16 bytes are also freed; with flags 0 only jvw runs
		// and the storage stays with the caller. The pointer is returned in both cases.
		if ((flags & 1u) != 0u)
		{
			delete((void*)header, 16ul);
		}
		return (void*)header;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.hn* it, std.hn* _Right)
	{
		return *(long*)it == *(long*)_Right;
	}

	internal static std.hn* IncrementIterator(std.hn* it)
	{
		irf((std.hw*)it);
		return it;
	}

	internal static std.hv* IteratorValue(std.hn* it)
	{
		// Same 32-byte offset from the node as IteratorName for header iterators.
		return (std.hv*)(*(long*)it + 32L);
	}

	internal static void DestroyPair(std.jg* pair)
	{
	}

	internal static void DestroyStringVal(std.jk* value)
	{
	}

	internal static std.hv* AddressOf(std.hv* _Val)
	{
		return _Val;
	}

	internal static std.hv* IteratorValuePointer(std.hn* it)
	{
		// Identical to IteratorValue: both yield the node address plus 32.
		return (std.hv*)(*(long*)it + 32L);
	}

	internal static std.js* GetAllocator(std.hb* text)
	{
		// The allocator view is the text object's own address, so no field lookup is needed.
		return (std.js*)text;
	}

	internal static std.js* GetAllocatorConst(std.hb* text)
	{
		return (std.js*)text;
	}

	internal static void DestroyBuffer(std.jk._Bxty* buffer)
	{
	}

	internal static std.js* CopyConstruct(std.js* self, std.js* _Al)
	{
		return self;
	}

	internal static sbyte* Allocate(std.js* allocator, ulong _Count)
	{
		void* memory;
		// Requests of 4096 bytes or more go through ith, smaller non-zero ones through @new, and
		// zero returns null without calling either. Example: 4096 goes to ith, 4095 to @new, 0
		// gives null.
		if (_Count >= 4096ul)
		{
			memory = ith(_Count);
		}
		else if (_Count != 0ul)
		{
			memory = @new(_Count);
		}
		else
		{
			memory = null;
		}
		return (sbyte*)memory;
	}

	internal static ulong* Max(ulong* _Left, ulong* _Right)
	{
		// Ties return _Left: with both values 5, the left pointer comes back.
		return *_Left >= *_Right ? _Left : _Right;
	}

	internal static std.js* Assign(std.js* self, std.js* right)
	{
		return self;
	}

	internal static std.js* GetFirst(std.jg* pair)
	{
		return (std.js*)pair;
	}

	internal static std.js* GetFirstConst(std.jg* pair)
	{
		return (std.js*)pair;
	}

	internal static void SwapProxyAndIterators(std.hb* self, std.hb* _Right)
	{
	}

	internal static void OrphanAll(std.jk* value)
	{
	}

	internal static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	internal static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, ulong _Count)
	{
		// memmove keeps the copy correct when the ranges overlap; _Count is also the byte count
		// because each element is one byte.
		memmove((void*)_First1, (void*)_First2, _Count);
		return _First1;
	}

	internal static sbyte** Max(sbyte** _Left, sbyte** _Right)
	{
		// Compares the stored addresses as unsigned numbers, not the characters they point at.
		return (ulong)*_Left >= (ulong)*_Right ? _Left : _Right;
	}

	internal static sbyte* Unfancy(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal static ulong* Min(ulong* _Left, ulong* _Right)
	{
		// Ties return _Left, as in Max, because the test is _Right >= _Left.
		return *_Right >= *_Left ? _Left : _Right;
	}

	internal static std.js* Forward(std.js* _Arg)
	{
		return _Arg;
	}

	internal static std.hv* Move(std.hv* _Val)
	{
		return _Val;
	}

	internal static void DestroyInPlace(sbyte** _Obj)
	{
	}

	/// <summary>
	/// Copies the pointer value itself, not the characters it points at.
	/// </summary>
	internal static void ConstructInPlace(sbyte** _Obj, sbyte** value)
	{
		*_Obj = *value;
	}

	internal static ulong GetSizeOfElements(ulong _Count)
	{
		// One byte per element, so the count is already the byte size and no overflow check is
		// needed.
		return _Count;
	}

	internal static void* AllocateBytes(ulong _Bytes)
	{
		// Same routing as Allocate(std.js*, ...): 4096 or more through ith, 1 to 4095 through
		// @new, zero returns null.
		if (_Bytes >= 4096ul)
		{
			return ith(_Bytes);
		}
		if (_Bytes != 0ul)
		{
			return @new(_Bytes);
		}
		return null;
	}

	internal static std.jk* AddressOf(std.jk* _Val)
	{
		return _Val;
	}

	internal static std.jk* Move(std.jk* _Val)
	{
		return _Val;
	}

	internal static std.jr* Assign(std.jr* self, std.jr* right)
	{
		return self;
	}

	internal static ulong MaxSize(std.hb* text)
	{
		// This bound is long.MaxValue, smaller than the ulong.MaxValue reported by the allocator
		// overload below.
		return 9223372036854775807ul;
	}

	internal static ulong MaxSize(std.js* allocator)
	{
		return ulong.MaxValue;
	}

	internal static std.js* Move(std.js* _Arg)
	{
		return _Arg;
	}

	internal static void Construct(sbyte** _Obj, sbyte** value)
	{
		*_Obj = *value;
	}

	internal static sbyte** AddressOf(sbyte** _Val)
	{
		return _Val;
	}

	internal static void* Voidify(sbyte** _It)
	{
		return (void*)_It;
	}

	internal static sbyte** Forward(sbyte** _Arg)
	{
		return _Arg;
	}

	internal static std.js* ForwardReference(std.js* _Arg)
	{
		return _Arg;
	}

	internal static sbyte** Move(sbyte** _Arg)
	{
		return _Arg;
	}

	internal static void* @new(ulong size, void* where, da.__clr_placement_new_t tag)
	{
		return where;
	}

	internal static float exp(float _Xx)
	{
		// Single-precision call; the value is not widened to double.
		return expf(_Xx);
	}

	internal static float log(float _Xx)
	{
		return logf(_Xx);
	}

	internal static half* AddressOf(half* value)
	{
		return value;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFinite(half* value)
	{
		// A half keeps its exponent in bits 10 to 14, and all five set means infinity or NaN.
		// Example: 1.0 is 0x3C00, masked 0x3C00 < 0x7C00, so finite; infinity 0x7C00 and negative
		// infinity 0xFC00 both mask to 0x7C00 and fail.
		return (*(ushort*)value & 0x7C00) < 0x7C00;
	}

	internal static ushort GetBits(half* value)
	{
		// Reads the raw 16-bit pattern with no conversion to float.
		return *(ushort*)value;
	}

	internal static void SetBits(half* value, ushort bits)
	{
		*(ushort*)value = bits;
	}

	internal static void DestroyPair(std.jf* pair)
	{
	}

	internal static void DestroyStringVal(std.jj* value)
	{
	}

	internal static void DestroyBuffer(std.jj._Bxty* buffer)
	{
	}

	internal static int Eof()
	{
		// -1 is the end marker that NotEof and ToIntType below keep apart from real characters.
		return -1;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IntTypesEqual(int* _Left, int* _Right)
	{
		return *_Left == *_Right;
	}

	internal static std.jr* GetAllocator(std.hc* text)
	{
		return (std.jr*)text;
	}

	internal static std.jr* GetAllocatorConst(std.hc* text)
	{
		return (std.jr*)text;
	}

	internal static void OrphanAll(std.jj* value)
	{
	}

	internal static std.jr* CopyConstruct(std.jr* self, std.jr* _Al)
	{
		return self;
	}

	/// <summary>
	/// Copies one 16-bit unit as raw bits.
	/// </summary>
	internal static void AssignChar(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	internal static std.jr* GetFirst(std.jf* pair)
	{
		return (std.jr*)pair;
	}

	internal static std.jr* GetFirstConst(std.jf* pair)
	{
		return (std.jr*)pair;
	}

	internal static void SwapProxyAndIterators(std.hc* self, std.hc* _Right)
	{
	}

	internal static char* MoveChars(char* _First1, char* _First2, ulong _Count)
	{
		// A C# char is two bytes, so the element count is doubled to get the byte count;
		// overlapping ranges are handled by memmove.
		memmove((void*)_First1, (void*)_First2, _Count * 2ul);
		return _First1;
	}

	/// <summary>
	/// Stores the character in the tag's first byte and returns the tag.
	/// </summary>
	internal static std.pl* InitTag(std.pl* tag, sbyte _Ch)
	{
		*(sbyte*)tag = _Ch;
		return tag;
	}

	internal static void DestroyInPlace(char** _Obj)
	{
	}

	internal static std.jr* Forward(std.jr* _Arg)
	{
		return _Arg;
	}

	internal static std.jj* AddressOf(std.jj* _Val)
	{
		return _Val;
	}

	internal static void ConstructInPlace(char** _Obj, char** value)
	{
		*_Obj = *value;
	}

	internal static char* Unfancy(char* _Ptr)
	{
		return _Ptr;
	}

	internal static std.jj* Move(std.jj* _Val)
	{
		return _Val;
	}

	internal static std.pl* InitTagFromChar(std.pl* tag, sbyte _Ch)
	{
		*(sbyte*)tag = _Ch;
		return tag;
	}

	internal static ulong MaxSize(std.hc* text)
	{
		// One less than the std.hb bound, so the two text kinds report different limits.
		return 9223372036854775806ul;
	}

	internal static char* Allocate(std.jr* allocator, ulong _Count)
	{
		// Counts above long.MaxValue go to iox before doubling, because count × 2 would wrap: 2^63
		// × 2 is 0 in 64 bits.
		if (_Count > 9223372036854775807ul)
		{
			iox();
		}
		ulong bytes = _Count * 2ul;
		void* memory;
		// Routing is by byte size, so 2048 chars (4096 bytes) already go through ith; zero chars
		// returns null.
		if (bytes >= 4096ul)
		{
			memory = ith(bytes);
		}
		else if (bytes != 0ul)
		{
			memory = @new(bytes);
		}
		else
		{
			memory = null;
		}
		return (char*)memory;
	}

	internal static ulong MaxSize(std.jr* allocator)
	{
		return 9223372036854775807ul;
	}

	internal static void Construct(char** _Obj, char** value)
	{
		*_Obj = *value;
	}

	internal static std.jr* Move(std.jr* _Arg)
	{
		return _Arg;
	}

	internal static char** AddressOf(char** _Val)
	{
		return _Val;
	}

	internal static void* Voidify(char** _It)
	{
		return (void*)_It;
	}

	internal static char** Forward(char** _Arg)
	{
		return _Arg;
	}

	internal static ulong GetSizeOfWideElements(ulong _Count)
	{
		// Same guard as Allocate(std.jr*, ...), so the doubled size cannot wrap.
		if (_Count > 9223372036854775807ul)
		{
			iox();
		}
		return _Count * 2ul;
	}

	internal static char** Move(char** _Arg)
	{
		return _Arg;
	}

	internal static void* @new(ulong size, void* where, bw.__clr_placement_new_t tag)
	{
		return where;
	}

	internal static void Adopt(std._Iterator_base0* it, void* parent)
	{
	}

	internal static void DestroyException(Iex.ArgExc* exception)
	{
		// Teardown goes through mix on the base-exception view of the same pointer.
		mix((Iex.BaseExc*)exception);
	}

	internal static void ReleaseTree(std.qh* tree)
	{
		// One address is passed as both list and allocator because those views share the tree's
		// address, as GetScary and GetAllocator show.
		iyu((std.qn*)tree, (std.qp*)tree);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsDiffer(std.qi* it, std.qi* _Right)
	{
		return *(long*)it != *(long*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.qi* it, std.qi* _Right)
	{
		return *(long*)it == *(long*)_Right;
	}

	internal static std.qj* IteratorValue(std.qi* it)
	{
		// The value sits 32 bytes into the node, as with the header iterator nodes.
		return (std.qj*)(*(long*)it + 32L);
	}

	/// <summary>
	/// The end iterator is the tree's head: the tree's first 8 bytes, which AllocateHead stores,
	/// are copied into result.
	/// </summary>
	internal static std.ql* End(std.qk* tree, std.ql* result)
	{
		*(long*)result = *(long*)tree;
		return result;
	}

	internal static void ReleaseTree(std.qk* tree)
	{
		iyu((std.qn*)tree, (std.qp*)tree);
	}

	/// <summary>
	/// Stores only the node address; list is not recorded, so the iterator keeps no link to its
	/// container.
	/// </summary>
	internal static std.ql* ConstructIterator(std.ql* it, std.qm* node, std.qn* list)
	{
		*(long*)it = (long)node;
		return it;
	}

	internal static std.qi* ConstructIterator(std.qi* it, std.qm* node, std.qn* list)
	{
		*(long*)it = (long)node;
		return it;
	}

	internal static sbyte* AddressOf(sbyte* _Val)
	{
		return _Val;
	}

	internal static std.qj* AddressOf(std.qj* _Val)
	{
		return _Val;
	}

	internal static std.qj* IteratorValuePointer(std.qi* it)
	{
		return (std.qj*)(*(long*)it + 32L);
	}

	internal static std.qd* ConstructIterator(std.qd* it, std.qm* _Pnode, std.qn* _Plist)
	{
		*(long*)it = (long)_Pnode;
		return it;
	}

	internal static std.qn* GetScary(std.qk* tree)
	{
		return (std.qn*)tree;
	}

	internal static std.qp* GetAllocator(std.qk* tree)
	{
		return (std.qp*)tree;
	}

	internal static int NotEof(int* _Meta)
	{
		int meta = *_Meta;
		// Maps the end marker -1 to 0 and leaves every other value unchanged, so the result is
		// never -1.
		return meta == -1 ? 0 : meta;
	}

	internal static int ToIntType(sbyte* _Ch)
	{
		// Widening through byte avoids sign extension: sbyte -1 becomes 255, not the -1 end
		// marker.
		return (byte)*_Ch;
	}

	internal static sbyte ToCharType(int* _Meta)
	{
		// Keeps only the low 8 bits: 255 and -1 both become -1.
		return (sbyte)*_Meta;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CharsEqual(sbyte* _Left, sbyte* _Right)
	{
		return *_Left == *_Right;
	}

	internal static std.qp* GetAllocator(std.qq* pair)
	{
		return (std.qp*)pair;
	}

	/// <summary>
	/// Writes the head node from izc into the tree's first 8 bytes; End reads that slot, so this
	/// must run before an end iterator is made.
	/// </summary>
	internal static void AllocateHead(std.qk* tree)
	{
		*(long*)tree = (long)izc((std.qp*)tree);
	}

	internal static int TranslateOpenMode(int _Mode)
	{
		// Bit 1 clear starts with 4, bit 2 clear adds 2, bit 8 adds 8, bit 4 adds 16. Example:
		// _Mode 1 starts at 0 and adds 2, giving 2; _Mode 3 gives 0; _Mode 0 gives 4 | 2 = 6.
		int flags = (_Mode & 1) != 0 ? 0 : 4;
		if ((_Mode & 2) == 0)
		{
			flags |= 2;
		}
		if ((_Mode & 8) != 0)
		{
			flags |= 8;
		}
		if ((_Mode & 4) != 0)
		{
			flags |= 16;
		}
		return flags;
	}

	internal static std.js* SelectOnCopy(std.js* allocator)
	{
		return allocator;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsDiffer(std.qd* it, std.qd* _Right)
	{
		return *(long*)it != *(long*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.qd* it, std.qd* _Right)
	{
		return *(long*)it == *(long*)_Right;
	}

	internal static std.qr* ConstructIterator(std.qr* it, std.qm* node, std.qn* list)
	{
		*(long*)it = (long)node;
		return it;
	}

	internal static void OrphanPointer(std.qn* list, std.qm* _Ptr)
	{
	}

	internal static std.hx* AddressOf(std.hx* _Val)
	{
		return _Val;
	}

	internal static sbyte* Move(sbyte* _Val)
	{
		return _Val;
	}

	internal static std.qj* Move(std.qj* _Val)
	{
		return _Val;
	}

	internal static std.qn* AddressOf(std.qn* _Val)
	{
		return _Val;
	}

	internal static std.qd* Unfancy(std.qd* _It)
	{
		return _It;
	}

	internal static void FreeNode(std.qp* _Al, std.qm* _Ptr)
	{
		// 48 matches the node size that Allocate(std.qp*, ...) multiplies by, so the size given to
		// delete agrees with the allocation.
		delete((void*)_Ptr, 48ul);
	}

	internal static void SwapChars(sbyte* _Left, sbyte* _Right)
	{
		sbyte saved = *_Left;
		*_Left = *_Right;
		*_Right = saved;
	}

	internal static std.qn* GetScaryConst(std.qk* tree)
	{
		return (std.qn*)tree;
	}

	internal static Imf.bw.NameCompare* GetComparator(std.qk* tree)
	{
		return (Imf.bw.NameCompare*)tree;
	}

	internal static std.qm* Allocate(std.qp* allocator, ulong _Count)
	{
		// 384307168202282325 is ulong.MaxValue divided by 48, rounded down: the largest count
		// whose 48-byte product fits in 64 bits. Larger counts go to iox.
		if (_Count > 384307168202282325ul)
		{
			iox();
		}
		ulong bytes = _Count * 48ul;
		void* memory;
		// Same routing by byte size: a single 48-byte node goes through @new, 86 or more nodes
		// (4128 bytes) through ith, and zero nodes give null.
		if (bytes >= 4096ul)
		{
			memory = ith(bytes);
		}
		else if (bytes != 0ul)
		{
			memory = @new(bytes);
		}
		else
		{
			memory = null;
		}
		return (std.qm*)memory;
	}

	internal static Imf.bw.NameCompare* GetComparator(std.qt* pair)
	{
		return (Imf.bw.NameCompare*)pair;
	}

	internal static sbyte** ForwardReference(sbyte** _Arg)
	{
		return _Arg;
	}

	internal static std.qj* Forward(std.qj* _Arg)
	{
		return _Arg;
	}

	internal static sbyte** ExtractKey(std.qj* _Val)
	{
		// The key is the value's first field, so the value address is the key address.
		return (sbyte**)_Val;
	}

	internal static void DeallocateNode(std.qp* _Al, std.qm* _Ptr)
	{
		delete((void*)_Ptr, 48ul);
	}

	internal static void DestroyRange(std.qd* _First, std.qd* _Last)
	{
	}

	internal static Imf.bw.NameCompare* Forward(Imf.bw.NameCompare* _Arg)
	{
		return _Arg;
	}

	internal static std._Zero_then_variadic_args_t* Forward(std._Zero_then_variadic_args_t* _Arg)
	{
		return _Arg;
	}

	internal static void ConstructInPlace(std.qm** _Obj, std.qm** value)
	{
		*_Obj = *value;
	}

	internal static std.qm* Exchange(std.qm** _Val, std.qm** _New_val)
	{
		// The old pointer is returned after the new one is stored, so the caller can still release
		// the old node.
		std.qm* old = *_Val;
		*_Val = *_New_val;
		return old;
	}

	internal static std.qj* ForwardReference(std.qj* _Val)
	{
		return _Val;
	}

	internal static void DestroyValue(std.qp* allocator, std.qj* _Ptr)
	{
	}

	internal static sbyte* Forward(sbyte* _Arg)
	{
		return _Arg;
	}

	internal static std.qn* Move(std.qn* _Val)
	{
		return _Val;
	}

	internal static ulong GetSizeOfTreeNodes(ulong _Count)
	{
		// Same bound as Allocate(std.qp*, ...), so the returned byte count cannot wrap.
		if (_Count > 384307168202282325ul)
		{
			iox();
		}
		return _Count * 48ul;
	}

	internal static void ReleaseTreeStorage(std.qy* storage)
	{
		jan((std.qz*)storage);
	}

	internal static sbyte** GetKey(std.qj* _Val)
	{
		return (sbyte**)_Val;
	}

	internal static std.qp* SelectOnCopy(std.qp* allocator)
	{
		return allocator;
	}

	internal static void ReleaseTreeStorage(std.rb* storage)
	{
		jan((std.qz*)storage);
	}

	internal static ulong MaxSize(std.qk* tree)
	{
		// Matches the allocator's node bound of ulong.MaxValue / 48.
		return 384307168202282325ul;
	}

	internal static std.qp* GetAllocatorConst(std.qk* tree)
	{
		return (std.qp*)tree;
	}

	internal static ulong MaxSize(std.qp* allocator)
	{
		return 384307168202282325ul;
	}

	internal static std.qp* GetAllocatorConst(std.qq* pair)
	{
		return (std.qp*)pair;
	}

	internal static std.qj* Unfancy(std.qj* _Arg)
	{
		return _Arg;
	}

	internal static std.ql* Forward(std.ql* _Arg)
	{
		return _Arg;
	}

	internal static bool* Forward(bool* _Arg)
	{
		return _Arg;
	}

	internal static std.qm** Forward(std.qm** _Arg)
	{
		return _Arg;
	}

	internal static void DestroyInPlace(std.qm** _Obj)
	{
	}

	internal static std.qm** AddressOf(std.qm** _Val)
	{
		return _Val;
	}

	internal static void* Voidify(std.qm** _It)
	{
		return (void*)_It;
	}

	internal static std.qm** Move(std.qm** _Arg)
	{
		return _Arg;
	}

	internal static std.qm* Exchange(std.qm** _Val, void** _New_val)
	{
		// Same as the typed Exchange, with the new value read through an untyped pointer.
		std.qm* old = *_Val;
		*_Val = (std.qm*)*_New_val;
		return old;
	}

	internal static bool* Move(bool* _Arg)
	{
		return _Arg;
	}

	internal static void Construct(std.qm** _Obj, std.qm** value)
	{
		*_Obj = *value;
	}

	internal static std.qm** ForwardReference(std.qm** _Arg)
	{
		return _Arg;
	}

	internal static void* Voidify(std.qj* _It)
	{
		return (void*)_It;
	}

	internal static void* @new(ulong size, void* where, cz.__clr_placement_new_t tag)
	{
		return where;
	}

	internal static void delete(void* pointer, void* where, cz.__clr_placement_new_t tag)
	{
	}

	internal static void DestroyException(Iex.InputExc* exception)
	{
		mix((Iex.BaseExc*)exception);
	}

	internal static Imf.ChannelList.ConstIterator* IncrementIterator(Imf.ChannelList.ConstIterator* it)
	{
		jcs((std.ro*)it);
		return it;
	}

	internal static Imf.Channel* IteratorChannel(Imf.ChannelList.ConstIterator* it)
	{
		// The channel sits 60 bytes into the node: the name at offset 28 (see IteratorName) plus
		// the 32 bytes that ConstructName fills.
		return (Imf.Channel*)(*(long*)it + 60L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(Imf.ChannelList.ConstIterator* x, Imf.ChannelList.ConstIterator* y)
	{
		return *(long*)x == *(long*)y;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsDiffer(Imf.ChannelList.ConstIterator* x, Imf.ChannelList.ConstIterator* y)
	{
		return *(long*)x != *(long*)y;
	}

	internal static int DivP(int x, int y)
	{
		// The quotient is chosen so that ModP gives a remainder from 0 to |y| - 1 instead of a
		// negative one. For x >= 0, plain truncation already does this; y = 0 raises
		// DivideByZeroException.
		if (x >= 0)
		{
			return x / y;
		}
		if (y >= 0)
		{
			// x < 0 and y > 0 rounds down. Example: x = -7, y = 2 gives -((2 + 7 - 1) / 2) = -4,
			// and ModP gives -7 + 8 = 1.
			return -((y - x - 1) / y);
		}
		// x < 0 and y < 0 rounds up. Example: x = -7, y = -2 gives -((-1 + 7 + 2) / -2) = 4, and
		// ModP gives -7 + 8 = 1.
		return -((-1 - x - y) / y);
	}

	internal static int ModP(int x, int y)
	{
		// Example: ModP(-6, 4) uses DivP = -((4 + 6 - 1) / 4) = -2, so -6 - (-2 × 4) = 2.
		return x - DivP(x, y) * y;
	}

	internal static int ShiftAndRound(int x, int shift)
	{
		// Divides by 2^shift with round-half-to-even. After doubling, the constant 2^shift - 1 is
		// just under half of the divisor 2^(shift + 1), and lowBit (the lowest kept bit) tips
		// exact halves toward even. x must fit in half the int range because it is doubled first.
		x <<= 1;
		int rounding = (1 << shift) - 1;
		shift += 1;
		int lowBit = (x >> shift) & 1;
		// Example: x = 6, shift = 2 (1.5): (1 + 3 + 12) >> 3 = 2. For x = 10 (2.5), lowBit is 0
		// and (0 + 3 + 20) >> 3 = 2.
		return (lowBit + rounding + x) >> shift;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IteratorsEqual(std.rm* it, std.rm* _Right)
	{
		return *(long*)it == *(long*)_Right;
	}

	internal static std.rm* IncrementIterator(std.rm* it)
	{
		jcs((std.ro*)it);
		return it;
	}

	internal static std.rn* IteratorValue(std.rm* it)
	{
		// Channel-list nodes keep their value 28 bytes in, not 32 as in the node types above.
		return (std.rn*)(*(long*)it + 28L);
	}

	internal static std.rn* AddressOf(std.rn* _Val)
	{
		return _Val;
	}

	internal static std.rn* IteratorValuePointer(std.rm* it)
	{
		return (std.rn*)(*(long*)it + 28L);
	}

	internal static int* Min(int* _Left, int* _Right)
	{
		return *_Right >= *_Left ? _Left : _Right;
	}

	internal static std.rn* Move(std.rn* _Val)
	{
		return _Val;
	}

	internal static Imath.ki* AddressOf(Imath.ki* value)
	{
		return value;
	}

	internal static void* @new(ulong size, void* where, co.__clr_placement_new_t tag)
	{
		return where;
	}

	internal static void DestroyException(Iex.TypeExc* exception)
	{
		mix((Iex.BaseExc*)exception);
	}

	internal static void* @new(ulong size, void* where, ae.__clr_placement_new_t tag)
	{
		return where;
	}

	/// <summary>
	/// Copies at most 31 bytes of text. Longer text is cut off, and byte 31 always holds a
	/// terminating zero.
	/// </summary>
	internal static Imf.Name* ConstructName(Imf.Name* name, sbyte* text)
	{
		// strncpy zero-fills the remaining bytes up to 31 when text is shorter, so no leftover
		// bytes stay in the name.
		strncpy((sbyte*)name, text, 31ul);
		((sbyte*)name)[31] = 0;
		return name;
	}

	internal static Imf.ChannelList.Iterator* IncrementIterator(Imf.ChannelList.Iterator* it)
	{
		jcs((std.ro*)it);
		return it;
	}

	internal static sbyte* IteratorName(Imf.ChannelList.Iterator* it)
	{
		return (sbyte*)(*(long*)it + 28L);
	}

	internal static sbyte* IteratorName(Imf.ChannelList.ConstIterator* it)
	{
		return (sbyte*)(*(long*)it + 28L);
	}

	internal static std.rl* IncrementIterator(std.rl* it)
	{
		jcs((std.ro*)it);
		return it;
	}

	internal static std.rn* IteratorValue(std.rl* it)
	{
		return (std.rn*)(*(long*)it + 28L);
	}

	/// <summary>
	/// Stores jfr's node address as the iterator's only field; the caller supplies the iterator
	/// storage.
	/// </summary>
	internal static std.rm* Find(std.st* map, std.rm* result, Imf.Name* _Keyval)
	{
		*(long*)result = (long)jfr(map, _Keyval);
		return result;
	}

	internal static std.rl* Find(std.st* map, std.rl* result, Imf.Name* _Keyval)
	{
		*(long*)result = (long)jfr(map, _Keyval);
		return result;
	}

	/// <summary>
	/// As with the tree End above, the map's first 8 bytes are its head and become the end
	/// iterator.
	/// </summary>
	internal static std.rm* End(std.st* map, std.rm* result)
	{
		*(long*)result = *(long*)map;
		return result;
	}

	internal static std.rl* End(std.st* map, std.rl* result)
	{
		*(long*)result = *(long*)map;
		return result;
	}

	internal static std.rm* ConstructIterator(std.rm* it, std.rs* node, std.rr* list)
	{
		*(long*)it = (long)node;
		return it;
	}

	internal static std.rl* ConstructIterator(std.rl* it, std.rs* node, std.rr* list)
	{
		*(long*)it = (long)node;
		return it;
	}

	internal static std.rn* Forward(std.rn* _Val)
	{
		return _Val;
	}

	internal static void OrphanPointer(std.su* list, std.sv* _Ptr)
	{
	}

	internal static std.su* GetFirst(std.sr* pair)
	{
		return (std.su*)pair;
	}

	internal static std.sw* GetSecond(std.sr* pair)
	{
		return (std.sw*)pair;
	}

	internal static std.rn* IteratorValuePointer(std.rl* it)
	{
		return (std.rn*)(*(long*)it + 28L);
	}

	internal static std.ro* ConstructIterator(std.ro* it, std.rs* _Pnode, std.rr* _Plist)
	{
		*(long*)it = (long)_Pnode;
		return it;
	}

	internal static std.rr* GetScary(std.st* map)
	{
		return (std.rr*)map;
	}

	internal static std.rr* GetScaryConst(std.st* map)
	{
		return (std.rr*)map;
	}

	internal static std.sw* GetFirst(std.sx* pair)
	{
		return (std.sw*)pair;
	}

	internal static Imf.Name* Forward(Imf.Name* _Arg)
	{
		return _Arg;
	}

	internal static ulong ConvertSize(ulong _Len)
	{
		return _Len;
	}

	internal static std.rn* ForwardReference(std.rn* _Val)
	{
		return _Val;
	}

	internal static std.su* AddressOf(std.su* _Val)
	{
		return _Val;
	}

	internal static std.rr* AddressOf(std.rr* _Val)
	{
		return _Val;
	}

	internal static std.rr* Move(std.rr* _Val)
	{
		return _Val;
	}

	internal static std.hb* AddressOf(std.hb* _Val)
	{
		return _Val;
	}

	internal static std.tb* ConstructIterator(std.tb* it, std.sv* node, std.su* list)
	{
		*(long*)it = (long)node;
		return it;
	}

	internal static void ReleaseNodeHolder(std.tc* holder)
	{
		jgn((std.te*)holder);
	}

	internal static std.tf* ConstructIterator(std.tf* it, std.sv* _Pnode, std.su* _Plist)
	{
		*(long*)it = (long)_Pnode;
		return it;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CompareNames(std.tg* comparer, Imf.Name* _Left, Imf.Name* _Right)
	{
		// The comparator's own state is unused; ordering is decided by jdu on the two names alone.
		return jdu(_Left, _Right);
	}

	internal static std.th* GetAllocator(std.st* map)
	{
		return (std.th*)map;
	}

	internal static std.tg* GetComparator(std.st* map)
	{
		return (std.tg*)map;
	}

	internal static void ReleaseNodeHolder(std.ti* holder)
	{
		jgn((std.te*)holder);
	}

	internal static std.tg* GetFirst(std.tj* pair)
	{
		return (std.tg*)pair;
	}

	internal static std.th* GetFirst(std.tk* pair)
	{
		return (std.th*)pair;
	}

	internal static ulong MaxSize(std.st* map)
	{
		// Fixed bound, equal to the one MaxSize(std.th*) returns.
		return 230584300921369395ul;
	}

	internal static std.th* GetAllocatorConst(std.st* map)
	{
		return (std.th*)map;
	}

	internal static ulong MaxSize(std.th* allocator)
	{
		return 230584300921369395ul;
	}

	internal static std.th* GetFirstConst(std.tk* pair)
	{
		return (std.th*)pair;
	}

	internal static sbyte* ForwardReference(sbyte* _Val)
	{
		return _Val;
	}

	internal static std.sv* Exchange(std.sv** _Val, std.sv** _New_val)
	{
		std.sv* old = *_Val;
		*_Val = *_New_val;
		return old;
	}

	internal static Imf.Name* Move(Imf.Name* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Holds only the key address; the name is not copied, so the key must outlive this object.
	/// </summary>
	internal static std.to* ConstructTempKey(std.to* self, Imf.Name* key)
	{
		*(long*)self = (long)key;
		return self;
	}

	internal static std.hl* AddressOf(std.hl* value)
	{
		return value;
	}

	internal static Imf.Name* ExtractKey(std.rn* _Val)
	{
		// The name is the value's first field, so the value address is the name address.
		return (Imf.Name*)_Val;
	}

	internal static void DestroyInPlace(std.rs** _Obj)
	{
	}

	internal static void DestroyValue(std.th* allocator, std.rn* _Ptr)
	{
	}

	internal static std.rs* Exchange(std.rs** _Val, void** _New_val)
	{
		std.rs* old = *_Val;
		*_Val = (std.rs*)*_New_val;
		return old;
	}

	internal static std.hb* Move(std.hb* _Val)
	{
		return _Val;
	}

	internal static void DestroyStream(std.tt* stream)
	{
		jht((std.tr*)stream);
	}
}
