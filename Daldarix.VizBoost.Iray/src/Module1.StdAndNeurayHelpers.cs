/*
 * Provides small unsafe helpers that work directly on native memory laid out like C++ standard
 * library and neuray objects, reading and writing each object's first eight bytes as a long.
 * Handle types are one pointer slot: the parameterless constructors zero it, the Has methods test
 * it for nonzero, the Get methods return it unchecked, and the Set methods and pointer
 * constructors store it raw. The Swap methods exchange two slots without touching reference
 * counts. Iterators are also one slot: session iterators step by 8 bytes, and map iterators reach
 * a node's value 32 bytes in. Memory goes through bdb and bdc with element sizes of 1 for chars, 8
 * for session pointers and 88 for tree nodes, and each free uses the same size as its allocation,
 * while the host callbacks log through BoostIrayAdapter.Log before passing data on to bfb or bfh.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Daldarix.VizBoost.Iray;

internal partial class Module1
{
    /// <summary>
    /// Forwards the same pointer to __ExceptionPtrDestroy and adds no steps of its own, so all
    /// cleanup happens inside that call.
    /// </summary>
    internal static unsafe void DestroyExceptionPtr(std.exception_ptr* self)
    {
        __ExceptionPtrDestroy(self);
    }

    /// <summary>
    /// The copy itself happens in __ExceptionPtrCopy, writing into self, and self is returned so
    /// that assignments can be chained the way an assignment operator allows.
    /// </summary>
    [SpecialName]
    internal static unsafe std.exception_ptr* CopyExceptionPtr(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(self, _Rhs);
        return self;
    }

    /// <summary>
    /// Placement new: no memory is allocated, and the given address is returned unchanged.
    /// </summary>
    internal static unsafe void* @new(ulong _Size, void* _Where)
    {
        // _Size is ignored, so the caller owns the storage at _Where and must already have made it
        // large enough for the object built there.
        return _Where;
    }

    internal static unsafe void delete(void* memory, void* place)
    {
    }

    /// <summary>
    /// A count of 0 returns the destination without calling memmove. Overlapping ranges are
    /// allowed.
    /// </summary>
    internal static unsafe sbyte* MoveChars(sbyte* _First1, sbyte* _First2, ulong _Count)
    {
        // Because zero is checked first, a zero count returns _First1 without reading either
        // pointer, even when one of them is null.
        if (_Count == 0UL)
        {
            return _First1;
        }

        // memmove returns its destination, so after the cast both paths return _First1.
        return (sbyte*)memmove(_First1, _First2, _Count);
    }

    /// <summary>
    /// Copies exactly one byte from _Right into _Left, and neither pointer is checked for null.
    /// </summary>
    internal static unsafe void AssignChar(sbyte* _Left, sbyte* _Right)
    {
        *_Left = *_Right;
    }

    /// <summary>
    /// Does nothing, so no iterators are tracked through this base, and AdoptIterator below is
    /// empty in the same way.
    /// </summary>
    internal static unsafe void OrphanAllIterators(std._Container_base0* self)
    {
    }

    /// <summary>
    /// The parent pointer is dropped and nothing is recorded, so the iterator stays unlinked from
    /// any container.
    /// </summary>
    internal static unsafe void AdoptIterator(std._Iterator_base0* self, void* parent)
    {
    }

    /// <summary>
    /// The copy does not take over the source's proxy. The new container starts with a zero
    /// pointer.
    /// </summary>
    [SpecialName]
    internal static unsafe std._Container_base12* CopyContainerBase(std._Container_base12* self, std._Container_base12* other)
    {
        *(long*)self = 0L;
        return self;
    }

    /// <summary>
    /// Copies the parent's first pointer slot into the iterator. A null parent leaves the iterator
    /// unchanged.
    /// </summary>
    internal static unsafe void AdoptContainer(std._Iterator_base12* self, std._Container_base12* _Parent)
    {
        // Only the first eight bytes are copied, so the iterator ends up holding the value stored
        // in the parent's first slot, not the address of _Parent itself.
        if (_Parent != null)
        {
            *(long*)self = *(long*)_Parent;
        }
    }

    /// <summary>
    /// Nothing is read from other and self is not written, so any bytes already in self stay
    /// exactly as they were.
    /// </summary>
    [SpecialName]
    internal static unsafe std.ci* CopyEmptyValue(std.ci* self, std.ci* other)
    {
        return self;
    }

    /// <summary>
    /// Passes every argument unchanged to FormatMessageW, the wide-character Win32 call, whose
    /// result is the number of characters written, or zero on failure.
    /// </summary>
    internal static unsafe uint FormatMessage(uint dwFlags, void* lpSource, uint dwMessageId, uint dwLanguageId, char* lpBuffer, uint nSize, sbyte** Arguments)
    {
        return FormatMessageW(dwFlags, lpSource, dwMessageId, dwLanguageId, lpBuffer, nSize, Arguments);
    }

    /// <summary>
    /// The memory is released with DeleteArray whatever self is, and self itself is never read.
    /// </summary>
    internal static unsafe void ReleaseAllocatorMemory(mi.@base.Default_allocator* self, void* memory)
    {
        DeleteArray(memory);
    }

    /// <summary>
    /// Writes a 32-bit zero into the first four bytes of self and returns self, and any bytes
    /// beyond those four are left untouched.
    /// </summary>
    internal static unsafe mi.neuraylib.Tag* InitializeTag(mi.neuraylib.Tag* self)
    {
        *(int*)self = 0;
        return self;
    }

    /// <summary>
    /// Reverses the byte order, for example 0x11223344 becomes 0x44332211.
    /// </summary>
    internal static uint SwapBytes(uint x)
    {
        // Traced for 0x11223344: the left part is (0x3300 | 0x33440000) << 8, which is 0x44330000
        // once the top byte falls off; the right part is (0x220000 | 0x1122) >> 8, which is
        // 0x2211; and the OR gives 0x44332211. Applying the method twice returns the original
        // input.
        return (x & 65280u | x << 16) << 8 | (x & 16711680u | x >> 16) >> 8;
    }

    /// <summary>
    /// Rotates right by y. For y = 0 the left shift of 32 is masked to 0 in C#, so the result
    /// equals x. Example: x = 0x00000001, y = 4 gives 0x10000000.
    /// </summary>
    internal static uint RotateRight(uint x, uint y)
    {
        // C# masks a uint shift count to five bits, so only y modulo 32 matters. For y = 36 the
        // left shift is (32 - 36) & 31 = 28 and the right shift is 36 & 31 = 4, which is the same
        // result as y = 4.
        return x << 32 - (int)y | x >> (int)y;
    }

    /// <summary>
    /// Nothing is written, and self comes back exactly as it was given.
    /// </summary>
    internal static unsafe std.cy* ConstructEmptyTuple(std.cy* self)
    {
        return self;
    }

    /// <summary>
    /// This overload reads nothing from other and leaves self unchanged.
    /// </summary>
    [SpecialName]
    internal static unsafe std.cy* ConstructEmptyTuple(std.cy* self, std.cy* other)
    {
        return self;
    }

    /// <summary>
    /// Runs the destructor, then frees the 80-byte object only when bit 0 of flags is set. The
    /// pointer is returned either way.
    /// </summary>
    internal static unsafe void* DeleteBoostIrayStatus(BoostIrayStatus_Unmanaged* self, uint flags)
    {
        // The destructor ber always runs first, before any free. When the memory is freed, the
        // returned pointer no longer refers to live storage and must not be read through.
        ber(self);
        // Only bit 0 is tested: flags 1 or 3 free the storage, while flags 0 or 2 only run the
        // destructor and leave the storage to its owner.
        if ((flags & 1u) != 0u)
        {
            delete(self, 80UL);
        }

        return self;
    }

    /// <summary>
    /// Converts to milliseconds and truncates, so 0.0015 seconds becomes a 1 ms sleep.
    /// </summary>
    internal static void sleep_seconds(float seconds)
    {
        // The product is a double, and the cast to uint truncates it, so 0.0009 seconds gives
        // Sleep(0), which gives up the rest of the current time slice instead of waiting.
        Sleep((uint)(seconds * 1000d));
    }

    /// <summary>
    /// Reads bytes up to the first zero byte and decodes them with the system default code page.
    /// </summary>
    internal static unsafe string ToManagedString(sbyte* sz)
    {
        return new string(sz);
    }

    /// <summary>
    /// Logs the host id before passing the properties on to bfb.
    /// </summary>
    internal static unsafe void OnHostProperties(HostCallback* self, uint host_id, mi.neuraylib.IHost_properties* properties)
    {
        // The uint is boxed into a one-element array to fill the {0} placeholder of InfoFormat.
        var args = new object[1];
        args[0] = host_id;
        BoostIrayAdapter.Log.InfoFormat("Host {0} communicated its properties:", args);
        // host_id is cast to int for bfb, and in an unchecked context an id above 2147483647
        // changes sign, so 4294967295 arrives as -1.
        bfb(self, (int)host_id, properties);
    }

    /// <summary>
    /// Copies the native status text into a managed string before logging it, so the native buffer
    /// is not used after this call.
    /// </summary>
    internal static unsafe void OnDatabaseStatus(HostCallback* self, sbyte* status)
    {
        var args = new object[1];
        args[0] = new string(status);
        // The status is only logged: nothing is passed on to another method and nothing is
        // returned to the caller.
        BoostIrayAdapter.Log.InfoFormat("The database reports its status as \"{0}\".", args);
    }

    internal static unsafe void OnServerSession(SessionServerStateCallbackHandler* self, mi.bridge.IServer_session* session)
    {
        // Both pointers go to bfh unchanged, and unlike the two host callbacks above, nothing is
        // logged here.
        bfh(self, session);
    }

    /// <summary>
    /// Runs the destructor, then frees the 72-byte object only when bit 0 of flags is set.
    /// </summary>
    internal static unsafe void* DeleteBoostIrayAdapter(BoostIrayAdapter_Unmanaged* self, uint flags)
    {
        // bft runs first, and the 72-byte free follows only on request, the same pattern that
        // DeleteBoostIrayStatus follows with its 80 bytes.
        bft(self);
        if ((flags & 1u) != 0u)
        {
            delete(self, 72UL);
        }

        return self;
    }

    /// <summary>
    /// Each of the handle wrappers below is a single pointer-sized slot. A value of 0 means empty.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasSchedulingConfiguration(mi.@base.da* self)
    {
        // The whole 8-byte slot is read, so any nonzero bit pattern counts as set.
        return *(long*)self != 0L;
    }

    /// <summary>
    /// Stores the raw pointer as it is. The reference count is not changed.
    /// </summary>
    internal static unsafe mi.@base.da* SetSchedulingConfiguration(mi.@base.da* self, mi.neuraylib.IScheduling_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe mi.neuraylib.IRendering_configuration* GetRenderingConfiguration(mi.@base.db* self)
    {
        // Returns the stored pointer with no null check, so call HasRenderingConfiguration first
        // if the slot may be empty.
        return (mi.neuraylib.IRendering_configuration*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasRenderingConfiguration(mi.@base.db* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe mi.@base.db* SetRenderingConfiguration(mi.@base.db* self, mi.neuraylib.IRendering_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        // The previous value is overwritten without being released and is simply lost from this
        // slot, so a caller replacing a non-empty handle must deal with the old pointer first.
        return self;
    }

    internal static unsafe mi.neuraylib.IPlugin_configuration* GetPluginConfiguration(mi.@base.dc* self)
    {
        // There is no empty check here either, so a zeroed slot yields a null pointer.
        return (mi.neuraylib.IPlugin_configuration*)*(long*)self;
    }

    internal static unsafe mi.@base.dc* SetPluginConfiguration(mi.@base.dc* self, mi.neuraylib.IPlugin_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe mi.neuraylib.ILogging_configuration* GetLoggingConfiguration(mi.@base.dd* self)
    {
        return (mi.neuraylib.ILogging_configuration*)*(long*)self;
    }

    internal static unsafe mi.@base.dd* SetLoggingConfiguration(mi.@base.dd* self, mi.neuraylib.ILogging_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        // Like the other Set methods, this stores ptr raw without retaining it.
        return self;
    }

    internal static unsafe mi.@base.IInterface* GetInterface(mi.@base.de* self, mi.@base.Uuid* interface_id)
    {
        // self is reinterpreted as an IInterface pointer and passed together with interface_id to
        // bmz, and the result comes straight back from bmz.
        return bmz((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.@base.IInterface* GetInterfaceConst(mi.@base.de* self, mi.@base.Uuid* interface_id)
    {
        // The const lookup calls crr rather than bmz, and self is reinterpreted in the same way.
        return crr((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.@base.IInterface* GetInterface(mi.@base.df* self, mi.@base.Uuid* interface_id)
    {
        // The same reinterpretation of self applies here, with bmq used for the non-const lookup
        // and crp for the const one below.
        return bmq((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.@base.IInterface* GetInterfaceConst(mi.@base.df* self, mi.@base.Uuid* interface_id)
    {
        return crp((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.@base.IInterface* GetInterface(mi.@base.dg* self, mi.@base.Uuid* interface_id)
    {
        // For this type, bms serves the non-const lookup and crq the const one.
        return bms((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.@base.IInterface* GetInterfaceConst(mi.@base.dg* self, mi.@base.Uuid* interface_id)
    {
        return crq((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.neuraylib.IGeneral_configuration* GetGeneralConfiguration(mi.@base.dh* self)
    {
        return (mi.neuraylib.IGeneral_configuration*)*(long*)self;
    }

    internal static unsafe mi.@base.dh* SetGeneralConfiguration(mi.@base.dh* self, mi.neuraylib.IGeneral_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        // Returning self lets callers chain further calls on the same handle.
        return self;
    }

    internal static unsafe mi.@base.IInterface* GetInterface(mi.@base.di* self, mi.@base.Uuid* interface_id)
    {
        // For this type, bmo and cro form the non-const and const pair.
        return bmo((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.@base.IInterface* GetInterfaceConst(mi.@base.di* self, mi.@base.Uuid* interface_id)
    {
        return cro((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.neuraylib.IVersion* GetVersion(mi.@base.dm* self)
    {
        // Reads the slot unchecked; HasVersion further down tests the same slot for zero.
        return (mi.neuraylib.IVersion*)*(long*)self;
    }

    internal static unsafe mi.@base.dm* SetVersion(mi.@base.dm* self, mi.neuraylib.IVersion* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    /// <summary>
    /// Session iterators compare equal only when they point at the same element address.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessionConstIteratorNotEqual(std.ay* self, std.ay* _Right)
    {
        // Only the first 8-byte slot is compared, so any later bytes of the two objects play no
        // part.
        return *(long*)self != *(long*)_Right;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** SessionIteratorDereference(std.az* self)
    {
        // The cast returns the element address held in the first slot with no bounds check, so for
        // an end position it returns that end address, which must not be read through.
        return (BoostActiveSessionInformation_Unmanaged**)*(long*)self;
    }

    /// <summary>
    /// Copies whatever self holds in its first slot into result and returns result, so the caller
    /// supplies the storage for the returned value.
    /// </summary>
    internal static unsafe std.az* SessionVectorBegin(std.dp* self, std.az* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal static unsafe void DestroySessionVector(std.dp* self)
    {
        // All teardown happens in bll, and this helper adds no steps before or after it.
        bll(self);
    }

    /// <summary>
    /// The node address comes from self's first slot and 32 is added to it with no null check, so a
    /// slot holding zero yields address 32.
    /// </summary>
    internal static unsafe std.dq* MapIteratorDereference(std.bd* self)
    {
        // A map node's value begins 32 bytes into the node, after the link pointers and the color
        // and nil bytes.
        return (std.dq*)(*(long*)self + 32L);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MapConstIteratorNotEqual(std.be* self, std.be* _Right)
    {
        // This is the same single-slot comparison used for session iterators.
        return *(long*)self != *(long*)_Right;
    }

    /// <summary>
    /// result receives self's first slot unchanged, in the same way as SessionVectorBegin.
    /// </summary>
    internal static unsafe std.bd* MapBegin(std.dr* self, std.bd* result)
    {
        *(long*)result = *(long*)self;
        return result;
    }

    internal static unsafe mi.neuraylib.IHost_callback* GetHostCallback(mi.@base.ds* self)
    {
        return (mi.neuraylib.IHost_callback*)*(long*)self;
    }

    /// <summary>
    /// The parameterless constructors write zero, so the matching Has method returns false until a
    /// pointer is stored, and one of them must run before any Get.
    /// </summary>
    internal static unsafe mi.@base.ds* ConstructHostCallbackHandle(mi.@base.ds* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.neuraylib.INetwork_configuration* GetNetworkConfiguration(mi.@base.dt* self)
    {
        return (mi.neuraylib.INetwork_configuration*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasNetworkConfiguration(mi.@base.dt* self)
    {
        // Tests the same slot that ConstructNetworkConfigurationHandle zeroes and that the pointer
        // constructor sets.
        return *(long*)self != 0L;
    }

    internal static unsafe mi.@base.dt* ConstructNetworkConfigurationHandle(mi.@base.dt* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.bridge.IApplication_session_handler* GetSessionHandler(mi.@base.du* self)
    {
        return (mi.bridge.IApplication_session_handler*)*(long*)self;
    }

    internal static unsafe mi.@base.du* ConstructSessionHandlerHandle(mi.@base.du* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.bridge.IIray_bridge_application* GetBridgeApplication(mi.@base.dv* self)
    {
        return (mi.bridge.IIray_bridge_application*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasBridgeApplication(mi.@base.dv* self)
    {
        // Returns true only after a constructor or swap has put a nonzero pointer into the slot.
        return *(long*)self != 0L;
    }

    internal static unsafe mi.@base.dv* ConstructBridgeApplicationHandle(mi.@base.dv* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.bridge.IIray_bridge_server* GetBridgeServer(mi.@base.dw* self)
    {
        return (mi.bridge.IIray_bridge_server*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasBridgeServer(mi.@base.dw* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe mi.@base.dw* ConstructBridgeServerHandle(mi.@base.dw* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.http.IServer* GetHttpServer(mi.@base.dx* self)
    {
        return (mi.http.IServer*)*(long*)self;
    }

    /// <summary>
    /// Has the same body as GetHttpServer, and both return the stored pointer unchanged.
    /// </summary>
    internal static unsafe mi.http.IServer* GetHttpServerConst(mi.@base.dx* self)
    {
        return (mi.http.IServer*)*(long*)self;
    }

    internal static unsafe mi.@base.dx* ConstructHttpServerHandle(mi.@base.dx* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.http.IFactory* GetHttpFactory(mi.@base.dy* self)
    {
        return (mi.http.IFactory*)*(long*)self;
    }

    internal static unsafe mi.@base.dy* ConstructHttpFactoryHandle(mi.@base.dy* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.neuraylib.INeuray* GetNeuray(mi.@base.dz* self)
    {
        return (mi.neuraylib.INeuray*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasNeuray(mi.@base.dz* self)
    {
        // A handle built by ConstructNeurayHandle without arguments reports false here until
        // SwapNeurayHandle or the pointer constructor fills it.
        return *(long*)self != 0L;
    }

    internal static unsafe mi.@base.dz* ConstructNeurayHandle(mi.@base.dz* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.neuraylib.ILibrary_authenticator* GetLibraryAuthenticator(mi.@base.er* self)
    {
        return (mi.neuraylib.ILibrary_authenticator*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasLibraryAuthenticator(mi.@base.er* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe mi.@base.er* SetLibraryAuthenticator(mi.@base.er* self, mi.neuraylib.ILibrary_authenticator* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe mi.@base.ILogger* GetLogger(mi.@base.hp* self)
    {
        return (mi.@base.ILogger*)*(long*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasLogger(mi.@base.hp* self)
    {
        // Reads the full slot, and a zeroed slot returns false.
        return *(long*)self != 0L;
    }

    internal static unsafe mi.@base.hp* ConstructLoggerHandle(mi.@base.hp* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe mi.@base.IInterface* GetInterface(mi.@base.cl* self, mi.@base.Uuid* interface_id)
    {
        // For this type, bnk serves the non-const lookup and crv the const one.
        return bnk((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe mi.@base.IInterface* GetInterfaceConst(mi.@base.cl* self, mi.@base.Uuid* interface_id)
    {
        return crv((mi.@base.IInterface*)self, interface_id);
    }

    internal static unsafe uint RetainStatic(mi.@base.cl* self)
    {
        // Always returns 1 and touches nothing, so no count is kept for self.
        return 1u;
    }

    internal static unsafe uint ReleaseStatic(mi.@base.cl* self)
    {
        // Also always returns 1, so a release never reaches zero and nothing is freed through this
        // path.
        return 1u;
    }

    /// <summary>
    /// The three string destructors below are all empty, so running them frees no buffer.
    /// </summary>
    internal static unsafe void DestroyStringStorage(std.jg* self)
    {
    }

    internal static unsafe void DestroyStringPair(std.jk* self)
    {
    }

    internal static unsafe void DestroyStringValue(std.jo* self)
    {
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasVersion(mi.@base.dm* self)
    {
        return *(long*)self != 0L;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessionConstIteratorEqual(std.ay* self, std.ay* _Right)
    {
        // This is the exact negation of SessionConstIteratorNotEqual, so the two never disagree
        // for the same pair.
        return *(long*)self == *(long*)_Right;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** SessionConstIteratorDereference(std.ay* self)
    {
        // Has the same body as the non-const SessionIteratorDereference.
        return (BoostActiveSessionInformation_Unmanaged**)*(long*)self;
    }

    /// <summary>
    /// Advances by one 8-byte element pointer.
    /// </summary>
    internal static unsafe std.az* SessionIteratorIncrement(std.az* self)
    {
        *(long*)self = *(long*)self + 8L;
        // Returning self allows chaining as with prefix increment, and there is no end check, so
        // stepping past the last element is possible.
        return self;
    }

    /// <summary>
    /// _Pvector is ignored and only the element address is kept, so the result carries no link back
    /// to any container.
    /// </summary>
    internal static unsafe std.az* ConstructSessionIterator(std.az* self, BoostActiveSessionInformation_Unmanaged** _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged*** SessionVectorFirst(std.js* self)
    {
        // Returns self's own address, so the first pointer slot sits at offset 0 of self.
        return (BoostActiveSessionInformation_Unmanaged***)self;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged*** SessionVectorFirstConst(std.js* self)
    {
        return (BoostActiveSessionInformation_Unmanaged***)self;
    }

    internal static unsafe std.jt* SessionVectorData(std.js* self)
    {
        // The data and allocator accessors both return self's address unchanged.
        return (std.jt*)self;
    }

    internal static unsafe std.ju* SessionVectorAllocator(std.js* self)
    {
        return (std.ju*)self;
    }

    /// <summary>
    /// This destructor and the orphan and range-destroy methods below are empty, so the session
    /// pointers are never followed and the objects they point to are not destroyed here.
    /// </summary>
    internal static unsafe void DestroySessionVectorPair(std.js* self)
    {
    }

    internal static unsafe void OrphanSessionRange(std.dp* self, BoostActiveSessionInformation_Unmanaged** first, BoostActiveSessionInformation_Unmanaged** last)
    {
    }

    internal static unsafe void DestroySessionRange(std.dp* self, BoostActiveSessionInformation_Unmanaged** _First, BoostActiveSessionInformation_Unmanaged** _Last)
    {
    }

    internal static unsafe std.bd* PrepareMapIterator(std.bd* self)
    {
        // bpe receives self viewed as std.lm, and self is returned once it has finished.
        bpe((std.lm*)self);
        return self;
    }

    internal static unsafe std.dq* MapIteratorArrow(std.bd* self)
    {
        // Uses the same +32 offset as MapIteratorDereference and MapConstIteratorArrow, so these
        // three must stay in step with the node layout.
        return (std.dq*)(*(long*)self + 32L);
    }

    /// <summary>
    /// _Plist is ignored, and only the node address is stored.
    /// </summary>
    internal static unsafe std.bd* ConstructMapIterator(std.bd* self, std.jw* _Pnode, std.jx* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool MapConstIteratorEqual(std.be* self, std.be* _Right)
    {
        return *(long*)self == *(long*)_Right;
    }

    internal static unsafe std.dq* MapConstIteratorArrow(std.be* self)
    {
        return (std.dq*)(*(long*)self + 32L);
    }

    internal static unsafe std.jw** NodeHolderNode(std.jy* self)
    {
        // The node slot and the list accessor below both return self's own address.
        return (std.jw**)self;
    }

    internal static unsafe std.jx* NodeHolderList(std.jy* self)
    {
        return (std.jx*)self;
    }

    /// <summary>
    /// Frees one 88-byte tree node. The size has to match the one used in AllocateNodes.
    /// </summary>
    internal static unsafe void FreeHeldNode(std.jy* self)
    {
        bdc((void*)*(long*)self, 1UL, 88UL);
    }

    /// <summary>
    /// The head node stores its links as left at offset 0, parent at 8, and right at 16.
    /// </summary>
    internal static unsafe std.jw** TreeParentLink(std.dr* self)
    {
        // Adds 8 to the head address held in self, so with the head at 0x2000 the parent link is
        // read from 0x2008.
        return (std.jw**)(*(long*)self + 8L);
    }

    internal static unsafe std.jw** TreeRightLink(std.dr* self)
    {
        // With the head at 0x2000, the right link is read from 0x2010.
        return (std.jw**)(*(long*)self + 16L);
    }

    internal static unsafe std.jw** TreeLeftLink(std.dr* self)
    {
        // No offset is added, so the value returned is the head address itself, which is where the
        // left link lives.
        return (std.jw**)*(long*)self;
    }

    internal static unsafe std.jz* FindKey(std.dr* self, std.jz* result, int* _Keyval)
    {
        // brp fills in result, and this helper only passes result back for chaining.
        brp(self, result, _Keyval);
        return result;
    }

    /// <summary>
    /// Swaps the two raw pointers. No retain or release happens, so ownership moves along with the
    /// pointer.
    /// </summary>
    internal static unsafe void SwapHostCallbackHandle(mi.@base.ds* self, mi.@base.ds* other)
    {
        // The old value must be saved before self is overwritten, otherwise both slots would end
        // up holding other's pointer.
        var current = (mi.neuraylib.IHost_callback*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    /// <summary>
    /// ptr is stored as it is, so the handle starts non-empty whenever ptr is not null.
    /// </summary>
    internal static unsafe mi.@base.ds* ConstructHostCallbackHandle(mi.@base.ds* self, mi.neuraylib.IHost_callback* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapNetworkConfigurationHandle(mi.@base.dt* self, mi.@base.dt* other)
    {
        // Swaps the two slots in the same three steps as SwapHostCallbackHandle, again with no
        // retain or release.
        var current = (mi.neuraylib.INetwork_configuration*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.dt* ConstructNetworkConfigurationHandle(mi.@base.dt* self, mi.neuraylib.INetwork_configuration* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapSessionHandlerHandle(mi.@base.du* self, mi.@base.du* other)
    {
        var current = (mi.bridge.IApplication_session_handler*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.du* ConstructSessionHandlerHandle(mi.@base.du* self, mi.bridge.IApplication_session_handler* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapBridgeApplicationHandle(mi.@base.dv* self, mi.@base.dv* other)
    {
        // The saved value goes into other last, so neither pointer is lost during the exchange.
        var current = (mi.bridge.IIray_bridge_application*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.dv* ConstructBridgeApplicationHandle(mi.@base.dv* self, mi.bridge.IIray_bridge_application* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapBridgeServerHandle(mi.@base.dw* self, mi.@base.dw* other)
    {
        var current = (mi.bridge.IIray_bridge_server*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.dw* ConstructBridgeServerHandle(mi.@base.dw* self, mi.bridge.IIray_bridge_server* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapHttpServerHandle(mi.@base.dx* self, mi.@base.dx* other)
    {
        var current = (mi.http.IServer*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.dx* ConstructHttpServerHandle(mi.@base.dx* self, mi.http.IServer* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapHttpFactoryHandle(mi.@base.dy* self, mi.@base.dy* other)
    {
        var current = (mi.http.IFactory*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.dy* ConstructHttpFactoryHandle(mi.@base.dy* self, mi.http.IFactory* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapNeurayHandle(mi.@base.dz* self, mi.@base.dz* other)
    {
        // Swapping with a zeroed handle moves the pointer out and leaves self empty, which
        // HasNeuray then reports as false.
        var current = (mi.neuraylib.INeuray*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.dz* ConstructNeurayHandle(mi.@base.dz* self, mi.neuraylib.INeuray* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void SwapLoggerHandle(mi.@base.hp* self, mi.@base.hp* other)
    {
        var current = (mi.@base.ILogger*)*(long*)self;
        *(long*)self = *(long*)other;
        *(long*)other = (long)current;
    }

    internal static unsafe mi.@base.hp* ConstructLoggerHandle(mi.@base.hp* self, mi.@base.ILogger* ptr)
    {
        *(long*)self = (long)ptr;
        return self;
    }

    internal static unsafe void DestroyStringBuffer(std.jo._Bxty* self)
    {
    }

    /// <summary>
    /// Returns result without writing to it and ignores self and nil, so the caller gets back
    /// whatever result already held.
    /// </summary>
    internal static unsafe std.kp* SelectStringAllocator(std.kp* self, std.kp* result, std._Nil nil)
    {
        return result;
    }

    internal static unsafe std.kp* StringAllocator(std.jg* self)
    {
        // The allocator accessor returns self's address cast to the allocator type.
        return (std.kp*)self;
    }

    internal static unsafe std.kp* StringAllocatorConst(std.jg* self)
    {
        return (std.kp*)self;
    }

    /// <summary>
    /// One byte per char. The true flag is passed on to bdb unchanged.
    /// </summary>
    internal static unsafe sbyte* AllocateChars(std.ku* self, ulong _Count)
    {
        return (sbyte*)bdb(_Count, 1UL, true);
    }

    internal static unsafe void DeallocateChars(std.ku* self, sbyte* _Ptr, ulong _Count)
    {
        // Frees with element size 1, the same size AllocateChars asks bdb for, and _Count must be
        // the count used at allocation.
        bdc(_Ptr, _Count, 1UL);
    }

    internal static unsafe std.ku* ConstructCharAllocator(std.ku* self)
    {
        return self;
    }

    internal static unsafe std.dq* ForwardMapValue(std.dq* _Val)
    {
        // The forward, move and pass helpers in this file all return their argument unchanged,
        // because passing a raw pointer is a plain copy.
        return _Val;
    }

    internal static unsafe std.jt* SessionPairData(std.kx* self)
    {
        return (std.jt*)self;
    }

    internal static unsafe std.ju* SessionPairAllocator(std.kx* self)
    {
        return (std.ju*)self;
    }

    internal static unsafe void SessionConstIteratorCompat(std.ay* self, std.ay* other)
    {
    }

    /// <summary>
    /// There is no end check: after three calls starting from 0x1000 the slot holds 0x1018,
    /// whatever the element count.
    /// </summary>
    internal static unsafe std.ay* SessionConstIteratorIncrement(std.ay* self)
    {
        *(long*)self = *(long*)self + 8L;
        return self;
    }

    internal static unsafe std.ay* ConstructSessionConstIterator(std.ay* self, BoostActiveSessionInformation_Unmanaged** _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe void DeallocateSessions(std.ju* self, BoostActiveSessionInformation_Unmanaged** _Ptr, ulong _Count)
    {
        // The element size of 8 matches AllocateSessions, which asks bdb for _Count elements of 8.
        bdc(_Ptr, _Count, 8UL);
    }

    internal static unsafe std.jt* SessionVectorDataConst(std.js* self)
    {
        return (std.jt*)self;
    }

    internal static unsafe ulong SessionVectorMaxSize(std.dp* self)
    {
        // Maximum element count for 8-byte elements: ulong.MaxValue / 8 = 2305843009213693951.
        return 2305843009213693951UL;
    }

    internal static unsafe std.kz* TreeNodePair(std.ky* self)
    {
        return (std.kz*)self;
    }

    internal static unsafe std.jx* TreeData(std.kz* self)
    {
        return (std.jx*)self;
    }

    internal static unsafe std.be* PrepareMapConstIterator(std.be* self)
    {
        // Does the same as PrepareMapIterator: bpe runs on self, and self is returned.
        bpe((std.lm*)self);
        return self;
    }

    internal static unsafe std.be* ConstructMapConstIterator(std.be* self, std.jw* _Pnode, std.jx* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal static unsafe void DeallocateNodes(std.la* self, std.jw* _Ptr, ulong _Count)
    {
        // 88 is the node size used by every allocation and free of tree nodes in this file.
        bdc(_Ptr, _Count, 88UL);
    }

    internal static unsafe std.jw** NodeHolderNodeConst(std.jy* self)
    {
        return (std.jw**)self;
    }

    internal static unsafe std.la* NodeHolderAllocator(std.jy* self)
    {
        return (std.la*)self;
    }

    internal static unsafe void FreeNode(std.jy* self, std.jw* _Pnode)
    {
        // Always frees exactly one 88-byte node, taking the node directly instead of reading it
        // from the holder's slot as FreeHeldNode does.
        bdc(_Pnode, 1UL, 88UL);
    }

    internal static unsafe std.jw** NodeLeft(std.jw* _Pnode)
    {
        // The left link is the node's first field, so its address is the node address itself.
        return (std.jw**)_Pnode;
    }

    internal static unsafe std.kp* StringPairAllocator(std.jk* self)
    {
        return (std.kp*)self;
    }

    internal static unsafe std.kp* StringPairAllocatorConst(std.jk* self)
    {
        return (std.kp*)self;
    }

    internal static unsafe std.ku* ConvertCharAllocator(std.ku* self, std.ku* _Al)
    {
        // Nothing is copied from _Al, and self is returned unchanged.
        return self;
    }

    internal static unsafe void DeallocateChars(std.kp* self, sbyte* _Ptr, ulong _Count)
    {
        // Uses the same 1-byte element size as the other char frees.
        bdc(_Ptr, _Count, 1UL);
    }

    internal static unsafe std.jo._Bxty* StringBuffer(std.jg* self)
    {
        return (std.jo._Bxty*)self;
    }

    internal static unsafe std.jo* StringValue(std.jg* self)
    {
        return (std.jo*)self;
    }

    internal static unsafe std.jo* StringValueConst(std.jg* self)
    {
        return (std.jo*)self;
    }

    internal static unsafe std.jw* GetIteratorNode(std.lm* self)
    {
        // Reads the node address from the first slot, and zero means no node, as written by the
        // parameterless ConstructIteratorBase.
        return (std.jw*)*(long*)self;
    }

    internal static unsafe std.lm* ConstructIteratorBase(std.lm* self, std.jw* _Pnode, std.jx* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    internal static unsafe std.jt* SessionPairDataConst(std.kx* self)
    {
        return (std.jt*)self;
    }

    internal static unsafe ulong SessionAllocatorMaxSize(std.ju* self, std._Nil nil)
    {
        // Consistent with the 8-byte element limit used in SessionVectorMaxSize.
        return 2305843009213693951UL;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** AllocateSessions(std.ju* self, ulong _Count)
    {
        // A count of 3 passes bdb the values 3 and 8, and the true flag is passed on unchanged as
        // in AllocateChars.
        return (BoostActiveSessionInformation_Unmanaged**)bdb(_Count, 8UL, true);
    }

    internal static unsafe std.ju* SessionVectorAllocatorConst(std.js* self)
    {
        return (std.ju*)self;
    }

    internal static unsafe void DeallocateSessions(std.lp* self, BoostActiveSessionInformation_Unmanaged** _Ptr, ulong _Count)
    {
        // The free uses the same size of 8 as both AllocateSessions overloads.
        bdc(_Ptr, _Count, 8UL);
    }

    internal static unsafe std.la* TreeNodeAllocator(std.kz* self)
    {
        return (std.la*)self;
    }

    internal static unsafe std.jw** NodeLink(std.jw* _Pnode)
    {
        // Has the same body as NodeLeft and returns the node address as the link address.
        return (std.jw**)_Pnode;
    }

    internal static unsafe void DeallocateNodes(std.lq* self, std.jw* _Ptr, ulong _Count)
    {
        bdc(_Ptr, _Count, 88UL);
    }

    internal static unsafe std.jx* NodeHolderListConst(std.jy* self)
    {
        return (std.jx*)self;
    }

    /// <summary>
    /// Stores the node returned by bqg into the holder's first slot.
    /// </summary>
    internal static unsafe void ResetHeldNode(std.jy* self)
    {
        *(long*)self = (long)bqg(self);
    }

    internal static unsafe std.jo* StringPairValue(std.jk* self)
    {
        return (std.jo*)self;
    }

    internal static unsafe std.jo* StringPairValueConst(std.jk* self)
    {
        return (std.jo*)self;
    }

    internal static unsafe ulong MaxSizeLimit(std.cn* self)
    {
        // The largest size minus one, 18446744073709551614, so that one value stays free as a
        // sentinel.
        return 18446744073709551614UL;
    }

    [SpecialName]
    internal static unsafe std.lj* CopyEmptyAllocator(std.lj* self, std.lj* other)
    {
        return self;
    }

    [SpecialName]
    internal static unsafe std.ku* ConstructCharAllocator(std.ku* self, std.ku* other)
    {
        return self;
    }

    internal static unsafe std.ju* SessionPairAllocatorConst(std.kx* self)
    {
        return (std.ju*)self;
    }

    internal static unsafe ulong SessionAllocatorMaxSize(std.lp* _Al)
    {
        return 2305843009213693951UL;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** AllocateSessions(std.lp* self, ulong _Count)
    {
        return (BoostActiveSessionInformation_Unmanaged**)bdb(_Count, 8UL, true);
    }

    internal static unsafe std.kz* TreeNodePairConst(std.ky* self)
    {
        return (std.kz*)self;
    }

    internal static unsafe std.jx* TreeDataConst(std.kz* self)
    {
        return (std.jx*)self;
    }

    internal static unsafe ulong CharAllocatorMaxSize(std.kp* self, std._Nil nil)
    {
        // For 1-byte elements the limit is the full range, which is ulong.MaxValue divided by 1.
        return ulong.MaxValue;
    }

    internal static unsafe sbyte* AllocateChars(std.kp* self, ulong _Count)
    {
        return (sbyte*)bdb(_Count, 1UL, true);
    }

    internal static unsafe ulong RawSessionAllocatorMaxSize(std.lp* self)
    {
        return 2305843009213693951UL;
    }

    internal static unsafe std.jw* AllocateNodes(std.la* self, ulong _Count)
    {
        // A count of 2 passes bdb the values 2 and 88, and such a block is freed by
        // DeallocateNodes with the same count and size.
        return (std.jw*)bdb(_Count, 88UL, true);
    }

    internal static unsafe ulong CharAllocatorMaxSize(std.ku* _Al)
    {
        return ulong.MaxValue;
    }

    internal static unsafe std.jw* AllocateNodes(std.lq* self, ulong _Count)
    {
        return (std.jw*)bdb(_Count, 88UL, true);
    }

    internal static unsafe ulong RawCharAllocatorMaxSize(std.ku* self)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// Does nothing and has no side effects.
    /// </summary>
    internal static void NoOperation()
    {
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** ForwardSession(BoostActiveSessionInformation_Unmanaged** _Val)
    {
        return _Val;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** UnfancySession(BoostActiveSessionInformation_Unmanaged** _Ptr)
    {
        return _Ptr;
    }

    /// <summary>
    /// A null destination is skipped. Otherwise the 8-byte pointer is copied.
    /// </summary>
    internal static unsafe void ConstructSessionAt(std.ju* self, BoostActiveSessionInformation_Unmanaged** _Ptr, BoostActiveSessionInformation_Unmanaged** value)
    {
        // The null check lets a null slot be skipped without touching memory, but value itself is
        // read unchecked.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe void CopySessionAt(std.ju* self, BoostActiveSessionInformation_Unmanaged** _Ptr, BoostActiveSessionInformation_Unmanaged** value)
    {
        // Does the same 8-byte copy as ConstructSessionAt, so only the pointer is copied and never
        // the object it points to.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe std.mb* FindKey(std.cz* self, std.mb* result, int* _Keyval)
    {
        // btl fills in result, and result is returned for chaining.
        btl(self, result, _Keyval);
        return result;
    }

    internal static unsafe std.kp* ForwardStringAllocator(std.kp* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.cn* ForwardCompressedValue(std.cn* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Empty, so no element in the range from _First to _Last is destroyed or changed.
    /// </summary>
    internal static unsafe void DestroySessionRange(BoostActiveSessionInformation_Unmanaged** _First, BoostActiveSessionInformation_Unmanaged** _Last, std.ju* _Al)
    {
    }

    internal static unsafe std.dq* MoveMapValue(std.dq* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Empty, so the map value at _Ptr is left in place.
    /// </summary>
    internal static unsafe void DestroyMapValueAt(std.la* self, std.dq* _Ptr)
    {
    }

    internal static unsafe std.kp* ConstructStringAllocatorFrom(std.kp* self, std.ku* _Right)
    {
        // _Right is not read, and self comes back unchanged.
        return self;
    }

    internal static unsafe sbyte** ForwardCharPointer(sbyte** _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyCharPointerAt(std.kp* self, sbyte** _Ptr)
    {
    }

    internal static unsafe sbyte* UnfancyChars(sbyte* _Ptr)
    {
        return _Ptr;
    }

    internal static unsafe void ConstructCharPointerAt(std.kp* self, sbyte** _Ptr, sbyte** value)
    {
        // Copies one pointer-sized value into the slot only when the slot address is not null.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe std.jw** ForwardNodePointer(std.jw** _Val)
    {
        return _Val;
    }

    internal static unsafe void DestroyNodePointerAt(std.la* self, std.jw** _Ptr)
    {
    }

    internal static unsafe void SwapChars(sbyte* _Left, sbyte* _Right)
    {
        // The temporary keeps _Left's byte, so even when both pointers are equal the byte ends up
        // unchanged.
        sbyte temp = *_Left;
        *_Left = *_Right;
        *_Right = temp;
    }

    internal static unsafe void ConstructNodePointerAt(std.la* self, std.jw** _Ptr, std.jw** value)
    {
        // The null check guards only the destination, and value is dereferenced as given.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe mi.@base.IInterface* GetInterfacePointer(mi.@base.me* self)
    {
        // Returns the raw slot value, and HasInterfacePointer tests that same slot.
        return (mi.@base.IInterface*)*(long*)self;
    }

    internal static unsafe mi.@base.me* SetInterfacePointer(mi.@base.me* self, mi.@base.IInterface* ptr)
    {
        *(long*)self = (long)ptr;
        // Stores ptr without retaining it and returns self.
        return self;
    }

    internal static unsafe std.ju* ConstructSessionAllocator(std.ju* self)
    {
        return self;
    }

    internal static unsafe std.kp* ConstructStringAllocator(std.kp* self)
    {
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasInterfacePointer(mi.@base.me* self)
    {
        return *(long*)self != 0L;
    }

    internal static unsafe std.lp* ConstructRawSessionAllocator(std.lp* self)
    {
        return self;
    }

    internal static unsafe std.jo._Bxty* ConstructStringBuffer(std.jo._Bxty* self)
    {
        return self;
    }

    internal static unsafe std.az* SeekWrappedSessionIterator(std.az* _Iter, BoostActiveSessionInformation_Unmanaged** _Right)
    {
        *(long*)_Iter = (long)_Right;
        return _Iter;
    }

    internal static unsafe std._Really_trivial_ptr_iterator_tag* ReallyTrivialIteratorTag(std._Really_trivial_ptr_iterator_tag* self, BoostActiveSessionInformation_Unmanaged*** first, BoostActiveSessionInformation_Unmanaged*** last)
    {
        // first and last are never read, and self is returned unchanged.
        return self;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** MoveSession(BoostActiveSessionInformation_Unmanaged** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ConstructSessionInPlace(std.lp* _Al, BoostActiveSessionInformation_Unmanaged** _Ptr, BoostActiveSessionInformation_Unmanaged** value)
    {
        // The same null-guarded 8-byte copy as the other session slot constructors.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** PassSession(BoostActiveSessionInformation_Unmanaged** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void CopySessionInPlace(std.lp* _Al, BoostActiveSessionInformation_Unmanaged** _Ptr, BoostActiveSessionInformation_Unmanaged** value)
    {
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe std.kp* MoveStringAllocator(std.kp* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Empty, and the tag argument changes nothing about the outcome.
    /// </summary>
    internal static unsafe void DestroySessionRange(BoostActiveSessionInformation_Unmanaged** first, BoostActiveSessionInformation_Unmanaged** last, std.ju* allocator, std.bi tag)
    {
    }

    internal static unsafe void DestroyMapValueInPlace(std.lq* _Al, std.dq* _Ptr)
    {
    }

    internal static unsafe std.ku* ForwardCharAllocator(std.ku* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyCharPointerInPlace(std.ku* _Al, sbyte** _Ptr)
    {
    }

    internal static unsafe sbyte** MoveCharPointer(sbyte** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ConstructCharPointerInPlace(std.ku* _Al, sbyte** _Ptr, sbyte** value)
    {
        // Writes only when _Ptr is not null, in the same way as ConstructCharPointerAt.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe void DestroyNodePointerInPlace(std.lq* _Al, std.jw** _Ptr)
    {
    }

    internal static unsafe std.ka* ForwardKeyComparer(std.ka* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std._Zero_then_variadic_args_t* ForwardZeroArgsTag(std._Zero_then_variadic_args_t* _Arg)
    {
        return _Arg;
    }

    internal static unsafe sbyte* ForwardChars(sbyte* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.jw** MoveNodePointer(std.jw** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ConstructNodePointerInPlace(std.lq* _Al, std.jw** _Ptr, std.jw** value)
    {
        // Copies the node pointer value into the slot, and no node is allocated or linked here.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** UnwrapSessionIterator(std.az* self)
    {
        // Returns the element address from the first slot as the plain pointer.
        return (BoostActiveSessionInformation_Unmanaged**)*(long*)self;
    }

    internal static unsafe std.az* SeekSessionIterator(std.az* self, BoostActiveSessionInformation_Unmanaged** _Right)
    {
        *(long*)self = (long)_Right;
        return self;
    }

    internal static unsafe std.la* ConstructNodeAllocator(std.la* self)
    {
        return self;
    }

    internal static unsafe std.ka* NodeHolderComparer(std.jy* self)
    {
        // The comparer accessor returns self's own address.
        return (std.ka*)self;
    }

    internal static unsafe std.ka* NodeHolderComparerConst(std.jy* self)
    {
        return (std.ka*)self;
    }

    /// <summary>
    /// Stores the node that bvj finds for the key. Compare the result against the end iterator to
    /// tell whether the key was found.
    /// </summary>
    internal static unsafe std.bd* MapFind(std.dr* self, std.bd* result, int* _Keyval)
    {
        *(long*)result = (long)bvj(self, _Keyval);
        return result;
    }

    internal static unsafe std.kp* ConstructStringAllocator(std.kp* self, std.kp* _Right)
    {
        return self;
    }

    /// <summary>
    /// Keys are plain ints in ascending order, so equal keys compare as not less in either
    /// direction.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool KeyLess(std.ka* self, int* _Left, int* _Right)
    {
        // Strict less-than: for keys 3 and 5, (3, 5) gives true, while (5, 3) and (5, 5) both give
        // false.
        return *_Left < *_Right;
    }

    internal static unsafe std.ka* TreeComparer(std.ky* self)
    {
        return (std.ka*)self;
    }

    internal static unsafe std.ka* TreeComparerConst(std.ky* self)
    {
        return (std.ka*)self;
    }

    internal static unsafe std.lq* ConstructRawNodeAllocator(std.lq* self)
    {
        return self;
    }

    internal static unsafe int* TreeKeyOf(std.dr* self, std.dq* _Val)
    {
        // The int key sits at offset 0 of the value, so the value's address serves as the key's
        // address, and MapValueKey does the same.
        return (int*)_Val;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** ForwardSessionArgument(BoostActiveSessionInformation_Unmanaged** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ConstructSessionSlot(std.lp* self, BoostActiveSessionInformation_Unmanaged** _Ptr, BoostActiveSessionInformation_Unmanaged** value)
    {
        // Skips a null destination and otherwise copies one pointer-sized value.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe void CopySessionSlot(std.lp* self, BoostActiveSessionInformation_Unmanaged** _Ptr, BoostActiveSessionInformation_Unmanaged** value)
    {
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe int* ForwardKey(int* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Stores the key's address rather than its value, so the key must stay valid for as long as
    /// the tuple is used, and GetKeyFromTuple reads that address back.
    /// </summary>
    internal static unsafe std.nv* ConstructKeyTuple(std.nv* self, int* key)
    {
        *(long*)self = (long)key;
        return self;
    }

    internal static unsafe std.cy* ForwardEmptyTuple(std.cy* self)
    {
        return self;
    }

    /// <summary>
    /// Empty, so no destructor runs for the value.
    /// </summary>
    internal static unsafe void DestroyMapValue(std.lq* self, std.dq* _Ptr)
    {
    }

    internal static unsafe std.bd* ForwardMapIterator(std.bd* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void DestroyCharPointer(std.ku* self, sbyte** _Ptr)
    {
    }

    internal static unsafe void CopyCharPointerInPlace(std.ku* self, sbyte** _Ptr, sbyte** value)
    {
        // Copies the char pointer itself, never the characters it points to.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged** CopySessionSource(BoostActiveSessionInformation_Unmanaged** _Src)
    {
        return _Src;
    }

    internal static unsafe BoostActiveSessionInformation_Unmanaged*** StoreSessionPointer(BoostActiveSessionInformation_Unmanaged*** _Dest, BoostActiveSessionInformation_Unmanaged** _Src)
    {
        *(long*)_Dest = (long)_Src;
        return _Dest;
    }

    internal static unsafe void DestroyNodePointer(std.lq* self, std.jw** _Ptr)
    {
    }

    internal static unsafe void CopyNodePointerInPlace(std.lq* self, std.jw** _Ptr, std.jw** value)
    {
        // Skips a null destination, as the other slot copy helpers do.
        if (_Ptr != null)
        {
            *(long*)_Ptr = *(long*)value;
        }
    }

    internal static unsafe int* MapValueKey(std.dq* _Val)
    {
        return (int*)_Val;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TreeKeyLess(std.dr* self, int* _Left, int* _Right)
    {
        // Uses the same strict comparison as KeyLess, and self is not read.
        return *_Left < *_Right;
    }

    internal static unsafe std.be* ForwardMapConstIterator(std.be* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.nv* ConstructKeyTupleFromArgument(std.nv* self, int* _This_arg)
    {
        *(long*)self = (long)_This_arg;
        return self;
    }

    internal static unsafe std.piecewise_construct_t* ForwardPiecewiseTag(std.piecewise_construct_t* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.nv* ForwardKeyTuple(std.nv* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.cy* MoveEmptyTuple(std.cy* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bd* MoveMapIterator(std.bd* _Arg)
    {
        return _Arg;
    }

    internal static unsafe bool* ForwardFlag(bool* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.be* ReleaseMapConstIterator(std.be* self)
    {
        // bwc runs on self viewed as std.lm, and self is then returned.
        bwc((std.lm*)self);
        return self;
    }

    internal static unsafe std.be* ConstructMapConstIterator(std.be* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe void FreeNodeStorage(std.jy* self, std.jw* _Pnode)
    {
        // Frees one node of 88 bytes, the same size as every other node free.
        bdc(_Pnode, 1UL, 88UL);
    }

    internal static unsafe void FreeTreeNode(std.dr* self, std.jw* _Newnode)
    {
        // Uses the same one-node, 88-byte free for _Newnode.
        bdc(_Newnode, 1UL, 88UL);
    }

    internal static unsafe std.lm* ConstructIteratorBase(std.lm* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal static unsafe std.cy* ConstructEmptyTuple(std.cy* self, std._Exact_args_t exact)
    {
        return self;
    }

    internal static unsafe std.nx* ConstructKeyStorage(std.nx* self, int* _Arg)
    {
        *(long*)self = (long)_Arg;
        return self;
    }

    internal static unsafe std.dq* PassMapValue(std.dq* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bd* ReleaseMapIterator(std.bd* self)
    {
        // Calls the same bwc as ReleaseMapConstIterator, and self is returned.
        bwc((std.lm*)self);
        return self;
    }

    internal static unsafe ulong TreeMaxSize(std.dr* self)
    {
        // Maximum node count for 88-byte nodes: ulong.MaxValue / 88 = 209622091746699450.
        return 209622091746699450UL;
    }

    internal static unsafe ulong NodeAllocatorMaxSize(std.la* self, std._Nil nil)
    {
        // Matches the 88-byte node limit in TreeMaxSize.
        return 209622091746699450UL;
    }

    internal static unsafe std.la* NodeHolderAllocatorConst(std.jy* self)
    {
        return (std.la*)self;
    }

    internal static unsafe std.la* TreeNodeAllocatorConst(std.kz* self)
    {
        return (std.la*)self;
    }

    internal static unsafe ulong NodeAllocatorMaxSize(std.lq* _Al)
    {
        return 209622091746699450UL;
    }

    internal static unsafe ulong RawNodeAllocatorMaxSize(std.lq* self)
    {
        return 209622091746699450UL;
    }

    internal static unsafe std.jw* PassTreeNode(std.dr* self, std.jw* _Node, std.dq* value)
    {
        // _Node is returned untouched, and value is neither read nor written into it.
        return _Node;
    }

    internal static unsafe std.nv* MoveKeyTuple(std.nv* _Arg)
    {
        // Returns the tuple pointer unchanged.
        return _Arg;
    }

    /// <summary>
    /// The tuple's first slot holds a pointer to the key, not the key itself.
    /// </summary>
    internal static unsafe int* GetKeyFromTuple(std.nv* _Tuple)
    {
        return (int*)*(long*)_Tuple;
    }
}
