/*
 * Thin pointer-level accessors over native wrapper structs. They cover value and error handles,
 * type queries, visibility, light, PBR, background and render-option bit masks, sampler setters,
 * spectral band and node-reference indexing, and buffers of 32-byte StdHc elements. Many methods
 * reinterpret the wrapper pointer as its first field (an 8-byte handle or pointer, or a 4-byte
 * int), read, write, swap or test it, and return the same pointer so calls can be chained. The
 * value and error destroy methods test the stored handle for zero before calling the native
 * destroy routine. Destroy methods taking a flags argument also free the 8-byte wrapper when bit 0
 * is set.
 */
using Stellar;
using Stellar.detail;
using StdLib;

internal partial class Module1 {
  /// <summary>
  /// Stores -1 (all 32 bits set) for true and ~(-1) = 0 for false in the first 4 bytes; IsTrueBool
  /// later reads any nonzero value back as true.
  /// </summary>
  internal static unsafe Bool* WriteBoolMask(Bool* self, bool flag) {
    int mask = -1;
    if (!flag) mask = ~mask;
    *(int*)self = mask;
    return self;
  }

  /// <summary>
  /// A ValueError is one 8-byte native error handle where zero means no error. This zeroes it
  /// without destroying any handle it held, so call DestroyValueError first if one may be present.
  /// </summary>
  internal static unsafe ValueError* ClearValueError(ValueError* self) {
    *(long*)self = 0L;
    return self;
  }

  /// <summary>
  /// Only a nonzero handle reaches stlrValuesErrorDestroy. The field is not zeroed afterwards, so
  /// HasValueError still reports true until ClearValueError runs.
  /// </summary>
  internal static unsafe void DestroyValueError(ValueError* self) {
    ulong _Right = (ulong)*(long*)self;
    if (_Right != 0uL)
      stlrValuesErrorDestroy((stlrValuesError_t*)_Right);
  }

