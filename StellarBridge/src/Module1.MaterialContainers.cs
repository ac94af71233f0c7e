/*
 * Provides small pointer-level helpers that the interop layer uses for native containers and for
 * the slots that own material data. Many members work on an 8-byte slot: they read the address
 * stored in it, overwrite it, or reinterpret it as another pointer type. Others turn the byte
 * distance between two stored addresses into an element count using fixed element sizes. The
 * AgqPointer, AjrPointer, AjqPointer and RhPointer helpers read the held address, pass it to a
 * release routine such as juw, kib, kic or kid with flag 3 when it is nonzero, and then clear or
 * replace the slot. The Delete helpers run a type's cleanup and free the block when bit 0 of flags
 * is set, while the matching Dispose helpers run only the cleanup.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;

internal partial class Module1
{
/// <summary>
/// Reinterprets the qz pointer as a TextureHandle pointer. The address is not changed and nothing
/// is read, so the caller must already know the memory holds a TextureHandle.
/// </summary>
internal static unsafe Stellar.TextureHandle* AsHandle(Stellar.detail.qz* self) {
  return (Stellar.TextureHandle*)self;
}

/// <summary>
/// Reads the first four bytes at self as an int. Whatever follows those four bytes is ignored.
/// </summary>
internal static unsafe int ReadInt(Stellar.KlValue* self) {
  return *(int*)self;
}

/// <summary>
/// Reinterprets the same address as an AgoBuffer. DisposeAlf relies on the same equivalence when it
/// hands an alf to jcm.
/// </summary>
internal static unsafe Stellar.AgoBuffer* AsAgo(Stellar.detail.alf* self) {
  return (Stellar.AgoBuffer*)self;
}

/// <summary>
/// Reinterprets the same address as a Texture. DisposeRx relies on the same equivalence when it
/// hands an rx to mge.
/// </summary>
internal static unsafe Stellar.Texture* AsTexture(Stellar.detail.rx* self) {
  return (Stellar.Texture*)self;
}

internal static unsafe Stellar.AiqBuffer* AsAiq(Stellar.detail.alg* self) {
  return (Stellar.AiqBuffer*)self;
}

/// <summary>
/// The qx block is treated as a PBRMaterial at the same address, and no data is converted.
/// </summary>
internal static unsafe Stellar.PBRMaterial* AsPbrMaterial(Stellar.detail.qx* self) {
  return (Stellar.PBRMaterial*)self;
}

internal static unsafe Stellar.ReBuffer* AsRe(Stellar.detail.qy* self) {
  return (Stellar.ReBuffer*)self;
}

/// <summary>
/// This has the same body as AsHandle, so both return the qz address unchanged, typed as a
/// TextureHandle.
/// </summary>
internal static unsafe Stellar.TextureHandle* AsHandleView(Stellar.detail.qz* self) {
  return (Stellar.TextureHandle*)self;
}

internal static unsafe void ReleaseSbyteRange(sbyte** _First, sbyte** _Last) {
}

internal static unsafe void ReleaseSbyteRangeChecked(sbyte** _First, sbyte** _Last) {
}

/// <summary>
/// Copies the 8-byte address held at source into self and returns self so calls can be chained.
/// Only the stored address is copied, not the bytes it points at, so self and source then refer to
/// the same buffer.
/// </summary>
internal static unsafe Stellar.bo.__l2.AcdPointer* CopyPointerBits(Stellar.bo.__l2.AcdPointer* self, sbyte** source) {
    *(long*)self = *(long*)source;
  return self;
}

/// <summary>
/// The three pointers are forwarded unchanged to krm, and its result is returned as it is.
/// CopyFloatRangeAlt uses the same routine.
/// </summary>
internal static unsafe float* CopyFloatRange(float* _First, float* _Last, float* _Dest) {
  return krm(_First, _Last, _Dest);
}

/// <summary>
/// The iterator is a slot that holds an address. This reads that 8-byte address and returns it as a
/// float pointer.
/// </summary>
internal static unsafe float* DerefFloatIterator(float** _It) {
  return (float*)*(ulong*)_It;
}

/// <summary>
/// Both arguments are slots, and the difference between their stored addresses is what gets
/// measured. If _Last holds a lower address, the arithmetic shift keeps the sign, so -40 bytes
/// gives -10.
/// </summary>
internal static unsafe long FloatRangeDistance(float** _First, float** _Last) {
  // The byte distance is shifted right by 2 to get a float count, since a float is 4 bytes. For
  // example, 40 bytes gives 10 elements.
  return (*(long*)_Last - *(long*)_First) >> 2;
}

internal static unsafe float* AdvanceFloatIterator(float** _It, long _Off) {
  // The offset is not applied. The result is the iterator's current address whatever _Off is.
  return (float*)*(ulong*)_It;
}

internal static unsafe void ReleaseAgp(Stellar.agp* self) {
}

/// <summary>
/// Writes zero into the slot. After this call IsNullPointer returns true and IsNonNullPointer
/// returns false for the same slot.
/// </summary>
internal static unsafe StdLib.aif* ZeroPointer(StdLib.aif* self) {
  *(long*)self = 0;
  return self;
}

/// <summary>
/// Stores _Ptr into the slot and returns self. Any address already in the slot is overwritten
/// without being passed to a release routine.
/// </summary>
internal static unsafe StdLib.aif* InitPointer(StdLib.aif* self, stlrValue_t* _Ptr) {
  *(long*)self = (long)_Ptr;
  return self;
}

/// <summary>
/// The result is marshaled as a one-byte boolean, so native callers see 0 or 1.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool IsNullPointer(StdLib.aif* _Left, void* nullValue) {
  // Only the stored address is tested against zero. The nullValue argument is not read.
  return *(ulong*)_Left == 0;
}

/// <summary>
/// Returns its argument unchanged. The other PassThrough helpers follow the same rule for their own
/// types.
/// </summary>
internal static unsafe Stellar.FjHandle* PassThroughFj(Stellar.FjHandle* _Arg) {
  return _Arg;
}

internal static unsafe Stellar.AcbHandle* PassThroughAcb(Stellar.AcbHandle* _Arg) {
  return _Arg;
}

/// <summary>
/// Stores the new pointer into _Val and hands back the one it replaced. The caller becomes
/// responsible for the returned pointer.
/// </summary>
internal static unsafe stlrValue_t* SwapPointer(stlrValue_t** _Val, stlrValue_t** _New_val) {
  // The old address has to be read before the store on the next line, because that store
  // overwrites it. For example, if _Val holds A and _New_val holds B, _Val ends up holding B and A
  // is returned. _New_val itself is not cleared.
  long previous = (long)*(ulong*)_Val;
  *(long*)_Val = (long)(*(ulong*)_New_val);
  return (stlrValue_t*)previous;
}

/// <summary>
/// Reads the address stored in the iterator slot and returns it typed as a representation entry.
/// </summary>
internal static unsafe Stellar.AxFMaterialRepresentationInfo* DerefRepresentationIterator(Stellar.AxFMaterialRepresentationInfo** _It) {
  return (Stellar.AxFMaterialRepresentationInfo*)*(ulong*)_It;
}

/// <summary>
/// For example, 130 bytes gives 2 entries, because 130 / 56 leaves a remainder of 18 that is
/// dropped.
/// </summary>
internal static unsafe long RepresentationRangeCount(Stellar.AxFMaterialRepresentationInfo** _First, Stellar.AxFMaterialRepresentationInfo** _Last) {
  // Each representation entry spans 56 bytes, so 112 bytes apart is 2 entries. A distance that is
  // not a multiple of 56 truncates toward zero.
  return (*(long*)_Last - *(long*)_First) / 56;
}

internal static unsafe Stellar.AxFMaterialRepresentationInfo* AdvanceRepresentationIterator(Stellar.AxFMaterialRepresentationInfo** _It, long _Off) {
  return (Stellar.AxFMaterialRepresentationInfo*)*(ulong*)_It;
}

/// <summary>
/// Reads the address stored in the iterator slot and returns it typed as a metadata document.
/// </summary>
internal static unsafe Stellar.AxFMaterialMetadataDocument* DerefDocumentIterator(Stellar.AxFMaterialMetadataDocument** _It) {
  return (Stellar.AxFMaterialMetadataDocument*)*(ulong*)_It;
}

internal static unsafe long DocumentRangeCount(Stellar.AxFMaterialMetadataDocument** _First, Stellar.AxFMaterialMetadataDocument** _Last) {
  // Documents are 32 bytes each, hence the shift by 5. For example, 96 bytes gives 3 documents.
  return (*(long*)_Last - *(long*)_First) >> 5;
}

internal static unsafe Stellar.AxFMaterialMetadataDocument* AdvanceDocumentIterator(Stellar.AxFMaterialMetadataDocument** _It, long _Off) {
  return (Stellar.AxFMaterialMetadataDocument*)*(ulong*)_It;
}

internal static unsafe Stellar.AxFMaterialMetadataProperty* DerefPropertyIterator(Stellar.AxFMaterialMetadataProperty** _It) {
  return (Stellar.AxFMaterialMetadataProperty*)*(ulong*)_It;
}

/// <summary>
/// A negative distance divides toward zero as well, so -120 bytes gives -3.
/// </summary>
internal static unsafe long PropertyRangeCount(Stellar.AxFMaterialMetadataProperty** _First, Stellar.AxFMaterialMetadataProperty** _Last) {
  // Properties are 40 bytes each. For example, 120 bytes gives 3 properties.
  return (*(long*)_Last - *(long*)_First) / 40;
}

internal static unsafe Stellar.AxFMaterialMetadataProperty* AdvancePropertyIterator(Stellar.AxFMaterialMetadataProperty** _It, long _Off) {
  return (Stellar.AxFMaterialMetadataProperty*)*(ulong*)_It;
}

/// <summary>
/// The copy is forwarded to kaq. CopyStringRangeAlt forwards the same three arguments to kcl, so
/// the two names call different routines.
/// </summary>
internal static unsafe Stellar.String* CopyStringRange(Stellar.String* _First, Stellar.String* _Last, Stellar.String* _Dest) {
  return kaq(_First, _Last, _Dest);
}

internal static unsafe Stellar.String* DerefStringIterator(Stellar.String** _It) {
  return (Stellar.String*)*(ulong*)_It;
}

internal static unsafe long StringRangeCount(Stellar.String** _First, Stellar.String** _Last) {
  // String objects are 16 bytes each, hence the shift by 4. For example, 64 bytes gives 4 strings.
  return (*(long*)_Last - *(long*)_First) >> 4;
}

internal static unsafe Stellar.String* AdvanceStringIterator(Stellar.String** _It, long _Off) {
  return (Stellar.String*)*(ulong*)_It;
}

internal static unsafe sbyte** PassThroughSbytePointer(sbyte** _Ptr) {
  return _Ptr;
}

internal static unsafe Stellar.JpHandle* PassThroughJp(Stellar.JpHandle* _Arg) {
  return _Arg;
}

/// <summary>
/// The copy is forwarded to ksc, the same routine CopySbyteRangeChecked calls, while
/// CopySbyteRangeAlt calls ksl.
/// </summary>
internal static unsafe sbyte* CopySbyteRange(sbyte* _First, sbyte* _Last, sbyte* _Dest) {
  return ksc(_First, _Last, _Dest);
}

internal static unsafe sbyte* DerefSbyteIterator(sbyte** _It) {
  return (sbyte*)*(ulong*)_It;
}

internal static unsafe long SbyteRangeDistance(sbyte** _First, sbyte** _Last) {
  // Sbyte elements are 1 byte each, so the byte distance is already the element count.
  return *(long*)_Last - *(long*)_First;
}

internal static unsafe sbyte* AdvanceSbyteIterator(sbyte** _It, long _Off) {
  return (sbyte*)*(ulong*)_It;
}

internal static unsafe sbyte** PassThroughSbytePointerArg(sbyte** _Arg) {
  return _Arg;
}

internal static unsafe sbyte** PassThroughSbytePointerAlt(sbyte** _Arg) {
  return _Arg;
}

internal static unsafe float* PassThroughFloatPointer(float* _Ptr) {
  return _Ptr;
}

internal static unsafe StdLib.StdLs* PassThroughLs(StdLib.StdLs* _Arg) {
  return _Arg;
}

/// <summary>
/// This follows the same exchange rule as SwapPointer, but for a band pointer. The old value is
/// returned so the caller can release it.
/// </summary>
internal static unsafe Stellar.SpectralData.Band* SwapBandPointer(Stellar.SpectralData.Band** _Val, void** _New_val) {
  // As in SwapPointer, the previous address is saved before _Val is overwritten. The new value is
  // read through a void pointer slot, but all 8 bytes are still copied.
  long previous = (long)*(ulong*)_Val;
  *(long*)_Val = (long)(*(ulong*)_New_val);
  return (Stellar.SpectralData.Band*)previous;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool PointersDiffer(Stellar.LuValue* left, Stellar.LuValue* right) {
  int result;
  // Equal addresses give false and different ones give true.
  if (*(ulong*)left == *(ulong*)right) {
   result = 0;
  } else {
   result = 1;
  }
  // result is always 0 or 1, so this turns it straight into false or true.
  return  (byte)result != 0;
}

/// <summary>
/// A null material is ignored, otherwise it is released through juw with flag 3, the same call
/// MoveAssignAgq uses.
/// </summary>
internal static unsafe void ReleaseAxFMaterial(StdLib.alm* self, Stellar.AxFMaterial* _Ptr) {
  // Only the address in _Ptr is checked. self is not read, so the owner plays no part in the
  // release.
  if (_Ptr != null)
  {
    juw(_Ptr, 3);
  }
}

internal static unsafe Stellar.AgoBuffer* PassThroughAgo(Stellar.AgoBuffer* _Arg) {
  return _Arg;
}

internal static unsafe void DestroyAkgRange(Stellar.data.akg* _First, Stellar.data.akg* _Last, StdLib.ajd* _Al) {
}

internal static unsafe void DestroyAkmRange(Stellar.data.akm* _First, Stellar.data.akm* _Last, StdLib.ajg* _Al) {
}

internal static unsafe void DestroyAkuRange(Stellar.data.aku* _First, Stellar.data.aku* _Last, StdLib.ajk* _Al) {
}

internal static unsafe void DestroyAkyRange(Stellar.data.aky* _First, Stellar.data.aky* _Last, StdLib.ajm* _Al) {
}

internal static unsafe void DestroyAlaRange(Stellar.data.ala* _First, Stellar.data.ala* _Last, StdLib.ajn* _Al) {
}

/// <summary>
/// Follows the ReleaseAxFMaterial rule: a null entry is skipped, and any other is passed to jlh
/// with flag 3. self is not read.
/// </summary>
internal static unsafe void ReleaseRepresentationInfo(StdLib.aln* self, Stellar.AxFMaterialRepresentationInfo* _Ptr) {
  if (_Ptr != null)
  {
    jlh(_Ptr, 3);
  }
}

/// <summary>
/// This has the same body as DerefRepresentationIterator.
/// </summary>
internal static unsafe Stellar.AxFMaterialRepresentationInfo* DerefRepresentationIteratorAlt(Stellar.AxFMaterialRepresentationInfo** _It) {
  return (Stellar.AxFMaterialRepresentationInfo*)*(ulong*)_It;
}

/// <summary>
/// Uses the same 56-byte entry size as RepresentationRangeCount, so both give the same count for
/// the same pair of slots.
/// </summary>
internal static unsafe long RepresentationRangeCountAlt(Stellar.AxFMaterialRepresentationInfo** _First, Stellar.AxFMaterialRepresentationInfo** _Last) {
  return (*(long*)_Last - *(long*)_First) / 56;
}

/// <summary>
/// A null document is skipped, otherwise it is passed to jlk with flag 3. The self argument is not
/// read.
/// </summary>
internal static unsafe void ReleaseMetadataDocument(StdLib.alo* self, Stellar.AxFMaterialMetadataDocument* _Ptr) {
  if (_Ptr != null)
  {
    jlk(_Ptr, 3);
  }
}

internal static unsafe Stellar.AxFMaterialMetadataDocument* DerefDocumentIteratorAlt(Stellar.AxFMaterialMetadataDocument** _It) {
  return (Stellar.AxFMaterialMetadataDocument*)*(ulong*)_It;
}

/// <summary>
/// Uses the same 32-byte size and shift by 5 as DocumentRangeCount.
/// </summary>
internal static unsafe long DocumentRangeCountAlt(Stellar.AxFMaterialMetadataDocument** _First, Stellar.AxFMaterialMetadataDocument** _Last) {
  return (*(long*)_Last - *(long*)_First) >> 5;
}

/// <summary>
/// A null property is skipped, otherwise it is passed to jll with flag 3. The self argument is not
/// read.
/// </summary>
internal static unsafe void ReleaseMetadataProperty(StdLib.alp* self, Stellar.AxFMaterialMetadataProperty* _Ptr) {
  if (_Ptr != null)
  {
    jll(_Ptr, 3);
  }
}

internal static unsafe Stellar.AxFMaterialMetadataProperty* DerefPropertyIteratorAlt(Stellar.AxFMaterialMetadataProperty** _It) {
  return (Stellar.AxFMaterialMetadataProperty*)*(ulong*)_It;
}

/// <summary>
/// Uses the same 40-byte property size as PropertyRangeCount. For example, 80 bytes gives 2.
/// </summary>
internal static unsafe long PropertyRangeCountAlt(Stellar.AxFMaterialMetadataProperty** _First, Stellar.AxFMaterialMetadataProperty** _Last) {
  return (*(long*)_Last - *(long*)_First) / 40;
}

/// <summary>
/// A null string is skipped, otherwise it is passed to hqg with flag 3. The self argument is not
/// read.
/// </summary>
internal static unsafe void ReleaseString(StdLib.pn* self, Stellar.String* _Ptr) {
  if (_Ptr != null)
  {
    hqg(_Ptr, 3);
  }
}

internal static unsafe Stellar.String* CopyStringRangeAlt(Stellar.String* _First, Stellar.String* _Last, Stellar.String* _Dest) {
  return kcl(_First, _Last, _Dest);
}

internal static unsafe Stellar.String* DerefStringIteratorAlt(Stellar.String** _It) {
  return (Stellar.String*)*(ulong*)_It;
}

/// <summary>
/// Uses the same 16-byte string size and shift by 4 as StringRangeCount.
/// </summary>
internal static unsafe long StringRangeCountAlt(Stellar.String** _First, Stellar.String** _Last) {
  return (*(long*)_Last - *(long*)_First) >> 4;
}

internal static unsafe void DestroySbyteRange(sbyte** _First, sbyte** _Last, StdLib.ale* _Al) {
}

internal static unsafe Stellar.TextureHandle* PassThroughFh(Stellar.TextureHandle* _Arg) {
  return _Arg;
}

internal static unsafe sbyte* CopySbyteRangeAlt(sbyte* _First, sbyte* _Last, sbyte* _Dest) {
  return ksl(_First, _Last, _Dest);
}

internal static unsafe sbyte* DerefSbyteIteratorAlt(sbyte** _It) {
  return (sbyte*)*(ulong*)_It;
}

/// <summary>
/// As in SbyteRangeDistance, the raw byte difference is the element count.
/// </summary>
internal static unsafe long SbyteRangeDistanceAlt(sbyte** _First, sbyte** _Last) {
  return *(long*)_Last - *(long*)_First;
}

internal static unsafe void DestroyFloatRange(float* _First, float* _Last, StdLib.lq* _Al) {
}

[SpecialName]
  internal static unsafe StdLib.aix* CompoundAssignAix(StdLib.aix* self, StdLib.aix* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.aiy* CompoundAssignAiy(StdLib.aiy* self, StdLib.aiy* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.aiz* CompoundAssignAiz(StdLib.aiz* self, StdLib.aiz* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.aja* CompoundAssignAja(StdLib.aja* self, StdLib.aja* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajb* CompoundAssignAjb(StdLib.ajb* self, StdLib.ajb* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajc* CompoundAssignAjc(StdLib.ajc* self, StdLib.ajc* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajd* CompoundAssignAjd(StdLib.ajd* self, StdLib.ajd* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.aje* CompoundAssignAje(StdLib.aje* self, StdLib.aje* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajf* CompoundAssignAjf(StdLib.ajf* self, StdLib.ajf* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajg* CompoundAssignAjg(StdLib.ajg* self, StdLib.ajg* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajh* CompoundAssignAjh(StdLib.ajh* self, StdLib.ajh* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.aji* CompoundAssignAji(StdLib.aji* self, StdLib.aji* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajj* CompoundAssignAjj(StdLib.ajj* self, StdLib.ajj* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajk* CompoundAssignAjk(StdLib.ajk* self, StdLib.ajk* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajl* CompoundAssignAjl(StdLib.ajl* self, StdLib.ajl* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajm* CompoundAssignAjm(StdLib.ajm* self, StdLib.ajm* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajn* CompoundAssignAjn(StdLib.ajn* self, StdLib.ajn* other) {
  return self;
}

[SpecialName]
  internal static unsafe StdLib.ajo* CompoundAssignAjo(StdLib.ajo* self, StdLib.ajo* other) {
  return self;
}

/// <summary>
/// Only a nonzero pointer is passed to jlg. Unlike the Release helpers below, the slot is not
/// cleared afterwards.
/// </summary>
internal static unsafe void ReleasePp(StdLib.pp* self) {
  // The slot is read once into a local, and that value is both tested and passed to jlg.
  ulong pointer = *(ulong*)self;
  if (pointer != 0)
  {
    jlg(pointer);
  }
}

internal static unsafe void DisposeAiw(Stellar.detail.aiw* self) {
}

/// <summary>
/// Transfers ownership of the material held by other into self. When both hold the same address
/// nothing is released or cleared, so a self-move keeps the material alive instead of freeing it
/// and then keeping a dangling address.
/// </summary>
internal static unsafe Stellar.AgqPointer* MoveAssignAgq(Stellar.AgqPointer* self, Stellar.AgqPointer* other) {
  ulong current;
   // Both stored addresses are read into locals before anything is compared or released.
   ulong incoming = *(ulong*)other;
  current = *(ulong*)self;
  int differs;
  // The comparison uses the stored addresses, so two different slots that hold the same material
  // count as equal and nothing changes.
  if (incoming == current) {
   differs = 0;
  } else {
   differs = 1;
  }
  if ((byte)differs != 0)
  {
      // The incoming address is read before the current material is released, so other is not
      // reread after juw has run.
      Stellar.AxFMaterial* material = (Stellar.AxFMaterial*)incoming;
    // An empty slot (zero) has nothing to release. The old material is freed with juw and flag 3
    // before self takes the new address.
    if (current != 0)
    {
      juw((Stellar.AxFMaterial*)current, 3);
    }
    *(long*)self = (long)material;
    *(long*)other = 0;
  }
  // self is returned whether or not a transfer happened.
  return self;
}

/// <summary>
/// This is the raw form of MoveAssignAgq. It neither compares the two addresses nor releases
/// anything self held, so self should be empty or already released before the call.
/// </summary>
internal static unsafe Stellar.AgqPointer* TransferAgq(Stellar.AgqPointer* self, Stellar.AgqPointer* other) {
  *(long*)self = (long)(*(ulong*)other);
  *(long*)other = 0;
  return self;
}

internal static unsafe void DisposeAlf(Stellar.detail.alf* self) {
  // This runs only jcm. DeleteAgo runs the same jcm and then also frees the 16-byte block when bit
  // 0 of its flags is set.
  jcm((Stellar.AgoBuffer*)self);
}

internal static unsafe void DisposeRx(Stellar.detail.rx* self) {
  // This runs only mge. DeleteTexture runs the same mge and frees the 48-byte block when bit 0 is
  // set.
  mge((Stellar.Texture*)self);
}

/// <summary>
/// Reads the address stored in the agr slot and returns it as an aju pointer. DerefAgrView has the
/// same body, and the DerefAg and DerefAh pairs below repeat this for their own types.
/// </summary>
internal static unsafe Stellar.data.aju* DerefAgr(StdLib.agr* self) {
  return (Stellar.data.aju*)*(ulong*)self;
}

internal static unsafe Stellar.data.aju* DerefAgrView(StdLib.agr* self) {
  return (Stellar.data.aju*)*(ulong*)self;
}

internal static unsafe StdLib.aix* PassThroughAix(StdLib.aix* self) {
  return self;
}

internal static unsafe Stellar.data.ajw* DerefAgs(StdLib.ags* self) {
  return (Stellar.data.ajw*)*(ulong*)self;
}

internal static unsafe Stellar.data.ajw* DerefAgsView(StdLib.ags* self) {
  return (Stellar.data.ajw*)*(ulong*)self;
}

internal static unsafe StdLib.aiy* PassThroughAiy(StdLib.aiy* self) {
  return self;
}

internal static unsafe Stellar.data.ajy* DerefAgt(StdLib.agt* self) {
  return (Stellar.data.ajy*)*(ulong*)self;
}

internal static unsafe Stellar.data.ajy* DerefAgtView(StdLib.agt* self) {
  return (Stellar.data.ajy*)*(ulong*)self;
}

internal static unsafe StdLib.aiz* PassThroughAiz(StdLib.aiz* self) {
  return self;
}

internal static unsafe Stellar.data.aka* DerefAgu(StdLib.agu* self) {
  return (Stellar.data.aka*)*(ulong*)self;
}

internal static unsafe Stellar.data.aka* DerefAguView(StdLib.agu* self) {
  return (Stellar.data.aka*)*(ulong*)self;
}

internal static unsafe StdLib.aja* PassThroughAja(StdLib.aja* self) {
  return self;
}

internal static unsafe Stellar.data.akc* DerefAgv(StdLib.agv* self) {
  return (Stellar.data.akc*)*(ulong*)self;
}

internal static unsafe Stellar.data.akc* DerefAgvView(StdLib.agv* self) {
  return (Stellar.data.akc*)*(ulong*)self;
}

internal static unsafe StdLib.ajb* PassThroughAjb(StdLib.ajb* self) {
  return self;
}

internal static unsafe Stellar.data.ake* DerefAgw(StdLib.agw* self) {
  return (Stellar.data.ake*)*(ulong*)self;
}

internal static unsafe Stellar.data.ake* DerefAgwView(StdLib.agw* self) {
  return (Stellar.data.ake*)*(ulong*)self;
}

internal static unsafe StdLib.ajc* PassThroughAjc(StdLib.ajc* self) {
  return self;
}

internal static unsafe Stellar.data.akg* DerefAgx(StdLib.agx* self) {
  return (Stellar.data.akg*)*(ulong*)self;
}

internal static unsafe Stellar.data.akg* DerefAgxView(StdLib.agx* self) {
  return (Stellar.data.akg*)*(ulong*)self;
}

internal static unsafe StdLib.ajd* PassThroughAjd(StdLib.ajd* self) {
  return self;
}

internal static unsafe Stellar.data.aki* DerefAgy(StdLib.agy* self) {
  return (Stellar.data.aki*)*(ulong*)self;
}

internal static unsafe Stellar.data.aki* DerefAgyView(StdLib.agy* self) {
  return (Stellar.data.aki*)*(ulong*)self;
}

internal static unsafe StdLib.aje* PassThroughAje(StdLib.aje* self) {
  return self;
}

internal static unsafe Stellar.data.akk* DerefAgz(StdLib.agz* self) {
  return (Stellar.data.akk*)*(ulong*)self;
}

internal static unsafe Stellar.data.akk* DerefAgzView(StdLib.agz* self) {
  return (Stellar.data.akk*)*(ulong*)self;
}

internal static unsafe StdLib.ajf* PassThroughAjf(StdLib.ajf* self) {
  return self;
}

internal static unsafe Stellar.data.akm* DerefAha(StdLib.aha* self) {
  return (Stellar.data.akm*)*(ulong*)self;
}

internal static unsafe Stellar.data.akm* DerefAhaView(StdLib.aha* self) {
  return (Stellar.data.akm*)*(ulong*)self;
}

internal static unsafe StdLib.ajg* PassThroughAjg(StdLib.ajg* self) {
  return self;
}

internal static unsafe Stellar.data.ako* DerefAhb(StdLib.ahb* self) {
  return (Stellar.data.ako*)*(ulong*)self;
}

internal static unsafe Stellar.data.ako* DerefAhbView(StdLib.ahb* self) {
  return (Stellar.data.ako*)*(ulong*)self;
}

internal static unsafe StdLib.ajh* PassThroughAjh(StdLib.ajh* self) {
  return self;
}

internal static unsafe Stellar.data.akq* DerefAhc(StdLib.ahc* self) {
  return (Stellar.data.akq*)*(ulong*)self;
}

internal static unsafe Stellar.data.akq* DerefAhcView(StdLib.ahc* self) {
  return (Stellar.data.akq*)*(ulong*)self;
}

internal static unsafe StdLib.aji* PassThroughAji(StdLib.aji* self) {
  return self;
}

internal static unsafe Stellar.data.aks* DerefAhd(StdLib.ahd* self) {
  return (Stellar.data.aks*)*(ulong*)self;
}

internal static unsafe Stellar.data.aks* DerefAhdView(StdLib.ahd* self) {
  return (Stellar.data.aks*)*(ulong*)self;
}

internal static unsafe StdLib.ajj* PassThroughAjj(StdLib.ajj* self) {
  return self;
}

internal static unsafe Stellar.data.aku* DerefAhe(StdLib.ahe* self) {
  return (Stellar.data.aku*)*(ulong*)self;
}

internal static unsafe Stellar.data.aku* DerefAheView(StdLib.ahe* self) {
  return (Stellar.data.aku*)*(ulong*)self;
}

internal static unsafe StdLib.ajk* PassThroughAjk(StdLib.ajk* self) {
  return self;
}

internal static unsafe Stellar.data.akw* DerefAhf(StdLib.ahf* self) {
  return (Stellar.data.akw*)*(ulong*)self;
}

internal static unsafe Stellar.data.akw* DerefAhfView(StdLib.ahf* self) {
  return (Stellar.data.akw*)*(ulong*)self;
}

internal static unsafe StdLib.ajl* PassThroughAjl(StdLib.ajl* self) {
  return self;
}

internal static unsafe Stellar.data.aky* DerefAhg(StdLib.ahg* self) {
  return (Stellar.data.aky*)*(ulong*)self;
}

internal static unsafe Stellar.data.aky* DerefAhgView(StdLib.ahg* self) {
  return (Stellar.data.aky*)*(ulong*)self;
}

internal static unsafe StdLib.ajm* PassThroughAjm(StdLib.ajm* self) {
  return self;
}

internal static unsafe Stellar.data.ala* DerefAhh(StdLib.ahh* self) {
  return (Stellar.data.ala*)*(ulong*)self;
}

internal static unsafe Stellar.data.ala* DerefAhhView(StdLib.ahh* self) {
  return (Stellar.data.ala*)*(ulong*)self;
}

internal static unsafe StdLib.ajn* PassThroughAjn(StdLib.ajn* self) {
  return self;
}

internal static unsafe Stellar.data.alc* DerefAhi(StdLib.ahi* self) {
  return (Stellar.data.alc*)*(ulong*)self;
}

internal static unsafe Stellar.data.alc* DerefAhiView(StdLib.ahi* self) {
  return (Stellar.data.alc*)*(ulong*)self;
}

internal static unsafe StdLib.ajo* PassThroughAjo(StdLib.ajo* self) {
  return self;
}

[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool IsNonNullPointer(StdLib.aif* self) {
  byte result;
   // This gives the opposite answer to IsNullPointer for the same slot: true when a nonzero
   // address is stored.
   if (*(ulong*)self == 0) {
    result = 0;
  } else {
    result = 1;
  }
    return  result != 0;
}

/// <summary>
/// This runs only the jzj cleanup that DeleteAiq also uses, without freeing the block.
/// </summary>
internal static unsafe void DisposeAlg(Stellar.detail.alg* self) {
  jzj((Stellar.AiqBuffer*)self);
}

/// <summary>
/// This runs only the jzk cleanup that DeleteRe also uses, without freeing the block.
/// </summary>
internal static unsafe void DisposeQy(Stellar.detail.qy* self) {
  jzk((Stellar.ReBuffer*)self);
}

internal static unsafe StdLib.ale* PassThroughAle(StdLib.ale* self) {
  return self;
}

/// <summary>
/// The pointer is released with kib and flag 3 only when it is not zero. The slot is cleared
/// afterwards, so a second call finds zero and does nothing.
/// </summary>
internal static unsafe void ReleaseAjr(Stellar.AjrPointer* self) {
  // The slot is read once. The clearing store below runs whether or not the address was zero, so
  // the slot always ends up empty.
  ulong pointer = *(ulong*)self;
  if (pointer != 0)
  {
    kib(pointer, 3);
  }
    *(long*)self = 0;
}

/// <summary>
/// Reinterprets the lo block as a float pointer at the same address.
/// </summary>
internal static unsafe float* CastToFloatPointer(StdLib.lo* self) {
  return (float*)self;
}

/// <summary>
/// Requests above MaxCapacity go to jzp before jzq is reached. The limit is 2^62 − 1, the largest
/// element count whose 4-byte size still fits in a signed 64-bit byte total.
/// </summary>
internal static unsafe void ReserveCapacity(StdLib.lp* self, ulong _Newcapacity) {
  // MaxCapacity does not read self and always returns the same limit. For example, a request for
  // 2^62 goes to jzp, while 2^62 − 1 does not.
  if (_Newcapacity > MaxCapacity(self))
  {
    jzp();
  }
  // This call has no condition, so it follows the jzp call as well unless control does not return
  // from jzp.
  jzq(self, _Newcapacity);
}

/// <summary>
/// The cleanup in jcm always runs. Bit 0 of flags additionally frees the 16-byte block itself, and
/// self is returned in both cases.
/// </summary>
internal static unsafe void* DeleteAgo(Stellar.AgoBuffer* self, uint flags) {
  jcm(self);
  // Only the lowest bit is tested. For example, flags 3 or 1 free the block, while flags 2 or 0
  // leave it allocated after the cleanup.
  if (((ulong)flags & 1) != 0)
  {
    delete(self, 16);
  }
  return self;
}

/// <summary>
/// This follows the same flag rule as DeleteAgo, except the Texture block freed is 48 bytes.
/// </summary>
internal static unsafe void* DeleteTexture(Stellar.Texture* self, uint flags) {
  mge(self);
  if (((ulong)flags & 1) != 0)
  {
    delete(self, 48);
  }
  return self;
}

/// <summary>
/// This follows the DeleteAgo pattern with jzj as the cleanup and a 16-byte block.
/// </summary>
internal static unsafe void* DeleteAiq(Stellar.AiqBuffer* self, uint flags) {
  jzj(self);
  if (((ulong)flags & 1) != 0)
  {
    delete(self, 16);
  }
  return self;
}

/// <summary>
/// This follows the DeleteAgo pattern with jzk as the cleanup and a 16-byte block.
/// </summary>
internal static unsafe void* DeleteRe(Stellar.ReBuffer* self, uint flags) {
  jzk(self);
  if (((ulong)flags & 1) != 0)
  {
    delete(self, 16);
  }
  return self;
}

/// <summary>
/// Each CastTo overload reinterprets its argument as the target type at the same address. Overloads
/// are picked by the argument type, so agr and ajt both map to aix.
/// </summary>
internal static unsafe StdLib.aix* CastToAix(StdLib.agr* self) {
  return (StdLib.aix*)self;
}

internal static unsafe StdLib.aiy* CastToAiy(StdLib.ags* self) {
  return (StdLib.aiy*)self;
}

internal static unsafe StdLib.aiz* CastToAiz(StdLib.agt* self) {
  return (StdLib.aiz*)self;
}

internal static unsafe StdLib.aja* CastToAja(StdLib.agu* self) {
  return (StdLib.aja*)self;
}

internal static unsafe StdLib.ajb* CastToAjb(StdLib.agv* self) {
  return (StdLib.ajb*)self;
}

internal static unsafe StdLib.ajc* CastToAjc(StdLib.agw* self) {
  return (StdLib.ajc*)self;
}

internal static unsafe StdLib.ajd* CastToAjd(StdLib.agx* self) {
  return (StdLib.ajd*)self;
}

internal static unsafe StdLib.aje* CastToAje(StdLib.agy* self) {
  return (StdLib.aje*)self;
}

internal static unsafe StdLib.ajf* CastToAjf(StdLib.agz* self) {
  return (StdLib.ajf*)self;
}

internal static unsafe StdLib.ajg* CastToAjg(StdLib.aha* self) {
  return (StdLib.ajg*)self;
}

internal static unsafe StdLib.ajh* CastToAjh(StdLib.ahb* self) {
  return (StdLib.ajh*)self;
}

internal static unsafe StdLib.aji* CastToAji(StdLib.ahc* self) {
  return (StdLib.aji*)self;
}

internal static unsafe StdLib.ajj* CastToAjj(StdLib.ahd* self) {
  return (StdLib.ajj*)self;
}

internal static unsafe StdLib.ajk* CastToAjk(StdLib.ahe* self) {
  return (StdLib.ajk*)self;
}

internal static unsafe StdLib.ajl* CastToAjl(StdLib.ahf* self) {
  return (StdLib.ajl*)self;
}

internal static unsafe StdLib.ajm* CastToAjm(StdLib.ahg* self) {
  return (StdLib.ajm*)self;
}

internal static unsafe StdLib.ajn* CastToAjn(StdLib.ahh* self) {
  return (StdLib.ajn*)self;
}

internal static unsafe StdLib.ajo* CastToAjo(StdLib.ahi* self) {
  return (StdLib.ajo*)self;
}

/// <summary>
/// This follows the ReleaseAjr pattern with kic: a nonzero address is released with flag 3, and the
/// slot is zeroed in every case.
/// </summary>
internal static unsafe void ReleaseAjq(Stellar.AjqPointer* self) {
  ulong pointer = *(ulong*)self;
  if (pointer != 0)
  {
    kic(pointer, 3);
  }
    *(long*)self = 0;
}

/// <summary>
/// This follows the ReleaseAjr pattern with kid, and the slot is zeroed whether or not anything was
/// released.
/// </summary>
internal static unsafe void ReleaseRh(Stellar.RhPointer* self) {
  ulong pointer = *(ulong*)self;
  if (pointer != 0)
  {
    kid(pointer, 3);
  }
    *(long*)self = 0;
}

/// <summary>
/// Any pointer already held is released before ptr is stored. Passing the pointer the slot already
/// holds would release it and then store the freed address.
/// </summary>
internal static unsafe void ReplaceAjrIndexed(Stellar.AjrPointer* self, Stellar.IndexedMaterial* ptr) {
  // The old value is read before ptr is stored, so kib receives the address being replaced and not
  // the new one.
  ulong pointer = *(ulong*)self;
  if (pointer != 0)
  {
    kib(pointer, 3);
  }
    *(long*)self = (long)ptr;
}

/// <summary>
/// This equals 2^62 − 1, so multiplying it by a 4-byte element size gives 2^64 − 4 bytes.
/// </summary>
internal static unsafe ulong MaxCapacity(StdLib.lp* self) {
  // The self argument is not read. The value is 4611686018427387903, which is 2^62 − 1.
  return 4611686018427387903;
}

internal static unsafe StdLib.aix* CastToAix(StdLib.ajt* self) {
  return (StdLib.aix*)self;
}

internal static unsafe StdLib.aiy* CastToAiy(StdLib.ajv* self) {
  return (StdLib.aiy*)self;
}

internal static unsafe StdLib.aiz* CastToAiz(StdLib.ajx* self) {
  return (StdLib.aiz*)self;
}

internal static unsafe StdLib.aja* CastToAja(StdLib.ajz* self) {
  return (StdLib.aja*)self;
}

internal static unsafe StdLib.ajb* CastToAjb(StdLib.akb* self) {
  return (StdLib.ajb*)self;
}

internal static unsafe StdLib.ajc* CastToAjc(StdLib.akd* self) {
  return (StdLib.ajc*)self;
}

internal static unsafe StdLib.ajd* CastToAjd(StdLib.akf* self) {
  return (StdLib.ajd*)self;
}

internal static unsafe StdLib.aje* CastToAje(StdLib.akh* self) {
  return (StdLib.aje*)self;
}

internal static unsafe StdLib.ajf* CastToAjf(StdLib.akj* self) {
  return (StdLib.ajf*)self;
}

internal static unsafe StdLib.ajg* CastToAjg(StdLib.akl* self) {
  return (StdLib.ajg*)self;
}

internal static unsafe StdLib.ajh* CastToAjh(StdLib.akn* self) {
  return (StdLib.ajh*)self;
}

internal static unsafe StdLib.aji* CastToAji(StdLib.akp* self) {
  return (StdLib.aji*)self;
}

internal static unsafe StdLib.ajj* CastToAjj(StdLib.akr* self) {
  return (StdLib.ajj*)self;
}

internal static unsafe StdLib.ajk* CastToAjk(StdLib.akt* self) {
  return (StdLib.ajk*)self;
}

internal static unsafe StdLib.ajl* CastToAjl(StdLib.akv* self) {
  return (StdLib.ajl*)self;
}

internal static unsafe StdLib.ajm* CastToAjm(StdLib.akx* self) {
  return (StdLib.ajm*)self;
}

internal static unsafe StdLib.ajn* CastToAjn(StdLib.akz* self) {
  return (StdLib.ajn*)self;
}

internal static unsafe StdLib.ajo* CastToAjo(StdLib.alb* self) {
  return (StdLib.ajo*)self;
}

/// <summary>
/// Any pointer already held is released with kic before ptr is stored, so the same aliasing rule
/// applies as in ReplaceAjrIndexed.
/// </summary>
internal static unsafe void ReplaceAjqInfo(Stellar.AjqPointer* self, Stellar.AxFMaterialInfo* ptr) {
  ulong pointer = *(ulong*)self;
  if (pointer != 0)
  {
    kic(pointer, 3);
  }
    *(long*)self = (long)ptr;
}

/// <summary>
/// Any pointer already held is released with kid before ptr is stored. Passing the current pointer
/// again leaves the slot pointing at released memory.
/// </summary>
internal static unsafe void ReplaceRhNamedMaterial(Stellar.RhPointer* self, Stellar.NamedMaterial* ptr) {
  ulong pointer = *(ulong*)self;
  if (pointer != 0)
  {
    kid(pointer, 3);
  }
    *(long*)self = (long)ptr;
}

/// <summary>
/// Reinterprets the lp block as lq at the same address.
/// </summary>
internal static unsafe StdLib.lq* CastToLq(StdLib.lp* self) {
  return (StdLib.lq*)self;
}

/// <summary>
/// This returns the same constant as MaxCapacity, so lp and lq share one limit.
/// </summary>
internal static unsafe ulong MaxCapacityAlt(StdLib.lq* self) {
  return 4611686018427387903;
}

internal static unsafe StdLib.lq* CastToLqAlt(StdLib.oo* self) {
  return (StdLib.lq*)self;
}

internal static unsafe void DisposeFloatRange(float** _First, float** _Last) {
}

internal static unsafe float* CopyFloatRangeAlt(float* _First, float* _Last, float* _Dest) {
  return krm(_First, _Last, _Dest);
}

/// <summary>
/// Copies the address held in _UIt into _It. _UIt keeps its value, so both iterators then point at
/// the same element.
/// </summary>
internal static unsafe void AssignFloatIterator(float** _It, float** _UIt) {
  *(long*)_It = (long)*(ulong*)_UIt;
}

internal static unsafe Stellar.MaterialGraphAnnotation* PassThroughAnnotation(Stellar.MaterialGraphAnnotation* _Arg) {
  return _Arg;
}

/// <summary>
/// The tag only selects this overload and is not read. The slot ends up holding zero.
/// </summary>
internal static unsafe StdLib.ajp* InitZeroPointer(StdLib.ajp* self, StdLib._Zero_then_variadic_args_t tag) {
  *(long*)self = 0;
  return self;
}

/// <summary>
/// The tag is not read. The 8-byte address held at value is copied into the slot, and value keeps
/// its contents.
/// </summary>
internal static unsafe StdLib.ajp* InitPointerFromValue(StdLib.ajp* self, StdLib._Zero_then_variadic_args_t tag, stlrValue_t** value) {
  *(long*)self = *(long*)value;
  return self;
}

internal static unsafe void DisposeRepresentationRange(Stellar.AxFMaterialRepresentationInfo** _First, Stellar.AxFMaterialRepresentationInfo** _Last) {
}

/// <summary>
/// Copies the stored address from _UIt into _It. The other Assign helpers do the same for their own
/// element types.
/// </summary>
internal static unsafe void AssignRepresentationIterator(Stellar.AxFMaterialRepresentationInfo** _It, Stellar.AxFMaterialRepresentationInfo** _UIt) {
  *(long*)_It =  (long)*(ulong*)_UIt;
}

internal static unsafe void DisposeDocumentRange(Stellar.AxFMaterialMetadataDocument** _First, Stellar.AxFMaterialMetadataDocument** _Last) {
}

internal static unsafe void AssignDocumentIterator(Stellar.AxFMaterialMetadataDocument** _It, Stellar.AxFMaterialMetadataDocument** _UIt) {
  *(long*)_It =  (long)*(ulong*)_UIt;
}

internal static unsafe void DisposePropertyRange(Stellar.AxFMaterialMetadataProperty** _First, Stellar.AxFMaterialMetadataProperty** _Last) {
}

internal static unsafe void AssignPropertyIterator(Stellar.AxFMaterialMetadataProperty** _It, Stellar.AxFMaterialMetadataProperty** _UIt) {
  *(long*)_It =  (long)*(ulong*)_UIt;
}

internal static unsafe void DisposeStringRange(Stellar.String** _First, Stellar.String** _Last) {
}

internal static unsafe void AssignStringIterator(Stellar.String** _It, Stellar.String** _UIt) {
  *(long*)_It =  (long)*(ulong*)_UIt;
}

internal static unsafe sbyte* CopySbyteRangeChecked(sbyte* _First, sbyte* _Last, sbyte* _Dest) {
  return ksc(_First, _Last, _Dest);
}

internal static unsafe void AssignSbyteIterator(sbyte** _It, sbyte** _UIt) {
  *(long*)_It =  (long)*(ulong*)_UIt;
}

/// <summary>
/// Reads the address held in _Val and returns it as a float pointer.
/// </summary>
internal static unsafe float* DerefFloatPointer(float** _Val) {
  return (float*)*(ulong*)_Val;
}

internal static unsafe float** PassThroughFloatPointerPtr(float** _Arg) {
  return _Arg;
}

internal static unsafe StdLib.lq* PassThroughLqPointer(StdLib.lq* _Arg) {
  return _Arg;
}

internal static unsafe Stellar.SpectralData.Band** PassThroughBandPointer(Stellar.SpectralData.Band** _Arg) {
  return _Arg;
}

/// <summary>
/// Reads the address held in _Val and returns it as a sbyte pointer.
/// </summary>
internal static unsafe sbyte* DerefSbytePointer(sbyte** _Val) {
  return (sbyte*)*(ulong*)_Val;
}

internal static unsafe Stellar.AgqPointer* PassThroughAgq(Stellar.AgqPointer* _Arg) {
  return _Arg;
}

internal static unsafe Stellar.data.aju* PassThroughAju(Stellar.data.aju* _Ptr) {
  return _Ptr;
}

/// <summary>
/// The owner argument is not used. The stored pointer is freed with mgv when it is not zero, and
/// the slot is then zeroed so it cannot be freed twice.
/// </summary>
internal static unsafe void ReleaseAju(StdLib.aix* owner, Stellar.data.aju* _Ptr) {
  // The address is read from inside the aju element, and that element's slot is what gets zeroed,
  // not the _Ptr argument itself.
  ulong pointer = *(ulong*)_Ptr;
  if (pointer != 0)
  {
    mgv((void*)pointer);
  }
    *(long*)_Ptr = 0;
}

internal static unsafe Stellar.data.ajw* PassThroughAjw(Stellar.data.ajw* _Ptr) {
  return _Ptr;
}

/// <summary>
/// This follows the ReleaseAju rule: a nonzero stored address is passed to mgv and the slot is
/// zeroed. The owner is not read.
/// </summary>
internal static unsafe void ReleaseAjw(StdLib.aiy* owner, Stellar.data.ajw* _Ptr) {
  ulong pointer = *(ulong*)_Ptr;
  if (pointer != 0)
  {
    mgv((void*)pointer);
  }
    *(long*)_Ptr = 0;
}

internal static unsafe Stellar.data.ajy* PassThroughAjy(Stellar.data.ajy* _Ptr) {
  return _Ptr;
}

/// <summary>
/// This uses the same mgv rule as ReleaseAju and ReleaseAjw, so calling it twice finds zero the
/// second time and frees nothing.
/// </summary>
internal static unsafe void ReleaseAjy(StdLib.aiz* owner, Stellar.data.ajy* _Ptr) {
  ulong pointer = *(ulong*)_Ptr;
  if (pointer != 0)
  {
    mgv((void*)pointer);
  }
    *(long*)_Ptr = 0;
}

internal static unsafe Stellar.data.aka* PassThroughAka(Stellar.data.aka* _Ptr) {
  return _Ptr;
}

internal static unsafe Stellar.data.akc* PassThroughAkc(Stellar.data.akc* _Ptr) {
  return _Ptr;
}

internal static unsafe Stellar.data.ake* PassThroughAke(Stellar.data.ake* _Ptr) {
  return _Ptr;
}

internal static unsafe Stellar.data.aki* PassThroughAki(Stellar.data.aki* _Ptr) {
  return _Ptr;
}

/// <summary>
/// Unlike ReleaseAju, this neither checks for zero nor clears anything, so kpn receives the element
/// every time.
/// </summary>
internal static unsafe void ReleaseAki(StdLib.aje* owner, Stellar.data.aki* _Ptr) {
  // The owner argument is not used. The element is handed to kpn viewed as StdLib.aoc.
  kpn((StdLib.aoc*)_Ptr);
}
}
