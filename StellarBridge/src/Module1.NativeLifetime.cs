/*
 * Gives native handle and storage types their construction, copy, move, release and delete steps
 * by reading and writing their leading 4 or 8 bytes through unsafe pointers. Most handles are a
 * single pointer word, and every Move method copies that word and zeroes the source, so a later
 * release or destroy of the source sees 0 and makes no native call. Each Delete method runs a
 * teardown call, the same one its Dispose counterpart uses where one exists, and then frees the
 * object's block at a fixed size only when bit 0 of the flags is set. The band and GPU info
 * allocators first check a count bound through hjp, then share the byte allocators' rule: null for
 * zero bytes, hvp for 4096 bytes or more, and @new below that. Many members are casts, identity
 * returns or empty bodies that keep a call shape without touching memory.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Placement form: nothing is allocated and _Where is returned unchanged.
	/// </summary>
	internal unsafe static void* @new(ulong _Size, void* _Where)
	{
		// _Size is never read; only _Where matters.
		return _Where;
	}

	internal unsafe static void DestroyExceptionPointer(StdLib.exception_ptr* self)
	{
		// self is handed over only as an untyped pointer, so the call sees no field layout.
		__ExceptionPtrDestroy((void*)self);
	}

	internal unsafe static void* AllocateBytes(ulong _Bytes)
	{
		// Calls the one-argument @new overload, not the two-argument placement form above, so this
		// path can allocate.
		return global::Module1.@new(_Bytes);
	}

	/// <summary>
	/// Empty body: self is left untouched, so it is safe to call at any point in a container's
	/// life.
	/// </summary>
	internal unsafe static void ResetContainerBase(StdLib._Container_base0* self)
	{
	}

	/// <summary>
	/// Neither self nor right is read or written.
	/// </summary>
	internal unsafe static void AssignContainerBase(StdLib._Container_base0* self, StdLib._Container_base0* right)
	{
	}

	/// <summary>
	/// Does nothing with either pointer.
	/// </summary>
	internal unsafe static void AssignFakeAllocator(StdLib._Container_base0* self, StdLib._Fake_allocator* allocator)
	{
	}

	/// <summary>
	/// Only the first 8 bytes are copied, so whatever sits past that word in self keeps its old
	/// content.
	/// </summary>
	internal unsafe static StdLib._Iterator_base12* CopyIteratorBase(StdLib._Iterator_base12* self, StdLib._Iterator_base12* _Right)
	{
		*(long*)self = *(long*)_Right;
		return self;
	}

	internal unsafe static StdLib._Fake_proxy_ptr_impl* CreateFakeProxyPointer(StdLib._Fake_proxy_ptr_impl* self, StdLib._Fake_allocator* allocator, StdLib._Container_base0* container)
	{
		// allocator and container are ignored and self is returned unchanged.
		return self;
	}

	internal unsafe static void DestroyFakeProxyPointer(StdLib._Fake_proxy_ptr_impl* self)
	{
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static StdLib.NativeHandle* AssignHandle(StdLib.NativeHandle* self, StdLib.NativeHandle* other)
	{
		// Nothing is copied from other; self comes back as it was.
		return self;
	}

	internal unsafe static Stellar.ErrorCode GetRenderErrorCode(Stellar.Error* self)
	{
		// The error code is the first int of the error object, reinterpreted as the enum with no
		// range check, so a number outside the enum still comes back as that number.
		return (Stellar.ErrorCode)(*(int*)self);
	}

	internal unsafe static void ReleaseNativeString(Stellar.String* self)
	{
		// The first word holds the native character buffer; it is released only when non-null and
		// is always cleared, so a second release does nothing.
		ulong buffer = *(ulong*)self;
		if (buffer != 0)
		{
			global::Module1.mgv((void*)buffer);
		}
		*(long*)self = 0L;
	}

	/// <summary>
	/// Reads the first word without changing it, so the handle keeps whatever it pointed to.
	/// </summary>
	internal unsafe static stlrType_t* GetTypeHandle(Stellar.detail.TypeHandle* self)
	{
		return *(stlrType_t**)self;
	}

	/// <summary>
	/// A zero word makes no call. The word is not cleared here, unlike ReleaseNativeString, so self
	/// still holds the old stored pointer afterwards.
	/// </summary>
	internal unsafe static void ReleaseValuePointer(Stellar.detail.ValuePtr* self)
	{
		ulong storedPointer = *(ulong*)self;
		if (storedPointer != 0)
		{
			// The stored pointer sits 48 bytes past the start of the stlrValue_t, so 48 is
			// subtracted before destroying; e.g. a stored 0x1030 destroys the value at 0x1000.
			global::Module1.stlrValueDestroy((stlrValue_t*)(storedPointer - 48uL));
		}
	}

	/// <summary>
	/// The stored pointer moves with its 48 byte offset intact, and other is zeroed so a later
	/// ReleaseValuePointer or DestroyValuePointer on it sees 0 and skips stlrValueDestroy.
	/// </summary>
	internal unsafe static Stellar.detail.ValuePtr* MoveValuePointer(Stellar.detail.ValuePtr* self, Stellar.detail.ValuePtr* other)
	{
		*(long*)self = *(long*)other;
		*(long*)other = 0L;
		return self;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Stellar.detail.ValuePtr* CopyValuePointer(Stellar.detail.ValuePtr* self, Stellar.detail.ValuePtr* other)
	{
		// The raw stored pointer, still offset by 48, is copied as is; only the call below uses
		// the adjusted address.
		long storedPointer = *(long*)other;
		*(long*)self = storedPointer;
		long valueStart;
		if (storedPointer == 0)
		{
			valueStart = 0L;
		}
		else
		{
			// Null stays null rather than becoming -48; any other stored pointer is moved back 48
			// bytes to the start of the stlrValue_t.
			valueStart = storedPointer - 48L;
		}
		// The copy is made on the shared target but its result is discarded, so self ends up holding
		// the same stored pointer as other, not a pointer to a new value.
		global::Module1.stlrValueCopy((stlrValue_t*)valueStart);
		return self;
	}

	/// <summary>
	/// Only reads self; the stored word is not changed, so the value stays held by this ValuePtr.
	/// </summary>
	internal unsafe static stlrValue_t* GetValuePointerTarget(Stellar.detail.ValuePtr* self)
	{
		ulong storedPointer = *(ulong*)self;
		ulong result;
		if (storedPointer != 0)
		{
			// The stored pointer is 48 bytes past the value start; 0 maps to 0 so a null handle
			// never yields -48.
			result = storedPointer - 48uL;
		}
		else
		{
			result = 0uL;
		}
		return (stlrValue_t*)result;
	}

	/// <summary>
	/// Same steps as ReleaseValuePointer. The word is left in place, so a ValuePtr should reach one
	/// of these two at most once unless a move zeroed it in between.
	/// </summary>
	internal unsafe static void DestroyValuePointer(Stellar.detail.ValuePtr* self)
	{
		ulong storedPointer = *(ulong*)self;
		if (storedPointer != 0)
		{
			global::Module1.stlrValueDestroy((stlrValue_t*)(storedPointer - 48uL));
		}
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Stellar.SpectralData* AssignSpectralDistribution(Stellar.SpectralData* self, Stellar.SpectralData* other)
	{
		// Both objects are reinterpreted as StdLr and self is returned after hpd, allowing chained
		// assignment.
		global::Module1.hpd((StdLib.StdLr*)self, (StdLib.StdLr*)other);
		return self;
	}

	internal unsafe static Stellar.TextureRef* ResetTextureReference(Stellar.TextureRef* self)
	{
		*(int*)self = -1;
		return self;
	}

	/// <summary>
	/// Uses the same hlv teardown as DeleteUnmanagedSpectrum and DisposeUnmanagedSpectrum, with no
	/// block freed.
	/// </summary>
	internal unsafe static void DestroyUnitSpectrum(Stellar.UnitSpectrum* self)
	{
		global::Module1.hlv((Stellar.Spectrum*)self);
	}

	/// <summary>
	/// Same move rule as the other handles: other is zeroed so DestroyRenderValue on it then skips
	/// stlrValueDestroy.
	/// </summary>
	internal unsafe static Stellar.Value* MoveRenderValue(Stellar.Value* self, Stellar.Value* other)
	{
		*(long*)self = *(long*)other;
		*(long*)other = 0L;
		return self;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static Stellar.Value* CopyRenderValue(Stellar.Value* self, Stellar.Value* other)
	{
		*(long*)self = (long)global::Module1.stlrValueCopy(*(stlrValue_t**)other);
		return self;
	}

	internal unsafe static void DestroyRenderValue(Stellar.Value* self)
	{
		// The word is read but not cleared after the destroy.
		ulong value = *(ulong*)self;
		if (value != 0)
		{
			// No offset here: a Value stores the stlrValue_t address directly.
			global::Module1.stlrValueDestroy((stlrValue_t*)value);
		}
	}

	internal unsafe static void ReleaseRenderStorage(Stellar.Storage* self)
	{
		// Storage is cleared only after it is released; an empty storage is left untouched.
		ulong storage = *(ulong*)self;
		if (storage != 0)
		{
			global::Module1.hml(storage);
			*(long*)self = 0L;
		}
	}

	/// <summary>
	/// other is zeroed, so a release or destroy on it afterwards sees 0 and skips hml.
	/// </summary>
	internal unsafe static Stellar.Storage* MoveRenderStorage(Stellar.Storage* self, Stellar.Storage* other)
	{
		*(long*)self = *(long*)other;
		*(long*)other = 0L;
		return self;
	}

	/// <summary>
	/// Same steps as ReleaseRenderStorage, so calling it after a release or a move sees 0 and does
	/// nothing.
	/// </summary>
	internal unsafe static void DestroyRenderStorage(Stellar.Storage* self)
	{
		ulong storage = *(ulong*)self;
		if (storage != 0)
		{
			global::Module1.hml(storage);
			*(long*)self = 0L;
		}
	}

	/// <summary>
	/// Earlier bits in self are replaced, not kept. For example, flags 1 and 4 leave 5 in self.
	/// </summary>
	internal unsafe static Stellar.RendererFlags* CombineRendererFlags(Stellar.RendererFlags* self, Stellar.RendererFlag first, Stellar.RendererFlag second)
	{
		*(int*)self = (int)first | (int)second;
		return self;
	}

	internal unsafe static void DestroyDistributedRendererHandle(Stellar.DistributedRendererHandle* self)
	{
		// The handle is reinterpreted as a RenderConfigHandle before being passed on.
		global::Module1.hnz((Stellar.RenderConfigHandle*)self);
	}

	internal unsafe static string ToManagedString(sbyte* sz)
	{
		// Reads bytes up to the first zero byte; the terminator is not part of the result.
		return new string(sz);
	}

	internal unsafe static StellarDistributedRenderer_Unmanaged* DestroyUnmanagedDistributedRenderer(StellarDistributedRenderer_Unmanaged* self)
	{
		// Uses mgp, whereas the Delete and Dispose methods for the same type use mgq. Returns self
		// for chaining.
		global::Module1.mgp((Stellar.DistributedRenderer*)self);
		return self;
	}

	internal unsafe static Stellar.DistributedRendererHandle* MoveDistributedRendererHandle(Stellar.DistributedRendererHandle* self, Stellar.DistributedRendererHandle* o)
	{
		*(long*)self = *(long*)o;
		*(long*)o = 0L;
		// Moves the first word and zeroes o.
		return self;
	}

	internal unsafe static Stellar.DistributedRenderer* AsDistributedRenderer(Stellar.kc* handle)
	{
		// A pure pointer cast; no conversion or check is made.
		return (Stellar.DistributedRenderer*)handle;
	}

	/// <summary>
	/// Clears every flag bit by writing 0 to the first int.
	/// </summary>
	internal unsafe static Stellar.FlagsHandle* ResetFlagsHandle(Stellar.FlagsHandle* self)
	{
		*(int*)self = 0;
		return self;
	}

	/// <summary>
	/// source is only read, so with source 2 and flag 8 the target holds 10 and the source still
	/// holds 2. If source and target are the same pointer, this acts like AddRendererFlag.
	/// </summary>
	internal unsafe static Stellar.RendererFlags* CombineFlagsInto(Stellar.RendererFlags* source, Stellar.RendererFlags* target, Stellar.RendererFlag flag)
	{
		*(int*)target = *(int*)source | (int)flag;
		return target;
	}

	/// <summary>
	/// Keeps the existing bits; for example 3 with flag 4 becomes 7.
	/// </summary>
	internal unsafe static Stellar.RendererFlags* AddRendererFlag(Stellar.RendererFlags* flags, Stellar.RendererFlag flag)
	{
		*(int*)flags |= (int)flag;
		return flags;
	}

	/// <summary>
	/// Drops every other bit; for example 3 with flag 4 becomes 4.
	/// </summary>
	internal unsafe static Stellar.RendererFlags* SetRendererFlag(Stellar.RendererFlags* flags, Stellar.RendererFlag flag)
	{
		*(int*)flags = (int)flag;
		return flags;
	}

	internal unsafe static void DestroyNativeHandle(StdLib.StdLr* self)
	{
		// Forwards self unchanged to hro.
		global::Module1.hro(self);
	}

	internal unsafe static void AssignStringHandle(Stellar.LuValue* self, sbyte* ptr)
	{
		// Any text already held is released before the new pointer is taken, so the handle owns
		// ptr afterwards.
		ulong buffer = *(ulong*)self;
		if (buffer != 0)
		{
			global::Module1.mgv((void*)buffer);
		}
		*(long*)self = (long)ptr;
	}

	internal unsafe static sbyte* GetStringHandleText(Stellar.LuValue* self)
	{
		// Returns the held pointer without giving it up, so the handle still frees it on release.
		return *(sbyte**)self;
	}

	/// <summary>
	/// other is zeroed, so a ReleaseStringHandle on it afterwards sees 0 and makes no mgv call.
	/// </summary>
	internal unsafe static Stellar.LuValue* MoveStringHandle(Stellar.LuValue* self, Stellar.LuValue* other)
	{
		*(long*)self = *(long*)other;
		*(long*)other = 0L;
		return self;
	}

	/// <summary>
	/// Same release rule as ReleaseNativeString: free when non-null, then always clear.
	/// </summary>
	internal unsafe static void ReleaseStringHandle(Stellar.LuValue* self)
	{
		ulong buffer = *(ulong*)self;
		if (buffer != 0)
		{
			global::Module1.mgv((void*)buffer);
		}
		*(long*)self = 0L;
	}

	/// <summary>
	/// Unlike ReleaseStringHandle, no mgv call is made; only the word is zeroed, so any buffer held
	/// is no longer reachable through this handle.
	/// </summary>
	internal unsafe static Stellar.LuValue* ResetStringHandle(Stellar.LuValue* self)
	{
		*(long*)self = 0L;
		return self;
	}

	internal unsafe static sbyte* GetNativeHandleText(StdLib.StdHc* self)
	{
		// self is reinterpreted before the call and the resulting pointer is returned as is.
		return global::Module1.hru((StdLib.nf*)self);
	}

	/// <summary>
	/// With _Flags 0 only the mgq teardown runs; with 1 or any odd value the 8 byte block is also
	/// freed. self is returned even after a free, so the result must not be dereferenced when bit 0
	/// was set.
	/// </summary>
	internal unsafe static void* DeleteUnmanagedDistributedRenderer(StellarDistributedRenderer_Unmanaged* self, uint _Flags)
	{
		global::Module1.mgq((Stellar.DistributedRenderer*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 8uL);
		}
		return self;
	}

	/// <summary>
	/// Same teardown-then-optional-free pattern, with mgs and an 8 byte block.
	/// </summary>
	internal unsafe static void* DeleteUnmanagedRenderer(StellarRendererUnman* self, uint _Flags)
	{
		global::Module1.mgs((Stellar.Renderer*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 8uL);
		}
		return self;
	}

	/// <summary>
	/// Same pattern, with mgu and an 8 byte block.
	/// </summary>
	internal unsafe static void* DeleteUnmanagedRenderGraph(StellarRenderGraphUnman* self, uint _Flags)
	{
		global::Module1.mgu((Stellar.RenderGraph*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 8uL);
		}
		return self;
	}

	internal unsafe static void* DeleteUnmanagedRenderConfig(StellarRenderConfigUnman* self, uint _Flags)
	{
		// The teardown runs first; the 32 byte block is freed only when bit 0 of _Flags is set.
		global::Module1.hnj((Stellar.FjHandle*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 32uL);
		}
		return self;
	}

	internal unsafe static void* DeleteUnmanagedBufferBindings(StellarBufferBindingsUnman* self, uint _Flags)
	{
		// Teardown always runs; the 88 byte block is freed only when bit 0 is set.
		global::Module1.mgd((Stellar.BufferBindings*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 88uL);
		}
		return self;
	}

	internal unsafe static void* DeleteUnmanagedValue(StellarValueUnman* self, uint _Flags)
	{
		// A null value skips the destroy call, but bit 0 of _Flags still decides whether the 8
		// byte block is freed.
		ulong value = *(ulong*)self;
		if (value != 0)
		{
			global::Module1.stlrValueDestroy((stlrValue_t*)value);
		}
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 8uL);
		}
		return self;
	}

	internal unsafe static void* DeleteUnmanagedSpectrumParameters(StellarSpectrumParamUnman* self, uint _Flags)
	{
		// The 112 byte block is freed only when bit 0 of _Flags is set.
		global::Module1.hnt((Stellar.SpectrumParam*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 112uL);
		}
		return self;
	}

	/// <summary>
	/// The 16 byte block is freed only when bit 0 of _Flags is set, after hlv runs.
	/// </summary>
	internal unsafe static void* DeleteUnmanagedSpectrum(StellarSpectrumUnman* self, uint _Flags)
	{
		global::Module1.hlv((Stellar.Spectrum*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 16uL);
		}
		return self;
	}

	internal unsafe static void* DeleteUnmanagedSharedBuffer(StellarSharedBufferUnman* self, uint _Flags)
	{
		// The 80 byte block is freed only when bit 0 of _Flags is set.
		global::Module1.hqs(self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 80uL);
		}
		return self;
	}

	/// <summary>
	/// Passed to mgt without a cast; the 8 byte block is freed only when bit 0 is set.
	/// </summary>
	internal unsafe static void* DeleteDirectX11Image(Stellar.DirectX11Image* self, uint _Flags)
	{
		global::Module1.mgt(self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 8uL);
		}
		return self;
	}

	internal unsafe static void* DeleteUnmanagedTexture(StellarTextureUnman* self, uint _Flags)
	{
		// The 48 byte block is freed only when bit 0 of _Flags is set.
		global::Module1.mge((Stellar.Texture*)self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 48uL);
		}
		return self;
	}

	internal unsafe static void DestroyNbBase(StdLib.nb* self)
	{
	}

	/// <summary>
	/// Performs the same teardown as DeleteUnmanagedDistributedRenderer with bit 0 clear, so
	/// nothing is freed.
	/// </summary>
	internal unsafe static void DisposeUnmanagedDistributedRenderer(StellarDistributedRenderer_Unmanaged* self)
	{
		global::Module1.mgq((Stellar.DistributedRenderer*)self);
	}

	/// <summary>
	/// Matches DeleteUnmanagedRenderer without the free.
	/// </summary>
	internal unsafe static void DisposeUnmanagedRenderer(StellarRendererUnman* self)
	{
		global::Module1.mgs((Stellar.Renderer*)self);
	}

	/// <summary>
	/// Matches DeleteUnmanagedRenderGraph without the free.
	/// </summary>
	internal unsafe static void DisposeUnmanagedRenderGraph(StellarRenderGraphUnman* self)
	{
		global::Module1.mgu((Stellar.RenderGraph*)self);
	}

	/// <summary>
	/// Matches DeleteUnmanagedRenderConfig without the free.
	/// </summary>
	internal unsafe static void DisposeUnmanagedRenderConfig(StellarRenderConfigUnman* self)
	{
		global::Module1.hnj((Stellar.FjHandle*)self);
	}

	/// <summary>
	/// Matches DeleteUnmanagedBufferBindings without the free.
	/// </summary>
	internal unsafe static void DisposeUnmanagedBufferBindings(StellarBufferBindingsUnman* self)
	{
		global::Module1.mgd((Stellar.BufferBindings*)self);
	}

	/// <summary>
	/// Matches DeleteUnmanagedValue without the free; the stored word is not cleared.
	/// </summary>
	internal unsafe static void DisposeUnmanagedValue(StellarValueUnman* self)
	{
		ulong value = *(ulong*)self;
		if (value != 0)
		{
			global::Module1.stlrValueDestroy((stlrValue_t*)value);
		}
	}

	/// <summary>
	/// Matches DeleteUnmanagedSpectrumParameters without the free.
	/// </summary>
	internal unsafe static void DisposeUnmanagedSpectrumParameters(StellarSpectrumParamUnman* self)
	{
		global::Module1.hnt((Stellar.SpectrumParam*)self);
	}

	/// <summary>
	/// Matches DeleteUnmanagedSpectrum without the free.
	/// </summary>
	internal unsafe static void DisposeUnmanagedSpectrum(StellarSpectrumUnman* self)
	{
		global::Module1.hlv((Stellar.Spectrum*)self);
	}

	/// <summary>
	/// Matches DeleteUnmanagedTexture without the free.
	/// </summary>
	internal unsafe static void DisposeUnmanagedTexture(StellarTextureUnman* self)
	{
		global::Module1.mge((Stellar.Texture*)self);
	}

	internal unsafe static void DestroyNfBase(StdLib.nf* self)
	{
	}

	/// <summary>
	/// Same word move as the other handles, zeroing other.
	/// </summary>
	internal unsafe static Stellar.RenderConfigHandle* MoveSceneHandle(Stellar.RenderConfigHandle* self, Stellar.RenderConfigHandle* other)
	{
		*(long*)self = *(long*)other;
		*(long*)other = 0L;
		return self;
	}

	internal unsafe static Stellar.DistributedRenderer* AsDistributedRendererFromNm(Stellar.nm* handle)
	{
		return (Stellar.DistributedRenderer*)handle;
	}

	/// <summary>
	/// The cast is the whole effect; the pointer value does not change.
	/// </summary>
	internal unsafe static StdLib.StdLs* AsLrBase(StdLib.StdLr* _Right)
	{
		return (StdLib.StdLs*)_Right;
	}

	internal unsafe static StdLib.StdLs* AsLrBaseAlt(StdLib.StdLr* _Right)
	{
		return (StdLib.StdLs*)_Right;
	}

	internal unsafe static StdLib.StdLs* AssignLsAllocator(StdLib.StdLs* self, StdLib.StdLs* _Al)
	{
		// _Al is ignored and self is returned as it was.
		return self;
	}

	internal unsafe static StdLib.StdNz* AsHcNz(StdLib.StdHc* _Right)
	{
		return (StdLib.StdNz*)_Right;
	}

	internal unsafe static StdLib.StdNz* AsHcNzAlt(StdLib.StdHc* _Right)
	{
		return (StdLib.StdNz*)_Right;
	}

	internal unsafe static void DestroyBxty(StdLib.nf._Bxty* self)
	{
	}

	internal unsafe static StdLib.StdNz* AssignNzAllocator(StdLib.StdNz* self, StdLib.StdNz* _Al)
	{
		return self;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static StdLib.StdLs* AssignLs(StdLib.StdLs* self, StdLib.StdLs* other)
	{
		// Returns self without copying from other.
		return self;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static StdLib.StdNz* AssignNz(StdLib.StdNz* self, StdLib.StdNz* other)
	{
		// Returns self without copying from other.
		return self;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsJrNull(Stellar.SceneJr* self)
	{
		// True only when the first 8 bytes are all zero; the rest of the object is not looked at.
		return *(long*)self == 0;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsJsNull(Stellar.SceneJs* self)
	{
		return *(long*)self == 0;
	}

	internal unsafe static Stellar.DistributedRenderer* AsDistributedRendererFromOi(Stellar.detail.oi* renderer)
	{
		return (Stellar.DistributedRenderer*)renderer;
	}

	internal unsafe static ulong* MaxPointer(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		// On a tie _Left is returned.
		if (*(ulong*)_Left < *(ulong*)_Right)
		{
			result = _Right;
		}
		else
		{
			result = _Left;
		}
		return result;
	}

	internal unsafe static StdLib.StdLs* AsLsFromOq(StdLib.oq* _Right)
	{
		return (StdLib.StdLs*)_Right;
	}

	internal unsafe static StdLib.StdLs* AsLsFromOqAlt(StdLib.oq* _Right)
	{
		return (StdLib.StdLs*)_Right;
	}

	internal unsafe static StdLib.StdNz* AsNzFromNb(StdLib.nb* _Right)
	{
		return (StdLib.StdNz*)_Right;
	}

	internal unsafe static StdLib.StdNz* AsNzFromNbAlt(StdLib.nb* _Right)
	{
		return (StdLib.StdNz*)_Right;
	}

	internal unsafe static void AssignHcBase(StdLib.StdHc* self, StdLib.StdHc* _Right)
	{
	}

	internal unsafe static void DestroyBxtyAlt(StdLib.nf._Bxty* self)
	{
	}

	internal unsafe static void DestroyNfBaseAlt(StdLib.nf* self)
	{
	}

	/// <summary>
	/// Copies exactly one byte.
	/// </summary>
	internal unsafe static void AssignSByte(sbyte* _Left, sbyte* _Right)
	{
		*(sbyte*)_Left = *(sbyte*)_Right;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNlNull(Stellar.SceneNl* self)
	{
		// Same first-word null test as the other Is...Null methods.
		return *(long*)self == 0;
	}

	internal unsafe static Stellar.DistributedRenderer* AsDistributedRendererFromOiAlt(Stellar.detail.oi* renderer)
	{
		return (Stellar.DistributedRenderer*)renderer;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNoNull(Stellar.SceneNo* self)
	{
		return *(long*)self == 0;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsJzNull(Stellar.SceneJz* self)
	{
		return *(long*)self == 0;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNpNull(Stellar.SceneHandleAlt* self)
	{
		return *(long*)self == 0;
	}

	internal unsafe static Stellar.LuValue* ReturnLuArg(Stellar.LuValue* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Stellar.DistributedRenderer* ReturnDistributedRenderer(Stellar.DistributedRenderer* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Stellar.RenderConfigHandle* ReturnJoArg(Stellar.RenderConfigHandle* _Arg)
	{
		return _Arg;
	}

	internal unsafe static int* AsIntPointer(StdLib.pg* _Source)
	{
		// Reinterprets the pointer without reading through it.
		return (int*)_Source;
	}

	internal static ulong ReturnLength(ulong _Len)
	{
		return _Len;
	}

	internal unsafe static void DeallocateRawPointer(StdLib.ph* self, sbyte* _Ptr)
	{
		// self is not used; only _Ptr is passed to mgv.
		global::Module1.mgv(_Ptr);
	}

	internal unsafe static ulong* MinPointer(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		// On a tie _Left is returned.
		if (*(ulong*)_Right < *(ulong*)_Left)
		{
			result = _Right;
		}
		else
		{
			result = _Left;
		}
		return result;
	}

	internal unsafe static StdLib.StdNz* ReturnNzArg(StdLib.StdNz* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Empty body: the range is not walked and _Al is ignored.
	/// </summary>
	internal unsafe static void DestroySpectralBands(Stellar.SpectralData.Band* _First, Stellar.SpectralData.Band* _Last, StdLib.StdLs* _Al)
	{
	}

	internal unsafe static StdLib.nf* ReturnNfValue(StdLib.nf* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Copies the pointer word; ownership of what it points to is not tracked here.
	/// </summary>
	internal unsafe static void AssignSBytePointer(sbyte** self, sbyte** source)
	{
		*(long*)self = *(long*)source;
	}

	internal unsafe static sbyte* ReturnSBytePointer(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void DestroySBytePointer(sbyte** self)
	{
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static StdLib.lq* AssignLq(StdLib.lq* self, StdLib.lq* other)
	{
		return self;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static StdLib.ny* AssignNy(StdLib.ny* self, StdLib.ny* other)
	{
		return self;
	}

	/// <summary>
	/// A zero word makes no call; a non-zero word is passed to hro as a plain number and is not
	/// cleared.
	/// </summary>
	internal unsafe static void ReleasePoBase(StdLib.po* self)
	{
		long num = *(long*)self;
		if (num != 0)
		{
			global::Module1.hro(num);
		}
	}

	internal unsafe static void DestroyOiRenderer(Stellar.detail.oi* renderer)
	{
		// Same mgq teardown as DisposeUnmanagedDistributedRenderer, reached through a cast.
		global::Module1.mgq((Stellar.DistributedRenderer*)renderer);
	}

	internal unsafe static void ReserveCapacity(StdLib.StdLr* vector, ulong _Newcapacity)
	{
		// A capacity above the maximum calls hug before any reserve is tried.
		if (_Newcapacity > global::Module1.MaxCapacityLr(vector))
		{
			global::Module1.hug();
		}
		// With MaxCapacityLr fixed at 2305843009213693951, for example a request of
		// 2305843009213693952 reaches hug first.
		global::Module1.huh(vector, _Newcapacity);
	}

	internal unsafe static ulong MaxSizeHc(StdLib.StdHc* _Right)
	{
		// The signed maximum is returned as ulong, 9223372036854775807, whatever _Right is.
		return long.MaxValue;
	}

	internal unsafe static StdLib.StdNz* IdentityStdNz(StdLib.StdNz* self)
	{
		return self;
	}

	/// <summary>
	/// Same steps as DeleteUnmanagedDistributedRenderer, taking the renderer type directly.
	/// </summary>
	internal unsafe static void* DeleteDistributedRendererRaw(Stellar.DistributedRenderer* self, uint _Flags)
	{
		global::Module1.mgq(self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 8uL);
		}
		return self;
	}

	/// <summary>
	/// Same bound as the band allocators, the largest count whose 8 byte product fits in 64 bits.
	/// </summary>
	internal unsafe static ulong MaxCapacityLr(StdLib.StdLr* _Right)
	{
		return 2305843009213693951L;
	}

	internal unsafe static ulong MaxSizeNz(StdLib.StdNz* allocator)
	{
		// The unsigned maximum, whatever allocator is passed, unlike the signed bound in
		// MaxSizeHc.
		return ulong.MaxValue;
	}

	internal unsafe static ulong MaxCapacityLs(StdLib.StdLs* allocator)
	{
		// Same bound as MaxCapacityLr, with the allocator ignored.
		return 2305843009213693951L;
	}

	internal unsafe static StdLib.StdLs* ReturnLsArg(StdLib.StdLs* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Stellar.SpectralData.Band** ReturnSpectralBandPointer(Stellar.SpectralData.Band** _Arg)
	{
		return _Arg;
	}

	internal unsafe static Stellar.SpectralData.Band* GetSpectralBandAt(Stellar.SpectralData.Band** _It)
	{
		// Reads one pointer through the iterator with no null check.
		return *_It;
	}

	internal unsafe static Stellar.SpectralData.Band* GetSpectralBandValue(Stellar.SpectralData.Band** _Val)
	{
		return *_Val;
	}

	internal unsafe static StdLib.StdNz* ReturnNzArgAlt(StdLib.StdNz* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// One extra byte is allocated and _Capacity is then restored, so a capacity of 15 allocates 16
	/// bytes and leaves 15 in *_Capacity.
	/// </summary>
	internal unsafe static sbyte* AllocateSByteBuffer(StdLib.StdNz* _Al, ulong* _Capacity)
	{
		*(long*)_Capacity = *(long*)_Capacity + 1;
		sbyte* result = global::Module1.AllocateSByteCount(_Al, *(ulong*)_Capacity);
		*(long*)_Capacity = *(long*)_Capacity + -1;
		return result;
	}

	internal unsafe static void AssignSBytePointerAlt(sbyte** self, sbyte** source)
	{
		*(long*)self = *(long*)source;
	}

	internal unsafe static sbyte** ReturnSBytePointerValue(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static sbyte** ReturnSBytePointerArg(sbyte** _Arg)
	{
		return _Arg;
	}

	internal static long MaxSignedLength()
	{
		return long.MaxValue;
	}

	internal unsafe static Stellar.SpectralData.Band* AllocateSpectralBands(StdLib.StdLs* _Al, ulong* _Count)
	{
		// The count is read through the pointer and is not changed.
		return global::Module1.AllocateSpectralBandStorage(_Al, *(ulong*)_Count);
	}

	internal unsafe static void DestroyRvBase(StdLib.rv* self)
	{
	}

	internal unsafe static Stellar.SpectralData.Band* AllocateSpectralBandStorage(StdLib.StdLs* self, ulong _Count)
	{
		// Counts above this bound would overflow the 8 byte per band product; at the bound, count
		// * 8 still fits in 64 bits.
		if (_Count > 2305843009213693951L)
		{
			global::Module1.hjp();
		}
		// Each band takes 8 bytes, e.g. 10 bands need 80 bytes.
		ulong byteCount = _Count * 8;
		void* result;
		// A zero size returns null and makes no allocation call.
		if (byteCount == 0)
		{
			result = (void*)0L;
		}
		else if (byteCount >= 4096)
		{
			// Reached at 4096 bytes or more; for example 512 bands give exactly 4096 bytes and
			// take this path, while 511 give 4088 and go to @new.
			result = global::Module1.hvp(byteCount);
		}
		else
		{
			result = global::Module1.@new(byteCount);
		}
		return (Stellar.SpectralData.Band*)result;
	}

	internal unsafe static Stellar.SpectralData.Band** ReturnSpectralBandPointerArg(Stellar.SpectralData.Band** _Arg)
	{
		return _Arg;
	}

	internal unsafe static Stellar.SpectralData.Band* ReturnSpectralBandPtr(Stellar.SpectralData.Band* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static sbyte* AllocateSByteStorage(StdLib.StdNz* _Al, ulong* _Count)
	{
		// Reads the count through the pointer; one byte per element, so the count is the byte
		// size.
		return global::Module1.AllocateSByteCount(_Al, *(ulong*)_Count);
	}

	internal unsafe static sbyte** ReturnSBytePointerArgAlt(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* AllocateRawBytes(ulong _Bytes)
	{
		void* result;
		// Same size rule as the band and GPU info allocators: 0 gives null, 4096 and above uses
		// hvp, smaller uses @new.
		if (_Bytes == 0)
		{
			result = (void*)0L;
		}
		else if (_Bytes >= 4096)
		{
			result = global::Module1.hvp(_Bytes);
		}
		else
		{
			result = global::Module1.@new(_Bytes);
		}
		return result;
	}

	/// <summary>
	/// Same bound and 8 byte element size as AllocateSpectralBandStorage, returning the size
	/// without allocating.
	/// </summary>
	internal static ulong ComputeBandByteCount(ulong _Count)
	{
		if (_Count > 2305843009213693951L)
		{
			global::Module1.hjp();
		}
		return _Count * 8;
	}

	internal unsafe static sbyte* AllocateSByteCount(StdLib.StdNz* self, ulong _Count)
	{
		void* result;
		if (_Count == 0)
		{
			result = (void*)0L;
		}
		else if (_Count >= 4096)
		{
			result = global::Module1.hvp(_Count);
		}
		else
		{
			result = global::Module1.@new(_Count);
		}
		return (sbyte*)result;
	}

	internal unsafe static Stellar.SpectralData.Band* ReturnSpectralBandArg(Stellar.SpectralData.Band* _Arg)
	{
		return _Arg;
	}

	internal static ulong ReturnCount(ulong _Count)
	{
		return _Count;
	}

	internal unsafe static StellarBufferBindingsUnman* ResetBufferBindingsSize(StellarBufferBindingsUnman* self, int width, int height)
	{
		// width and height are passed through unchanged and self is returned for chaining.
		global::Module1.mha((Stellar.BufferBindings*)self, width, height);
		return self;
	}

	internal unsafe static void DestroyIteratorBase(StdLib._Iterator_base0* self, void* owner)
	{
	}

	/// <summary>
	/// Registers hvy to run at process exit.
	/// </summary>
	internal unsafe static void RegisterExitHandler()
	{
		_atexit_m(&global::Module1.hvy);
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsGpuInfoEqual(bb.__l2.vt* key, Stellar.GPUInfo* gpu)
	{
		// Only the first int of each struct is compared.
		return *(int*)key == *(int*)gpu;
	}

	internal unsafe static bb.__l2.vt* AssignVt(bb.__l2.vt* key, int* value)
	{
		*(int*)key = *(int*)value;
		return key;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsVqNotEqual(StdLib.vq* self, StdLib.vq* _Right)
	{
		// Compares only the first 8 bytes of each object.
		return *(long*)self != *(long*)_Right;
	}

	internal unsafe static Stellar.GPUInfo* GetGpuInfoFromVq(StdLib.vq* self)
	{
		// Reads the stored GPU info pointer without changing self.
		return *(Stellar.GPUInfo**)self;
	}

	internal unsafe static void ReleaseGpuInfoHandle(Stellar.GpuInfoHandle* self)
	{
		// Flag 3 is passed to hxo for a non-null entry; the handle is always cleared afterwards.
		ulong gpuInfo = *(ulong*)self;
		if (gpuInfo != 0)
		{
			global::Module1.hxo((Stellar.GPUInfo*)gpuInfo, 3u);
		}
		*(long*)self = 0L;
	}

	internal unsafe static Stellar.GPUInfo* GetGpuInfoAt(StdLib.vw* self, ulong _Pos)
	{
		// Elements are 72 bytes apart from the base pointer in the first word, so index 2 lies 144
		// bytes past it. No bounds check is made.
		return (Stellar.GPUInfo*)((long)(_Pos * 72) + *(long*)self);
	}

	internal unsafe static StdLib.vq* CopyVwToVq(StdLib.vw* self, StdLib.vq* value)
	{
		*(long*)value = *(long*)self;
		return value;
	}

	internal unsafe static void SetGpuInfoValue(StdLib.vw* self, Stellar.GPUInfo* _Val)
	{
		// Forwards both pointers unchanged to hxl.
		global::Module1.hxl(self, _Val);
	}

	internal unsafe static void ResetVw(StdLib.vw* self)
	{
		global::Module1.hwz(self);
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsVqEqual(StdLib.vq* self, StdLib.vq* _Right)
	{
		return *(long*)self == *(long*)_Right;
	}

	internal unsafe static StdLib.vq* AssignVqFromGpuInfo(StdLib.vq* self, Stellar.GPUInfo* _Parg, StdLib._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal unsafe static void AssignGpuInfoHandle(Stellar.GpuInfoHandle* self, Stellar.GPUInfo* ptr)
	{
		// The old GPU info is destroyed with flag 3 before the new pointer is stored.
		ulong gpuInfo = *(ulong*)self;
		if (gpuInfo != 0)
		{
			global::Module1.hxo((Stellar.GPUInfo*)gpuInfo, 3u);
		}
		*(long*)self = (long)ptr;
	}

	internal unsafe static Stellar.GPUInfo* GetGpuInfoFromHandle(Stellar.GpuInfoHandle* self)
	{
		// Reads the pointer without giving it up, so the handle still destroys it on release or
		// reassignment.
		return *(Stellar.GPUInfo**)self;
	}

	internal unsafe static StdLib.vy* AsVyFromVw(StdLib.vw* vector)
	{
		return (StdLib.vy*)vector;
	}

	/// <summary>
	/// Neither argument is read or written.
	/// </summary>
	internal unsafe static void AssignVqPair(StdLib.vq* self, StdLib.vq* _Right)
	{
	}

	internal unsafe static StdLib.vy* AsVyFromVz(StdLib.vz* vector)
	{
		return (StdLib.vy*)vector;
	}

	internal unsafe static Stellar.GPUInfo* GetGpuInfoIterator(StdLib.vq* _It)
	{
		return *(Stellar.GPUInfo**)_It;
	}

	internal unsafe static Stellar.GPUInfo* GetGpuInfoIteratorAlt(StdLib.vq* _It)
	{
		return *(Stellar.GPUInfo**)_It;
	}

	internal unsafe static StdLib.wa* ReturnWaArg(StdLib.wa* _Val)
	{
		return _Val;
	}

	internal unsafe static void DestroyWbGpuInfo(StdLib.wb* self, Stellar.GPUInfo* _Ptr)
	{
		// A null entry makes no call.
		if (_Ptr != null)
		{
			global::Module1.hxo(_Ptr, 3u);
		}
	}

	internal unsafe static Stellar.GPUInfo* GetVqGpuInfo(StdLib.vq* self)
	{
		return *(Stellar.GPUInfo**)self;
	}

	internal unsafe static StdLib.vy* ReturnVyArg(StdLib.vy* self)
	{
		return self;
	}

	internal unsafe static void DestroyVqRange(StdLib.vq* _First, StdLib.vq* _Last)
	{
	}

	/// <summary>
	/// Copies the pointer word from _UIt into the iterator.
	/// </summary>
	internal unsafe static void AssignVqIterator(StdLib.vq* _It, Stellar.GPUInfo** _UIt)
	{
		*(long*)_It = *(long*)_UIt;
	}

	internal unsafe static Stellar.GPUInfo* ReturnGpuInfoPtr(Stellar.GPUInfo* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static Stellar.GPUInfo* ReturnGpuInfoArg(Stellar.GPUInfo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static Stellar.GPUInfo* ReturnGpuInfoPtrAlt(Stellar.GPUInfo* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void AssignVqGpuInfo(StdLib.vq* self, Stellar.GPUInfo* _It)
	{
		*(long*)self = (long)_It;
	}

	internal unsafe static void DestroyVwRange(StdLib.vw* vector, Stellar.GPUInfo* first, Stellar.GPUInfo* last)
	{
	}

	/// <summary>
	/// Matches the bound in AllocateGpuInfos for 72 byte elements.
	/// </summary>
	internal unsafe static ulong MaxSizeVw(StdLib.vw* self)
	{
		// 256204778801521550 entries of 72 bytes come to 18446744073709551600 bytes, just under
		// the 64 bit limit.
		return 256204778801521550L;
	}

	internal unsafe static StdLib.vy* AsVyFromVwAlt(StdLib.vw* vector)
	{
		return (StdLib.vy*)vector;
	}

	internal unsafe static ulong MaxSizeVy(StdLib.vy* allocator)
	{
		// Same bound as MaxSizeVw; the allocator argument is ignored.
		return 256204778801521550L;
	}

	internal unsafe static StdLib.vy* AsVyFromVzAlt(StdLib.vz* vector)
	{
		return (StdLib.vy*)vector;
	}

	internal unsafe static Stellar.GPUInfo** ReturnGpuInfoPointer(Stellar.GPUInfo** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void AssignGpuInfoForward(Stellar.GPUInfo* _Obj, Stellar.GPUInfo* source)
	{
		global::Module1.hyr(_Obj, source);
	}

	internal unsafe static Stellar.GPUInfo* AllocateGpuInfoStorage(StdLib.vy* _Al, ulong* _Count)
	{
		// The count is read through the pointer and left unchanged.
		return global::Module1.AllocateGpuInfos(_Al, *(ulong*)_Count);
	}

	/// <summary>
	/// allocator is not used; the copy goes through hyr, as in AssignGpuInfoForward.
	/// </summary>
	internal unsafe static void AssignGpuInfoAt(StdLib.vy* allocator, Stellar.GPUInfo* _Ptr, Stellar.GPUInfo* source)
	{
		global::Module1.hyr(_Ptr, source);
	}

	internal unsafe static Stellar.GPUInfo* GetGpuInfoValue(Stellar.GPUInfo** _It)
	{
		return *_It;
	}

	internal unsafe static Stellar.GPUInfo* ReturnGpuInfoPtrValue(Stellar.GPUInfo* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static Stellar.GPUInfo* AllocateGpuInfos(StdLib.vy* self, ulong _Count)
	{
		// This bound times 72 stays within 64 bits, so the multiplication below cannot wrap.
		if (_Count > 256204778801521550L)
		{
			global::Module1.hjp();
		}
		// Each GPU info takes 72 bytes, e.g. 3 entries need 216 bytes, served by @new because that
		// is under 4096.
		ulong byteCount = _Count * 72;
		void* result;
		if (byteCount == 0)
		{
			result = (void*)0L;
		}
		else if (byteCount >= 4096)
		{
			// For example 57 entries need 4104 bytes and come here, while 56 need 4032 and go to
			// @new.
			result = global::Module1.hvp(byteCount);
		}
		else
		{
			result = global::Module1.@new(byteCount);
		}
		return (Stellar.GPUInfo*)result;
	}

	internal unsafe static Stellar.GPUInfo* ReturnGpuInfoVal(Stellar.GPUInfo* _Val)
	{
		return _Val;
	}

	internal unsafe static Stellar.GPUInfo* ReturnGpuInfoArgAlt(Stellar.GPUInfo* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Same bound and 72 byte element size as AllocateGpuInfos, returning the size without
	/// allocating.
	/// </summary>
	internal static ulong ComputeGpuInfoByteCount(ulong _Count)
	{
		if (_Count > 256204778801521550L)
		{
			global::Module1.hjp();
		}
		return _Count * 72;
	}

	internal unsafe static Stellar.GPUInfo* ReturnGpuInfoArgSecond(Stellar.GPUInfo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void AssignGpuInfoPair(StdLib.vy* allocator, Stellar.GPUInfo* _Ptr, Stellar.GPUInfo* source)
	{
		// Same argument shape as AssignGpuInfoAt but calls paw rather than hyr, with allocator
		// again unused.
		global::Module1.paw(_Ptr, source);
	}

	internal unsafe static Stellar.CutPlaneID* SetCutPlaneId(Stellar.CutPlaneID* self, int id)
	{
		*(int*)self = id;
		return self;
	}

	internal unsafe static void DestroyWnBase(StdLib.StdWn* self)
	{
		// Forwards self unchanged to iad.
		global::Module1.iad(self);
	}

	internal unsafe static void* DeleteUnmanagedMaterial(StellarMaterialUnman* self, uint _Flags)
	{
		// The 48 byte block is freed only when bit 0 of _Flags is set.
		global::Module1.iaa(self);
		if ((_Flags & 1) != 0)
		{
			global::Module1.delete(self, 48uL);
		}
		return self;
	}

	internal unsafe static StdLib.StdWo* AsWoFromWn(StdLib.StdWn* value)
	{
		return (StdLib.StdWo*)value;
	}

	internal unsafe static StdLib.StdWo* AsWoFromWq(StdLib.StdWq* value)
	{
		return (StdLib.StdWo*)value;
	}

	[return: global::System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNkNull(Stellar.SceneHandle* self)
	{
		// Same first-word null test used before GetSceneFromNk.
		return *(long*)self == 0;
	}

	[global::System.Runtime.CompilerServices.SpecialName]
	internal unsafe static StdLib.StdWo* AssignWo(StdLib.StdWo* self, StdLib.StdWo* other)
	{
		return self;
	}

	internal unsafe static Stellar.SceneImpl* GetSceneFromNk(Stellar.SceneHandle* value)
	{
		// Reads the first word, the same word IsNkNull tests, so a handle that tests null here
		// yields a null scene pointer.
		return *(Stellar.SceneImpl**)value;
	}

	internal unsafe static Stellar.SceneImpl* GetSceneFromNp(Stellar.SceneHandleAlt* value)
	{
		// Reads the same first word that IsNpNull tests.
		return *(Stellar.SceneImpl**)value;
	}

	internal unsafe static StdLib.StdHc* ReturnHcArg(StdLib.StdHc* _Ptr)
	{
		return _Ptr;
	}
}