  /// <summary>
  /// Reports an error exactly when the stored 8-byte handle is nonzero.
  /// </summary>
  internal static unsafe bool HasValueError(ValueError* self) {
    int _Retval;
    if (*(long*)self == 0L)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  /// <summary>
  /// Forwards the stored handle to the native message lookup; meaningful only while HasValueError
  /// is true.
  /// </summary>
  internal static unsafe sbyte* GetValueErrorMessage(ValueError* self) {
    return stlrValuesErrorMessage(*(stlrValuesError_t**)self);
  }

  /// <summary>
  /// Same stored handle, passed to stlrValuesErrorCode to obtain its error descriptor.
  /// </summary>
  internal static unsafe stlrValuesErrorDesc GetValueErrorDesc(ValueError* self) {
    return stlrValuesErrorCode(*(stlrValuesError_t**)self);
  }

  /// <summary>
  /// Exposes the handle slot itself so a native call can write a new error handle into it as an out
  /// parameter.
  /// </summary>
  internal static unsafe stlrValuesError_t** AsValueErrorHandle(ValueError* self) {
    return (stlrValuesError_t**)self;
  }

  /// <summary>
  /// Exchanges the two stored 8-byte data pointers through a temporary and returns self; the
  /// buffers they point to are not touched.
  /// </summary>
  internal static unsafe ValuePtr* SwapValuePtr(ValuePtr* self, ValuePtr* other) {
    sbyte* _Left = *(sbyte**)self;
    *(sbyte**)self = *(sbyte**)other;
    *(sbyte**)other = _Left;
    return self;
  }

  internal static unsafe stlrType_t* GetTypeHandle(Type* self) {
    return *(stlrType_t**)self;
  }

  /// <summary>
  /// Reads the stored native value handle and returns the data pointer stlrValueData gives for it.
  /// </summary>
  internal static unsafe sbyte* GetValueData(Value* self) {
    return stlrValueData(*(stlrValue_t**)self);
  }

  /// <summary>
  /// Overwrites the stored handle without destroying the previous one, so the caller remains
  /// responsible for the old handle.
  /// </summary>
  internal static unsafe Value* SetValueHandle(Value* self, stlrValue_t* val) {
    *(stlrValue_t**)self = val;
    return self;
  }

  internal static unsafe stlrValue_t* GetValueHandle(Value* self) {
    return *(stlrValue_t**)self;
  }

  /// <summary>
  /// Exchanges the two native value handles, so responsibility for destroying each value moves with
  /// its handle.
  /// </summary>
  internal static unsafe Value* SwapValue(Value* self, Value* other) {
    stlrValue_t* _Left = *(stlrValue_t**)self;
    *(stlrValue_t**)self = *(stlrValue_t**)other;
    *(stlrValue_t**)other = _Left;
    return self;
  }

  /// <summary>
  /// Returns the address of the handle slot so native code can store a new value handle into it.
  /// </summary>
  internal static unsafe stlrValue_t** AsValueHandleRef(Value* self) {
    return (stlrValue_t**)self;
  }

  /// <summary>
  /// The data pointer is read from the handle returned by stlrValueCopy. The ValuePtr ends up
  /// holding the raw data address, not the handle.
  /// </summary>
  internal static unsafe ValuePtr* AssignValuePtrFromValue(ValuePtr* self, Value* val) {
    *(sbyte**)self = stlrValueData(stlrValueCopy(*(stlrValue_t**)val));
    return self;
  }

  /// <summary>
  /// Bitwise complement of the mask. For a flag of 1 the result has every bit set except bit 0, so
  /// passing it to IntersectVisibility clears just that bit.
  /// </summary>
  internal static Visibility InvertVisibility(Visibility self) {
    return (Visibility)~(int)self;
  }

  /// <summary>
  /// Ignores the handle and returns the same fixed mask on every call; GetFtVisibility follows the
  /// same pattern with its own constant.
  /// </summary>
  internal static Visibility GetFvVisibility(FvHandle handle) {
    return (Visibility)261931;
  }

  internal static Visibility GetFtVisibility(FtHandle handle) {
    return (Visibility)21419;
  }

  /// <summary>
  /// ANDs flag into the stored 32-bit mask, keeping only bits set in both.
  /// </summary>
  internal static unsafe VisibilityFlags* IntersectVisibility(VisibilityFlags* self, Visibility flag) {
    *(int*)self &= (int)flag;
    return self;
  }

  /// <summary>
  /// ORs flag into the stored mask; bits already set stay set.
  /// </summary>
  internal static unsafe VisibilityFlags* UnionVisibility(VisibilityFlags* self, Visibility flag) {
    *(int*)self |= (int)flag;
    return self;
  }

  /// <summary>
  /// Replaces the whole mask with flag, discarding any earlier bits.
  /// </summary>
  internal static unsafe VisibilityFlags* SetVisibility(VisibilityFlags* self, Visibility flag) {
    *(int*)self = (int)flag;
    return self;
  }

  /// <summary>
  /// Reinterprets the pointer as Value* with no conversion or copy, so the result aliases self.
  /// </summary>
  internal static unsafe Value* AsValueFromHt(ValueCast* self) {
    return (Value*)self;
  }

  /// <summary>
  /// Sets or clears the bits of flag in the stored 32-bit mask. Example: mask 0b0110 with flag
  /// 0b0010 gives 0b0100 when value is false and stays 0b0110 when value is true.
  /// </summary>
  internal static unsafe LightFlags* SetLightFlag(LightFlags* self, LightFlag flag, bool value) {
    if (value)
      *(int*)self |= (int)flag;
    else
      *(int*)self &= ~(int)flag;
    return self;
  }

  /// <summary>
  /// Same set-or-clear rule as SetLightFlag, applied to a visibility mask.
  /// </summary>
  internal static unsafe VisibilityFlags* SetVisibilityFlag(VisibilityFlags* self, Visibility flag, bool value) {
    if (value)
      *(int*)self |= (int)flag;
    else
      *(int*)self &= ~(int)flag;
    return self;
  }

  internal static unsafe Value* AsValueFromNu(ValueNu* self) {
    return (Value*)self;
  }

  internal static unsafe Value* AsValueFromOl(ValueOl* self) {
    return (Value*)self;
  }

  internal static unsafe ValueOl* IdentityOl(ValueOl* self) {
    return self;
  }

  /// <summary>
  /// Writes -1 into the first 4 bytes of the handle and returns it.
  /// </summary>
  internal static unsafe FtHandle* ResetFt(FtHandle* self) {
    *(int*)self = -1;
    return self;
  }

  internal static unsafe FvHandle* ResetFv(FvHandle* self) {
    *(int*)self = -1;
    return self;
  }

  internal static unsafe Value* AsValueFromOlAlt(ValueOl* self) {
    return (Value*)self;
  }

  internal static unsafe Error* IdentityError(Error* _Arg) {
    return _Arg;
  }

  internal static unsafe void SwapStrings(sbyte** _Left, sbyte** _Right) {
    sbyte* _Tmp = *_Left;
    *_Left = *_Right;
    *_Right = _Tmp;
  }

  internal static unsafe void SwapValueHandles(stlrValue_t** _Left, stlrValue_t** _Right) {
    stlrValue_t* _Tmp = *_Left;
    *_Left = *_Right;
    *_Right = _Tmp;
  }

  internal static unsafe Value* IdentityValue(Value* _Arg) {
    return _Arg;
  }

  /// <summary>
  /// Each scene wrapper keeps its SceneImpl pointer as its first field; it is returned as stored.
  /// </summary>
  internal static unsafe SceneImpl* GetSceneImplFromNl(SceneNl* self) {
    return *(SceneImpl**)self;
  }

  internal static unsafe SceneImpl* GetSceneImplFromJz(SceneJz* self) {
    return *(SceneImpl**)self;
  }

  /// <summary>
  /// Destroys the held native value only when its handle is nonzero; the wrapper memory itself is
  /// not freed here.
  /// </summary>
  internal static unsafe void DestroyValueOl(ValueOl* self) {
    ulong _Right = (ulong)*(long*)self;
    if (_Right != 0uL) stlrValueDestroy((stlrValue_t*)_Right);
  }

  /// <summary>
  /// Destroys the held native value when its handle is nonzero, then frees the 8-byte wrapper if
  /// bit 0 of flags is set. The returned pointer equals self either way and must not be used once
  /// the wrapper has been freed.
  /// </summary>
  internal static unsafe void* DestroyValueAndFree(Value* self, uint flags) {
    ulong _Right = (ulong)*(long*)self;
    if (_Right != 0uL) stlrValueDestroy((stlrValue_t*)_Right);
    if ((flags & 1u) != 0u) delete((void*)self, 8ul);
    return (void*)self;
  }

  internal static unsafe sbyte** IdentityStringPtr(sbyte** _Arg) {
    return _Arg;
  }

  internal static unsafe stlrValue_t** IdentityValueHandlePtr(stlrValue_t** _Arg) {
    return _Arg;
  }

  /// <summary>
  /// Returns _Where unchanged and ignores size and tag. The caller owns the storage, which is why
  /// the paired delete overload does nothing.
  /// </summary>
  internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementTagsAb.__clr_placement_new_t tag) {
    return _Where;
  }

  internal static unsafe void delete(void* pointer, void* where, PlacementTagsAb.__clr_placement_new_t tag) {
  }

  /// <summary>
  /// True when any bit of flag is set in the stored mask; for a multi-bit flag, a single matching
  /// bit is enough.
  /// </summary>
  internal static unsafe bool HasRendererFlag(RendererFlags* self, RendererFlag flag) {
    int _Retval;
    if ((*(int*)self & (int)flag) == 0)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  internal static unsafe void ReleaseXe(ReleasableXe* self) {
  }

  internal static unsafe void ReleaseXf(XfHandle* self) {
  }

  internal static unsafe bool* AsBoolXf(XfHandle* self) {
    return (bool*)self;
  }

  internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementTagsAc.__clr_placement_new_t tag) {
    return _Where;
  }

  internal static unsafe void delete(void* pointer, void* where, PlacementTagsAc.__clr_placement_new_t tag) {
  }

  /// <summary>
  /// Overwrites target with the OR of both flags, discarding whatever target held before.
  /// </summary>
  internal static unsafe BackgroundFlags* CombineBackgroundFlags(BackgroundFlags* target, Background.Flag first, Background.Flag second) {
    *(int*)target = (int)first | (int)second;
    return target;
  }

  /// <summary>
  /// Passes iic(self) together with matrix to mij; SetKeyframeMatrix calls mij on a keyframe
  /// transformation directly.
  /// </summary>
  internal static unsafe void SetTransformMatrix(TransformHandle* self, float* matrix) {
    mij(iic(self), matrix);
  }

  internal static unsafe void SetTransformPosRot(TransformHandle* self, Position* pos, Rotation* rot) {
    mhf(iic(self), pos, rot);
  }

  /// <summary>
  /// Writes self's mask OR flag into result and returns result; self is left unmodified.
  /// </summary>
  internal static unsafe BackgroundFlags* OrBackgroundFlag(BackgroundFlags* self, BackgroundFlags* result, Background.Flag flag) {
    *(int*)result = *(int*)self | (int)flag;
    return result;
  }

  /// <summary>
  /// Replaces the entire background mask with flag.
  /// </summary>
  internal static unsafe BackgroundFlags* SetBackgroundFlag(BackgroundFlags* self, Background.Flag flag) {
    *(int*)self = (int)flag;
    return self;
  }

  internal static unsafe void SetKeyframeMatrix(Stellar.data.keyframe.Transformation* dst, float* matrix) {
    mij(dst, matrix);
  }

  internal static unsafe FuHandle* ResetFu(FuHandle* self) {
    *(int*)self = -1;
    return self;
  }

  internal static unsafe SceneImpl* GetSceneImplFromNo(SceneNo* self) {
    return *(SceneImpl**)self;
  }

  internal static unsafe Background.Flag GetBackgroundFlag(BackgroundFlags* self) {
    return (Background.Flag)(*(int*)self);
  }

  /// <summary>
  /// Zeroes the mask so that no background flag remains set.
  /// </summary>
  internal static unsafe BackgroundFlags* ClearBackgroundFlags(BackgroundFlags* self) {
    *(int*)self = 0;
    return self;
  }

  internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementTagsAr.__clr_placement_new_t tag) {
    return _Where;
  }

  internal static unsafe void delete(void* pointer, void* where, PlacementTagsAr.__clr_placement_new_t tag) {
  }

  /// <summary>
  /// Any nonzero 32-bit value counts as true, matching the -1 that WriteBoolMask stores.
  /// </summary>
  internal static unsafe bool IsTrueBool(Bool* self) {
    int _Retval;
    if (*(int*)self == 0)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  /// <summary>
  /// Returns true for every type and index without examining either; IsValidTypeMember does the
  /// same.
  /// </summary>
  internal static unsafe bool IsValidTypeIndex(stlrType_t* _This, int index) {
    return true;
  }

  internal static unsafe sbyte* GetTypeConstructorName(stlrType_t* t, int i) {
    return stlrTypeConstructorName(t, i);
  }

  internal static unsafe StructFieldType* IdentityStructFieldType(StructFieldType* self) {
    return self;
  }

  internal static unsafe bool IsValidTypeMember(stlrType_t* _This, int index) {
    return true;
  }

  internal static unsafe ValuePtr* ClearValuePtr(ValuePtr* self) {
    *(long*)self = 0L;
    return self;
  }

  /// <summary>
  /// The first 8 bytes of SpectralData hold the band array's address and each band is 8 bytes wide,
  /// so index 3 resolves to base + 24. The index is not compared with any count, so the caller must
  /// keep it in range.
  /// </summary>
  internal static unsafe SpectralData.Band* GetSpdBandAt(SpectralData* self, ulong i) {
    return (SpectralData.Band*)((long)(i * 8uL) + *(long*)self);
  }

  /// <summary>
  /// Hands the wrapper to hro as a StdLr*; GetStdBandAt indexes StdLr with the same
  /// base-plus-8-bytes formula as GetSpdBandAt.
  /// </summary>
  internal static unsafe void DestroySpd(SpectralData* self) {
    hro((StdLr*)self);
  }

  /// <summary>
  /// A stored index of -1 or below means no texture; 0 and above count as a reference.
  /// </summary>
  internal static unsafe bool HasTextureRef(TextureRef* self) {
    int _Retval;
    if (*(int*)self <= -1)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  internal static unsafe TypeId GetTypeId(Type* self) {
    return (TypeId)stlrTypeDescriptor(*(stlrType_t**)self);
  }

  internal static unsafe Basetype GetBasetype(Type* self) {
    return (Basetype)stlrTypeBasetype(*(stlrType_t**)self);
  }

  /// <summary>
  /// The native call returns an int, and only a positive result counts as true, so zero and
  /// negative codes both give false.
  /// </summary>
  internal static unsafe bool IsSubType(Type* self, Type* other) {
    stlrType_t* _RHS = *(stlrType_t**)other;
    int _Retval;
    if (stlrTypeIsSubType(*(stlrType_t**)self, _RHS) <= 0)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  /// <summary>
  /// Same positive-means-true rule as IsSubType, applied to the native equality test.
  /// </summary>
  internal static unsafe bool IsTypeEqual(Type* left, Type* right) {
    stlrType_t* _RHS = *(stlrType_t**)right;
    int _Retval;
    if (stlrTypeIsEqual(*(stlrType_t**)left, _RHS) <= 0)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  /// <summary>
  /// Vector types report stlrTypeVectorDimension, array types report stlrTypeArrayDimension, and
  /// every other descriptor yields 0.
  /// </summary>
  internal static unsafe int GetTypeDimension(Type* self) {
    switch (stlrTypeDescriptor(*(stlrType_t**)self)) {
      case stlrTypeDesc.Vector: {
        return stlrTypeVectorDimension(*(stlrType_t**)self);
      }
      case stlrTypeDesc.Array: {
        return stlrTypeArrayDimension(*(stlrType_t**)self);
      }
      default: {
        return 0;
      }
    }
  }

  /// <summary>
  /// Both this and DisablePbrFlag forward to ikd with PBRMaterialFlag.Enabled and differ only in
  /// the boolean.
  /// </summary>
  internal static unsafe PBRMaterial* EnablePbrFlag(PBRMaterial* self) {
    return ikd(self, PBRMaterialFlag.Enabled, true);
  }

  internal static unsafe PBRMaterial* DisablePbrFlag(PBRMaterial* self) {
    return ikd(self, PBRMaterialFlag.Enabled, false);
  }

  /// <summary>
  /// Compares the single 8-byte pointer each iterator holds; different addresses give true.
  /// </summary>
  internal static unsafe bool IsNotEqualYk(StdYk* self, StdYk* _Right) {
    return (*(ulong*)self == *(ulong*)_Right ? 1 : 0) == 0;
  }

  /// <summary>
  /// Copies the StdHc pointer at the start of self into result and returns result.
  /// </summary>
  internal static unsafe StdYl* AssignStdIterator(StdWn* self, StdYl* result) {
    *(StdHc**)result = *(StdHc**)self;
    return result;
  }

  internal static unsafe StdWo* IdentityStdWo(StdWo* self) {
    return self;
  }

  internal static unsafe bool HasPbrMaterialFlag(PbrFlags* self, PBRMaterialFlag flag) {
    int _Retval;
    if ((*(int*)self & (int)flag) == 0)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  /// <summary>
  /// Same set-or-clear rule as SetLightFlag, applied to the PBR material mask.
  /// </summary>
  internal static unsafe PbrFlags* SetPbrMaterialFlag(PbrFlags* self, PBRMaterialFlag flag, bool value) {
    if (value)
      *(int*)self |= (int)flag;
    else
      *(int*)self &= ~(int)flag;
    return self;
  }

  internal static unsafe PbrFlags* ClearPbrMaterialFlags(PbrFlags* self) {
    *(int*)self = 0;
    return self;
  }

  /// <summary>
  /// Dereferences wrapmode and passes the value to iqk, whereas SetTextureSampler passes its
  /// TextureRef pointer to iqk unchanged.
  /// </summary>
  internal static unsafe SamplerHandle* SetWrapmodeSampler(SamplerHandle* self, Wrapmode* wrapmode) {
    iqk(self, *wrapmode);
    return self;
  }

  internal static unsafe SamplerHandle* SetTextureSampler(SamplerHandle* self, TextureRef* tex) {
    iqk(self, tex);
    return self;
  }

  /// <summary>
  /// Each sampler kind gets a fixed SamplerType: float samplers kEmissionColor, normal samplers
  /// kNormalMap and spectrum samplers kAlbedo. The Value and Apply variants below repeat these same
  /// pairings.
  /// </summary>
  internal static unsafe SamplerHandle* SetFloatSampler(SamplerHandle* self, FloatSampler* sampler) {
    ise(self, sampler, SamplerType.kEmissionColor);
    return self;
  }

  internal static unsafe SamplerHandle* SetNormalSampler(SamplerHandle* self, NormalSampler* sampler) {
    isf(self, sampler, SamplerType.kNormalMap);
    return self;
  }

  internal static unsafe SamplerHandle* SetSpectrumSampler(SamplerHandle* self, SpectrumSampler* sampler) {
    isg(self, sampler, SamplerType.kAlbedo);
    return self;
  }

  internal static unsafe float GetLkFloat(LkHandle* self) {
    return inj(self);
  }

  internal static unsafe SpectralData.Band* GetStdBandAt(StdLr* self, ulong _Pos) {
    return (SpectralData.Band*)((long)(_Pos * 8uL) + *(long*)self);
  }

  internal static unsafe StdLs* IdentityStdLs(StdLs* self) {
    return self;
  }

  /// <summary>
  /// Returns at once when both pointers refer to the same object; otherwise it runs hrr on self and
  /// then hrs with _Right, in that order.
  /// </summary>
  internal static unsafe StdHc* AssignStdHc(StdHc* self, StdHc* _Right) {
    if (self == _Right) return self;
    hrr(self);
    hrs(self, _Right);
    return self;
  }

  /// <summary>
  /// Stores first as the iterator position; the container argument is not used. InitStdYk behaves
  /// the same way.
  /// </summary>
  internal static unsafe StdYl* InitStdYl(StdYl* self, StdHc* first, _Container_base0* container) {
    *(StdHc**)self = first;
    return self;
  }

  internal static unsafe bool IsStdYkEqual(StdYk* self, StdYk* _Right) {
    return *(ulong*)self == *(ulong*)_Right;
  }

  internal static unsafe StdYk* InitStdYk(StdYk* self, StdHc* _Parg, _Container_base0* _Pvector) {
    *(StdHc**)self = _Parg;
    return self;
  }

  internal static unsafe StdHc* GetStdHc(StdWi* self) {
    return *(StdHc**)self;
  }

  internal static unsafe SpectralData.Band* GetEdBand(StdEd* self) {
    return *(SpectralData.Band**)self;
  }

  /// <summary>
  /// Returns true for any handle and index; IsHzValid does likewise.
  /// </summary>
  internal static unsafe bool IsLkValid(LkHandle* handle, int index) {
    return true;
  }

  internal static unsafe bool IsHzValid(SamplerHandle* handle, int index) {
    return true;
  }

  internal static unsafe void NoOpStdYk(StdYk* self, StdYk* _Right) {
  }

  internal static unsafe FwHandle* ResetFw(FwHandle* self) {
    *(int*)self = -1;
    return self;
  }

  internal static unsafe EjHandle* IdentityEjIt(EjHandle* _It) {
    return _It;
  }

  internal static unsafe EjHandle* IdentityEjItAlt(EjHandle* _It) {
    return _It;
  }

  /// <summary>
  /// Copies the pointer held at source into the iterator's first field; the Yd and Ye variants do
  /// the same.
  /// </summary>
  internal static unsafe Stellar.bn.__l2.YbIterator* AssignYbIterator(Stellar.bn.__l2.YbIterator* self, sbyte** source) {
    *(sbyte**)self = *source;
    return self;
  }

  internal static unsafe Stellar.bu.__l2.YdIterator* AssignYdIterator(Stellar.bu.__l2.YdIterator* self, sbyte** source) {
    *(sbyte**)self = *source;
    return self;
  }

  internal static unsafe Stellar.bo.__l2.YeIterator* AssignYeIterator(Stellar.bo.__l2.YeIterator* self, sbyte** source) {
    *(sbyte**)self = *source;
    return self;
  }

  internal static unsafe StdHc* GetIteratorPointer(StdYl* _It) {
    return *(StdHc**)_It;
  }

  internal static unsafe StdHc* GetIteratorPointerAlt(StdYl* _It) {
    return *(StdHc**)_It;
  }

  /// <summary>
  /// This and the next two checks pass false, 0.0f and 0 to iqb, iqc and iqd respectively and
  /// return their result.
  /// </summary>
  internal static unsafe bool HasLkNoFlag(LkHandle* self) {
    return iqb(self, false);
  }

  internal static unsafe bool IsLkZeroFloat(LkHandle* self) {
    return iqc(self, 0.0f);
  }

  internal static unsafe bool IsLkZeroInt(LkHandle* self) {
    return iqd(self, 0);
  }

  /// <summary>
  /// The raw value from ine is cast to Wrapmode with no range check.
  /// </summary>
  internal static unsafe Wrapmode GetLkWrapmode(LkHandle* self) {
    return (Wrapmode)ine(self);
  }

  internal static unsafe StdWs* IdentityStdWs(StdWs* _Val) {
    return _Val;
  }

  internal static unsafe SamplerHandle* SetWrapmodeValue(SamplerHandle* self, Wrapmode* val) {
    iqk(self, *val);
    return self;
  }

  internal static unsafe SamplerHandle* SetTextureValue(SamplerHandle* self, TextureRef* val) {
    iqk(self, val);
    return self;
  }

  internal static unsafe SamplerHandle* SetFloatSamplerValue(SamplerHandle* self, FloatSampler* val) {
    ise(self, val, SamplerType.kEmissionColor);
    return self;
  }

  internal static unsafe SamplerHandle* SetNormalSamplerValue(SamplerHandle* self, NormalSampler* val) {
    isf(self, val, SamplerType.kNormalMap);
    return self;
  }

  internal static unsafe SamplerHandle* SetSpectrumSamplerValue(SamplerHandle* self, SpectrumSampler* val) {
    isg(self, val, SamplerType.kAlbedo);
    return self;
  }

  internal static unsafe SamplerHandle* SetSrgbValue(SamplerHandle* self, SrgbValue* val) {
    iqk(self, val);
    return self;
  }

  /// <summary>
  /// Passes the Spectrum's address and its byte size to ief rather than using a typed overload.
  /// </summary>
  internal static unsafe SamplerHandle* SetSpectrumValue(SamplerHandle* self, Spectrum* val) {
    ief(self, (void*)val, (ulong)sizeof(Spectrum));
    return self;
  }

  internal static unsafe SamplerHandle* SetBoolValue(SamplerHandle* self, Bool* val) {
    iql(self, val);
    return self;
  }

  internal static unsafe SamplerHandle* SetEhValue(SamplerHandle* self, EhHandle* val) {
    iqm(self, val);
    return self;
  }

  internal static unsafe SamplerHandle* SetEgValue(SamplerHandle* self, EgHandle* val) {
    iqn(self, val);
    return self;
  }

  internal static unsafe SamplerHandle* SetFgValue(SamplerHandle* self, FgHandle* val) {
    iqo(self, val);
    return self;
  }

  internal static unsafe SamplerHandle* SetFloatValue(SamplerHandle* self, float* val) {
    iqp(self, val);
    return self;
  }

  internal static unsafe SamplerHandle* SetIntValue(SamplerHandle* self, int* val) {
    iqq(self, val);
    return self;
  }

  internal static unsafe StdHc* IdentityStdHc(StdHc* _Val) {
    return _Val;
  }

  internal static unsafe void NoOpStdNz(StdNz* _Left, StdNz* _Right) {
  }

  /// <summary>
  /// Calls iad only when the stored 8-byte value is nonzero.
  /// </summary>
  internal static unsafe void DestroyStdWr(StdWr* self) {
    ulong _Right = (ulong)*(long*)self;
    if (_Right != 0uL) iad(_Right);
  }

  internal static unsafe StdHc* GetStdHcFromYl(StdYl* self) {
    return *(StdHc**)self;
  }

  /// <summary>
  /// When _Newcapacity exceeds GetStdMaxSize, ipd is called first; ipe then receives the requested
  /// capacity.
  /// </summary>
  internal static unsafe void ReserveStdWn(StdWn* self, ulong _Newcapacity) {
    if (_Newcapacity > GetStdMaxSize(self)) ipd();
    ipe(self, _Newcapacity);
  }

  /// <summary>
  /// The same element limit that AllocateStdBuffer and GetStdAllocSize enforce. At 32 bytes per
  /// element the limit times 32 equals 2^64 - 32, so the byte size always fits a ulong.
  /// </summary>
  internal static unsafe ulong GetStdMaxSize(StdWn* self) {
    return 576460752303423487uL;
  }

  internal static unsafe StdWo* AsStdWo(StdWn* self) {
    return (StdWo*)self;
  }

  internal static unsafe ulong GetStdMaxSizeWo(StdWo* allocator) {
    return 576460752303423487uL;
  }

  internal static unsafe StdWo* AsStdWoFromWq(StdWq* self) {
    return (StdWo*)self;
  }

  internal static unsafe void NoOpEjRange(EjHandle* _First, EjHandle* _Last) {
  }

  internal static unsafe YcHandle* IdentityYcIterator(YcHandle* _It) {
    return _It;
  }

  internal static unsafe YcHandle* IdentityYcIteratorAlt(YcHandle* _It) {
    return _It;
  }

  internal static unsafe YfHandle* IdentityYfIterator(YfHandle* _It) {
    return _It;
  }

  internal static unsafe YfHandle* IdentityYfIteratorAlt(YfHandle* _It) {
    return _It;
  }

  internal static unsafe void NoOpStdYlRange(StdYl* _First, StdYl* _Last) {
  }

  internal static unsafe void AssignYlIterator(StdYl* _It, StdHc** _UIt) {
    *(StdHc**)_It = *_UIt;
  }

  /// <summary>
  /// Reads the raw mode through ine and stores it via wrapmode as an out parameter.
  /// </summary>
  internal static unsafe void ReadLkWrapmode(LkHandle* v, Wrapmode* wrapmode) {
    *wrapmode = (Wrapmode)ine(v);
  }

  /// <summary>
  /// Uses the kEmissionColor pairing of the float setters; the normal reader below uses kNormalMap.
  /// </summary>
  internal static unsafe void ReadLkFloatSampler(LkHandle* v, FloatSampler* val) {
    mkr(v, val, SamplerType.kEmissionColor);
  }

  internal static unsafe void ReadLkNormalSampler(LkHandle* v, NormalSampler* val) {
    mks(v, val, SamplerType.kNormalMap);
  }

  internal static unsafe StdWo* IdentityStdWoAlt(StdWo* _Arg) {
    return _Arg;
  }

  internal static unsafe StdHc** IdentityStdHcPtr(StdHc** _Arg) {
    return _Arg;
  }

  internal static unsafe StdHc* GetHcFromIt(StdHc** _It) {
    return *_It;
  }

  internal static unsafe void ApplyFloatSampler(SamplerHandle* v, FloatSampler* val) {
    ise(v, val, SamplerType.kEmissionColor);
  }

  internal static unsafe void ApplyNormalSampler(SamplerHandle* v, NormalSampler* val) {
    isf(v, val, SamplerType.kNormalMap);
  }

  internal static unsafe void ApplySpectrumSampler(SamplerHandle* v, SpectrumSampler* val) {
    isg(v, val, SamplerType.kAlbedo);
  }

  internal static unsafe void ApplySpectrum(SamplerHandle* v, Spectrum* val) {
    ief(v, (void*)val, (ulong)sizeof(Spectrum));
  }

  internal static unsafe StdLs* IdentityStdLsAlt(StdLs* _Arg) {
    return _Arg;
  }

  internal static unsafe SpectralData.Band** IdentityBandPtr(SpectralData.Band** _Arg) {
    return _Arg;
  }

  internal static unsafe SpectralData.Band* GetBandFromIt(SpectralData.Band** _It) {
    return *_It;
  }

  internal static unsafe SpectralData.Band* DerefBandPtr(SpectralData.Band** _Val) {
    return *_Val;
  }

  internal static unsafe StdHc* IdentityStdHcPtrAlt(StdHc* _Ptr) {
    return _Ptr;
  }

  /// <summary>
  /// Dereferences the count and delegates to AllocateStdBuffer.
  /// </summary>
  internal static unsafe StdHc* AllocateStdHc(StdWo* _Al, ulong* _Count) {
    return AllocateStdBuffer(_Al, *_Count);
  }

  internal static unsafe void AssignYkIterator(StdYk* self, StdHc* _It) {
    *(StdHc**)self = _It;
  }

  internal static unsafe StdHc* AllocateStdBuffer(StdWo* allocator, ulong _Count) {
    StdHc* _Retval;
    if (_Count > 576460752303423487uL) hjp();
    ulong _Size = _Count * 32uL;
    if (_Size != 0uL)
      _Retval = (StdHc*)(_Size < 4096uL ? @new(_Size) : hvp(_Size));
    else
      _Retval = null;
    return _Retval;
  }

  internal static unsafe EjHandle* IdentityEjArg(EjHandle* _Arg) {
    return _Arg;
  }

  internal static unsafe void NoOpYcRange(YcHandle* _First, YcHandle* _Last) {
  }

  internal static unsafe void NoOpYfRange(YfHandle* _First, YfHandle* _Last) {
  }

  /// <summary>
  /// Casts both sampler handles to LkHandle* and passes them to iru, destination first.
  /// </summary>
  internal static unsafe SamplerHandle* CopySampler(SamplerHandle* self, SamplerHandle* source) {
    iru((LkHandle*)self, (LkHandle*)source);
    return self;
  }

  internal static unsafe bool IsStdHcEqual(StdHc* _Left, StdHc* _Right) {
    return isq(_Left, _Right);
  }

  internal static unsafe StdHc** IdentityStdHcPtrSecond(StdHc** _Arg) {
    return _Arg;
  }

  internal static unsafe StdHc** IdentityStdHcPtrThird(StdHc** _Arg) {
    return _Arg;
  }

  internal static unsafe SpectralData.Band** IdentityBandPtrAlt(SpectralData.Band** _Arg) {
    return _Arg;
  }

  internal static unsafe StdHc* IdentityStdHcAlt(StdHc* _Ptr) {
    return _Ptr;
  }

  /// <summary>
  /// Applies the same limit check as AllocateStdBuffer but only returns the byte count, so 10
  /// elements give 320.
  /// </summary>
  internal static ulong GetStdAllocSize(ulong _Count) {
    if (_Count > 576460752303423487uL) hjp();
    return _Count * 32uL;
  }

  internal static unsafe YcHandle* IdentityYcArg(YcHandle* _Arg) {
    return _Arg;
  }

  internal static unsafe YfHandle* IdentityYfArg(YfHandle* _Arg) {
    return _Arg;
  }

  internal static unsafe StdHc* IdentityStdHcArg(StdHc* _Arg) {
    return _Arg;
  }

  /// <summary>
  /// Passes only the range start and end to hpk; the allocator argument is not used.
  /// </summary>
  internal static unsafe void DeallocateStdHc(StdWo* allocator, StdHc* _Ptr, StdHc* end) {
    hpk(_Ptr, end);
  }

  internal static unsafe SpectralData.Band* IdentityBandArg(SpectralData.Band* _Arg) {
    return _Arg;
  }

  internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementTagsAq.__clr_placement_new_t tag) {
    return _Where;
  }

  /// <summary>
  /// Negative stored indices mark an invalid reference, while 0 and above are valid.
  /// </summary>
  internal static unsafe bool IsNodeRefValid(NodeRef* self) {
    int _Retval;
    if (*(int*)self < 0)
      _Retval = 0;
    else
      _Retval = 1;
    return _Retval != 0;
  }

  /// <summary>
  /// Node references are 4 bytes each, counted from the base address stored in the first 8 bytes,
  /// so index 5 resolves to base + 20; no bounds check is made.
  /// </summary>
  internal static unsafe NodeRef* GetNodeRefAt(NodeRefList* self, ulong i) {
    return (NodeRef*)((long)(i * 4uL) + *(long*)self);
  }

  internal static unsafe MaterialGraph* IdentityMaterialGraph(MaterialGraph* _Arg) {
    return _Arg;
  }

  /// <summary>
  /// Swaps the operands so isq always receives the StdHc first and the raw string second;
  /// IsStdStringEqualAlt keeps the given order.
  /// </summary>
  internal static unsafe bool IsStdStringEqual(sbyte* _Left, StdHc* _Right) {
    return isq(_Right, _Left);
  }

  internal static unsafe bool IsStdStringEqualAlt(StdHc* _Left, sbyte* _Right) {
    return isq(_Left, _Right);
  }

  internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementTagsK.__clr_placement_new_t tag) {
    return _Where;
  }

  internal static unsafe void delete(void* pointer, void* where, PlacementTagsK.__clr_placement_new_t tag) {
  }

  /// <summary>
  /// Hands the config to hod as an FjHandle* and returns the same pointer.
  /// </summary>
  internal static unsafe StellarRenderConfigUnman* DestroyRenderConfig(StellarRenderConfigUnman* self) {
    hod((FjHandle*)self);
    return self;
  }

  internal static unsafe FkHandle* ResetFk(FkHandle* self) {
    *(int*)self = -1;
    return self;
  }

  internal static unsafe FlHandle* ResetFl(FlHandle* self) {
    *(int*)self = -1;
    return self;
  }

  internal static unsafe SceneImpl* GetSceneImplFromJr(SceneJr* self) {
    return *(SceneImpl**)self;
  }

  internal static unsafe SceneImpl* GetSceneImplFromJs(SceneJs* self) {
    return *(SceneImpl**)self;
  }

  /// <summary>
  /// Same set-or-clear rule as SetLightFlag, applied to render options.
  /// </summary>
  internal static unsafe KlValue* SetRenderOption(KlValue* self, RenderOption flag, bool value) {
    if (value)
      *(int*)self |= (int)flag;
    else
      *(int*)self &= ~(int)flag;
    return self;
  }

  internal static unsafe void* PlacementNew(ulong size, void* _Where, PlacementTagsAf.__clr_placement_new_t tag) {
    return _Where;
  }

  internal static unsafe void delete(void* pointer, void* where, PlacementTagsAf.__clr_placement_new_t tag) {
  }

  internal static unsafe Error* AsStellarError(ErrorHandle* self) {
    return (Error*)self;
  }

  /// <summary>
  /// Runs mmc on the driver, then frees the 8-byte wrapper only when bit 0 of flags is set.
  /// ReleaseRenderDriver performs just the mmc step and never frees the wrapper.
  /// </summary>
  internal static unsafe void* DestroyRenderDriver(StellarRenderDriverUnman* self, uint flags) {
    mmc((RenderDriver*)self);
    if ((flags & 1u) != 0u) delete((void*)self, 8ul);
    return (void*)self;
  }

  internal static unsafe void ReleaseRenderDriver(StellarRenderDriverUnman* self) {
    mmc((RenderDriver*)self);
  }

  /// <summary>
  /// Same pattern with mgs: teardown always, freeing of the 8-byte wrapper only when flags bit 0 is
  /// set.
  /// </summary>
  internal static unsafe void* DestroyRendererContainer(StellarRendererContainerUnman* self, uint flags) {
    mgs((Renderer*)self);
    if ((flags & 1u) != 0u) delete((void*)self, 8ul);
    return (void*)self;
  }

  internal static unsafe void ReleaseRendererContainer(StellarRendererContainerUnman* self) {
    mgs((Renderer*)self);
  }

  /// <summary>
  /// Same pattern with mgq for the distributed renderer container.
  /// </summary>
  internal static unsafe void* DestroyDistributedRendererContainer(NordaTorRendererContainerUnman* self, uint flags) {
    mgq((DistributedRenderer*)self);
    if ((flags & 1u) != 0u) delete((void*)self, 8ul);
    return (void*)self;
  }

  internal static unsafe void ReleaseDistributedRendererContainer(NordaTorRendererContainerUnman* self) {
    mgq((DistributedRenderer*)self);
  }

  internal static unsafe RenderProgress* AsRenderProgress(RenderProgressHandle* self) {
    return (RenderProgress*)self;
  }

  /// <summary>
  /// Unlike the set-or-clear helpers, this replaces the entire driver flag mask with flag.
  /// </summary>
  internal static unsafe RenderDriverFlags* SetRenderDriverFlag(RenderDriverFlags* self, RenderDriverFlag flag) {
    *(int*)self = (int)flag;
    return self;
  }
}
