internal unsafe partial class Module1 {

	#region DnCollection

	/// <summary>
	/// Returns the fixed id 12040 whatever self points to. IsBSplineCurveListOfType compares
	/// against the same literal, so the two values must change together.
	/// </summary>
	internal static unsafe int GetBSplineCurveListTypeId(DnCollection* self) {
		return 12040;
	}

	/// <summary>
	/// Type test with a fallback. An exact match on 12040 gives 1 at once. Any other id is passed
	/// on to exb with self viewed as an IwObject, and exb's answer is returned unchanged. For
	/// example, typeId 12040 gives 1 without calling exb.
	/// </summary>
	internal static unsafe int IsBSplineCurveListOfType(DnCollection* self, int typeId) {
		int result;
		if (12040 == typeId)
			result = 1;
		else
			result = exb((IwObject*) self, typeId);

		return result;
	}

	#endregion
	#region DpCollection

	/// <summary>
	/// Forwards both pointers to fwl and returns fwl's uint result as it is.
	/// </summary>
	internal static unsafe uint AddBrep(DpCollection* self, IwBrep* pNewElement) {
		return fwl(self, pNewElement);
	}

	/// <summary>
	/// Returns the same literal 12040 that IsBrepListOfType tests for first.
	/// </summary>
	internal static unsafe int GetBrepListTypeId(DpCollection* self) {
		return 12040;
	}

	/// <summary>
	/// Same pattern as the other type tests: 1 on an exact match with 12040, otherwise the result
	/// of exb on self viewed as an IwObject.
	/// </summary>
	internal static unsafe int IsBrepListOfType(DpCollection* self, int typeId) {
		int result;
		if (12040 == typeId)
			result = 1;
		else
			result = exb((IwObject*) self, typeId);

		return result;
	}

	#endregion

	#region DdCollection

	/// <summary>
	/// Calls fku on self before fld receives self and src, so the order of the two calls is fixed.
	/// Returning self lets a caller use the result directly, as with an assignment.
	/// </summary>
	internal static unsafe DdCollection* CopyUintList(DdCollection* self, DdCollection* src) {
		fku(self);
		fld(self, src);
		return self;
	}

	/// <summary>
	/// Passes 0 as the only extra argument to fks.
	/// </summary>
	internal static unsafe void ClearUintList(DdCollection* self) {
		fks(self, 0);}

	/// <summary>
	/// Linear search by value that stops at the first match, writes its index through nFoundIndex
	/// and returns 1. If nothing matches it returns 0 and leaves *nFoundIndex untouched, so callers
	/// must check the return value before reading the index. With elements {7, 3, 7}, searching for
	/// 7 yields index 0.
	/// </summary>
	internal static unsafe int FindUintIndex(DdCollection* self, uint pObjToFind, uint* nFoundIndex) {
		uint ui;
		// The bound is read from fkq again on every pass. With a count of 0 the body never runs
		// and the method returns 0.
		for (ui = 0; ui < fkq(self); ++ui) {
			uint u = fkw(self, ui);
			if (u == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DeCollection

	internal static unsafe DeCollection* CopyIntList(DeCollection* self, DeCollection* src) {
		flx(self);
		fmg(self, src);
		return self;
	}

	internal static unsafe void ClearIntList(DeCollection* self) {
		flv(self, 0);}

	/// <summary>
	/// Same first-match scan as the uint version, using flt for the bound and flz for each element.
	/// With duplicates, the lowest index wins.
	/// </summary>
	internal static unsafe int FindIntIndex(DeCollection* self, int pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < flt(self); ++ui) {
			int i = flz(self, ui);
			if (i == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DfCollection

	internal static unsafe DfCollection* CopyDoubleList(DfCollection* self, DfCollection* src) {
		fna(self);
		fnj(self, src);
		return self;
	}

	internal static unsafe void ClearDoubleList(DfCollection* self) {
		fmy(self, 0);}

	/// <summary>
	/// Uses exact == on doubles, so values that differ only by rounding do not match. A NaN target
	/// never matches, and 0.0 matches -0.0.
	/// </summary>
	internal static unsafe int FindDoubleIndex(DfCollection* self, double pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < fmw(self); ++ui) {
			double d = fnc(self, ui);
			if (d == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DgCollection

	internal static unsafe DgCollection* CopyDoublePointerList(DgCollection* self, DgCollection* src) {
		fod(self);
		fom(self, src);
		return self;
	}

	internal static unsafe void ClearDoublePointerList(DgCollection* self) {
		fob(self, 0);}

	/// <summary>
	/// Compares addresses, not the doubles they point to. Two distinct pointers to equal values do
	/// not match, and a null target matches only a stored null.
	/// </summary>
	internal static unsafe int FindDoublePointerIndex(DgCollection* self, double* pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < fnz(self); ++ui) {
			double* d = fof(self, ui);
			if (d == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DhCollection

	internal static unsafe DhCollection* CopyByteList(DhCollection* self, DhCollection* src) {
		fph(self);
		fpq(self, src);
		return self;
	}

	internal static unsafe void ClearByteList(DhCollection* self) {
		fpf(self, 0);}

	/// <summary>
	/// Compares signed bytes, so a byte stored as 0xFF matches a target of -1.
	/// </summary>
	internal static unsafe int FindByteIndex(DhCollection* self, sbyte pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < fpd(self); ++ui) {
			sbyte b = fpj(self, ui);
			if (b == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DiCollection

	/// <summary>
	/// Same copy order as the other lists: fqk on self, then fqt with self and src. This list has
	/// no Find method.
	/// </summary>
	internal static unsafe DiCollection* CopyPointerList(DiCollection* self, DiCollection* src) {
		fqk(self);
		fqt(self, src);
		return self;
	}

	internal static unsafe void ClearPointerList(DiCollection* self) {
		fqi(self, 0);}

	#endregion
	#region DjCollection

	internal static unsafe DjCollection* CopyAttributeIdList(DjCollection* self, DjCollection* src) {
		frn(self);
		frw(self, src);
		return self;
	}

	internal static unsafe void ClearAttributeIdList(DjCollection* self) {
		frl(self, 0);}

	/// <summary>
	/// Same first-match scan, with frj giving the bound and frp giving each int id.
	/// </summary>
	internal static unsafe int FindAttributeIdIndex(DjCollection* self, int pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < frj(self); ++ui) {
			int i = frp(self, ui);
			if (i == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DlCollection

	internal static unsafe DlCollection* CopyAssemblyList(DlCollection* self, DlCollection* src) {
		fsu(self);
		ftd(self, src);
		return self;
	}

	internal static unsafe void ClearAssemblyList(DlCollection* self) {
		fss(self, 0);}

	/// <summary>
	/// Matches by pointer identity. An equal but separate IwAssembly object at another address is
	/// not found.
	/// </summary>
	internal static unsafe int FindAssemblyIndex(DlCollection* self, IwAssembly* pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < fsq(self); ++ui) {
			IwAssembly* asm_ = fsw(self, ui);
			if (asm_ == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DmCollection

	internal static unsafe DmCollection* CopyCurveList(DmCollection* self, DmCollection* src) {
		ftx(self);
		fug(self, src);
		return self;
	}

	internal static unsafe void ClearCurveList(DmCollection* self) {
		ftv(self, 0);}

	/// <summary>
	/// Pointer-identity search over the curve list, with ftt as the bound and ftz giving each
	/// element.
	/// </summary>
	internal static unsafe int FindCurveIndex(DmCollection* self,
		IwCurve* pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < ftt(self); ++ui) {
			IwCurve* rCrv = ftz(self, ui);
			if (rCrv == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion

	#region DnCollection

	internal static unsafe DnCollection* CopyBSplineCurveList(DnCollection* self, DnCollection* src) {
		fva(self);
		fvj(self, src);
		return self;
	}

	internal static unsafe void ClearBSplineCurveList(DnCollection* self) {
		fuy(self, 0);}

	/// <summary>
	/// Pointer-identity search; returns 1 and the first index whose element equals pObjToFind.
	/// </summary>
	internal static unsafe int FindBSplineCurveIndex(DnCollection* self, IwBSplineCurve* pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < fuw(self); ++ui) {
			IwBSplineCurve* c = fvc(self, ui);
			if (c == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion
	#region DpCollection

	internal static unsafe DpCollection* CopyBrepList(DpCollection* self, DpCollection* src) {
		fwd(self);
		fwm(self, src);
		return self;
	}

	internal static unsafe void ClearBrepList(DpCollection* self) {
		fwb(self, 0);}

	/// <summary>
	/// Pointer-identity search over the brep list; returns 0 with *nFoundIndex unchanged when the
	/// brep is absent.
	/// </summary>
	internal static unsafe int FindBrepIndex(DpCollection* self, IwBrep* pObjToFind, uint* nFoundIndex) {
		uint ui;
		for (ui = 0; ui < fvz(self); ++ui) {
			IwBrep* rBrep = fwf(self, ui);
			if (rBrep == pObjToFind) {
				*nFoundIndex = ui;
				return 1;}
		}

		return 0;
	}

	#endregion

	#region fg

	/// <summary>
	/// Passes self with three zero arguments to hdi.
	/// </summary>
	internal static unsafe void ResetFgContainer(fg* self) {
		hdi(self, 0, 0, 0);}

	/// <summary>
	/// Dispose pattern shared by most types below. The release call (here hej) always runs, and
	/// only bit 0 of deleteFlags decides whether the storage is freed as well. For example, flags 3
	/// frees it, while flags 2 only releases. The returned pointer may already be freed, so callers
	/// may compare it but must not dereference it.
	/// </summary>
	internal static unsafe void* DisposeFgContainer(fg* self, uint deleteFlags) {
		hej(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region IwAssembly

	/// <summary>
	/// Fixed id 16055 for assemblies, matched first by IsAssemblyOfType.
	/// </summary>
	internal static unsafe int GetAssemblyTypeId(IwAssembly* self) {
		return 16055;
	}

	/// <summary>
	/// Falls back to fef with self viewed as an IwSAGObject when the id is not 16055.
	/// </summary>
	internal static unsafe int IsAssemblyOfType(IwAssembly* self, int typeId) {
		int result;
		if (16055 == typeId)
			result = 1;
		else
			result = fef((IwSAGObject*) self, typeId);

		return result;
	}

	/// <summary>
	/// Releases with ipp. When bit 0 is set the storage goes to fcn rather than FreeRaw, so the
	/// freeing call differs by type and must not be swapped.
	/// </summary>
	internal static unsafe void* DisposeAssembly(IwAssembly* self, uint deleteFlags) {
		ipp(self);
		if (0 != (deleteFlags & 0x01U))
			fcn(self);

		return self;
	}

	#endregion

	#region IwAssemblyInstance

	internal static unsafe int GetAssemblyInstanceTypeId(IwAssemblyInstance* self) {
		return 16056;
	}

	/// <summary>
	/// 1 for 16056; otherwise the same fef fallback used by assemblies.
	/// </summary>
	internal static unsafe int IsAssemblyInstanceOfType(IwAssemblyInstance* self, int typeId) {
		int result;
		if (16056 == typeId)
			result = 1;
		else
			result = fef((IwSAGObject*) self, typeId);

		return result;
	}

	/// <summary>
	/// Releases with ipx, then frees through fcn only when bit 0 of deleteFlags is set.
	/// </summary>
	internal static unsafe void* DisposeAssemblyInstance(IwAssemblyInstance* self, uint deleteFlags) {
		ipx(self);
		if (0 != (deleteFlags & 0x01U))
			fcn(self);

		return self;
	}

	#endregion

	#region IwEllipse

	/// <summary>
	/// Fixed values that ignore self: flags 2, dimension 1, type id 14022.
	/// </summary>
	internal static unsafe uint GetEllipseFlags(IwEllipse* self) {
		return 2;
	}

	internal static unsafe int GetEllipseDimension(IwEllipse* self) {
		return 1;
	}

	internal static unsafe int GetEllipseTypeId(IwEllipse* self) {
		return 14022;
	}

	/// <summary>
	/// Ids other than 14022 go to fig with self viewed as an IwBSplineCurve, so an ellipse also
	/// answers 1 for whatever fig accepts.
	/// </summary>
	internal static unsafe int IsEllipseOfType(IwEllipse* self, int typeId) {
		int result;
		if (14022 == typeId)
			result = 1;
		else
			result = fig((IwBSplineCurve*) self, typeId);

		return result;
	}

	/// <summary>
	/// Releases with fys and frees with FreeRaw when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposeEllipse(IwEllipse* self, uint deleteFlags) {
		fys(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region IwExtent2d

	/// <summary>
	/// Returns the square root of gaa's result for the two extents. For example, if gaa gives 25.0,
	/// the distance is 5.0. A negative gaa result would give NaN from the square root.
	/// </summary>
	internal static unsafe double GetExtent2dDistance(
		IwExtent2d* self, IwExtent2d* crOther) {
		return iwos_Sqrt(gaa(self, crOther));
	}

	/// <summary>
	/// Same as GetExtent2dDistance, but takes the root of gab's result.
	/// </summary>
	internal static unsafe double GetExtent2dMaxDistance(
		IwExtent2d* self, IwExtent2d* crOther) {
		return iwos_Sqrt(gab(self, crOther));
	}

	#endregion

	#region IwPolygonOutputCallback

	/// <summary>
	/// Each callback hook here ignores its arguments and returns 1000, including the options and
	/// type id queries. An override is needed for any other behaviour.
	/// </summary>
	internal static unsafe int OnFaceOutputBegin(
		IwPolygonOutputCallback* self, IwFace* pFace) {
		return 1000;
	}

	internal static unsafe int GetPolygonOutputCallbackOptions(IwPolygonOutputCallback* self) {
		return 1000;
	}

	internal static unsafe int OnFaceOutputReplaced(
		IwPolygonOutputCallback* self,
			IwFace* pFace, IwFace* pOrigFace) {
		return 1000;
	}

	internal static unsafe int OnFaceTessellationFailed(
		IwPolygonOutputCallback* self, int bFailedFaceTess) {
		return 1000;
	}

	internal static unsafe int GetPolygonOutputCallbackTypeId(
		IwPolygonOutputCallback* self) {
		return 1000;
	}

	/// <summary>
	/// Releases with gap and frees with delete, not FreeRaw, when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposePolygonOutputCallback(IwPolygonOutputCallback* self, uint deleteFlags) {
		gap(self);
		if (0 != (deleteFlags & 0x01U))
			delete(self);

		return self;
	}

	#endregion
	#region IwPolygonDXFOutput

	/// <summary>
	/// Same dispose pattern as the polygon callback: the type's release call runs first, and delete
	/// runs only when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposePolygonDxfOutput(IwPolygonDXFOutput* self, uint deleteFlags) {
		gbn(self);
		if (0 != (deleteFlags & 0x01U))
			delete(self);

		return self;
	}

	#endregion
	#region IwWavefrontOBJOutput

	internal static unsafe void* DisposeWavefrontObjOutput(IwWavefrontOBJOutput* self, uint deleteFlags) {
		gbs(self);
		if (0 != (deleteFlags & 0x01U))
			delete(self);

		return self;
	}

	#endregion
	#region IwPolygonSLAOutput

	internal static unsafe void* DisposePolygonSlaOutput(IwPolygonSLAOutput* self, uint deleteFlags) {
		gbx(self);
		if (0 != (deleteFlags & 0x01U))
			delete(self);

		return self;
	}

	#endregion
	#region IwPolygonSLPOutput

	internal static unsafe void* DisposePolygonSlpOutput(IwPolygonSLPOutput* self, uint deleteFlags) {
		gcd(self);
		if (0 != (deleteFlags & 0x01U))
			delete(self);

		return self;
	}

	#endregion

	#region IwFace

	/// <summary>
	/// Fixed id 16002; IsFaceOfType falls back to fcf with self viewed as an IwTopology.
	/// </summary>
	internal static unsafe int GetFaceTypeId(IwFace* self) {
		return 16002;
	}

	internal static unsafe int IsFaceOfType(IwFace* self, int typeId) {
		int result;
		if (16002 == typeId)
			result = 1;
		else
			result = fcf((IwTopology*) self, typeId);

		return result;
	}

	/// <summary>
	/// Releases with jac and frees through fcn when bit 0 of deleteFlags is set.
	/// </summary>
	internal static unsafe void* DisposeFace(IwFace* self, uint deleteFlags) {
		jac(self);
		if (0 != (deleteFlags & 0x01U))
			fcn(self);

		return self;
	}

	#endregion
	#region fi

	/// <summary>
	/// Passes self and three zeros to hen; the matching dispose releases with hfo.
	/// </summary>
	internal static unsafe void ResetFiContainer(fi* self) {
		hen(self, 0, 0, 0);}

	internal static unsafe void* DisposeFiContainer(fi* self, uint deleteFlags) {
		hfo(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region IwLine

	/// <summary>
	/// Fixed values for lines: flags 1, dimension 1, subtype 0, type id 14010.
	/// </summary>
	internal static unsafe uint GetLineFlags(IwLine* self) {
		return 1;
	}

	internal static unsafe int GetLineDimension(IwLine* self) {
		return 1;
	}

	internal static unsafe int GetLineSubtype(IwLine* self) {
		return 0;
	}

	internal static unsafe int GetLineTypeId(IwLine* self) {
		return 14010;
	}

	/// <summary>
	/// 1 for 14010; otherwise fig decides, as with IwEllipse.
	/// </summary>
	internal static unsafe int IsLineOfType(IwLine* self, int typeId) {
		int result;
		if (14010 == typeId)
			result = 1;
		else
			result = fig((IwBSplineCurve*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeLine(IwLine* self, uint deleteFlags) {
		gcr(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region IwMemBlockMgr

	/// <summary>
	/// Releases with gdn and frees with delete when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposeMemBlockMgr(IwMemBlockMgr* self, uint deleteFlags) {
		gdn(self);
		if (0 != (deleteFlags & 0x01U))
			delete(self);

		return self;
	}

	#endregion
	#region fk

	/// <summary>
	/// Passes self and three zeros to gdv, although DisposeFkContainer releases with hgr.
	/// </summary>
	internal static unsafe void ResetFkContainer(fk* self) {
		gdv(self, 0, 0, 0);}

	internal static unsafe void* DisposeFkContainer(fk* self, uint deleteFlags) {
		hgr(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region fn

	/// <summary>
	/// Passes self and three zeros to hgu.
	/// </summary>
	internal static unsafe void ResetFnContainer(fn* self) {
		hgu(self, 0, 0, 0);}

	internal static unsafe void* DisposeFnContainer(fn* self, uint deleteFlags) {
		hhv(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwAttributeData

	/// <summary>
	/// Writes eight zero bytes at the start of self and leaves any bytes beyond them as they were.
	/// Returns self so the call can be chained.
	/// </summary>
	internal static unsafe IwAttributeData* ClearAttributeData(
		IwAttributeData* self) {
		*(long*) self = 0L;
		return self;
	}

	#endregion
	#region IwAttribute

	/// <summary>
	/// The base attribute reports 0 flags, 0 count and 0 size, and null for every data pointer.
	/// Callers must check for null before reading data.
	/// </summary>
	internal static unsafe uint GetAttributeFlags(IwAttribute* self) {
		return 0;
	}

	internal static unsafe uint GetAttributeCount(IwAttribute* self) {
		return 0;
	}

	internal static unsafe uint GetAttributeSize(IwAttribute* self) {
		return 0;
	}

	internal static unsafe int* GetAttributeIntData(IwAttribute* self) {
		return null;
	}

	internal static unsafe double* GetAttributeDoubleData(IwAttribute* self) {
		return null;
	}

	internal static unsafe sbyte* GetAttributeStringData(IwAttribute* self) {
		return null;
	}

	/// <summary>
	/// Fixed id 12070. The attribute subtypes below fall back to IsAttributeOfType, which ends at
	/// exb.
	/// </summary>
	internal static unsafe int GetAttributeTypeId(IwAttribute* self) {
		return 12070;
	}

	internal static unsafe int IsAttributeOfType(IwAttribute* self, int typeId) {
		int result;
		if (12070 == typeId)
			result = 1;
		else
			result = exb((IwObject*) self, typeId);

		return result;
	}

	/// <summary>
	/// Uses ReleaseAttribute, the same call that ReleaseTagAttributeData makes, and then FreeRaw
	/// when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposeAttribute(IwAttribute* self, uint deleteFlags) {
		ReleaseAttribute(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwGenericAttribute

	internal static unsafe int GetGenericAttributeTypeId(IwGenericAttribute* self) {
		return 12073;
	}

	/// <summary>
	/// Chained test. For example, IsGenericAttributeOfType(self, 12070) fails the 12073 check,
	/// calls IsAttributeOfType, matches 12070 there and returns 1.
	/// </summary>
	internal static unsafe int IsGenericAttributeOfType(
		IwGenericAttribute* self, int typeId) {
		int result;
		if (12073 == typeId)
			result = 1;
		else
			result = IsAttributeOfType((IwAttribute*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeGenericAttribute(IwGenericAttribute* self, uint deleteFlags) {
		gez(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwLongAttribute

	/// <summary>
	/// Differs from the base attribute by reporting flags 1; count and size stay 0, and the double
	/// and string data pointers stay null.
	/// </summary>
	internal static unsafe uint GetLongAttributeFlags(IwLongAttribute* self) {
		return 1;
	}

	internal static unsafe uint GetLongAttributeCount(IwLongAttribute* self) {
		return 0;
	}

	internal static unsafe uint GetLongAttributeSize(IwLongAttribute* self) {
		return 0;
	}

	internal static unsafe double* GetLongAttributeDoubleData(IwLongAttribute* self) {
		return null;
	}

	internal static unsafe sbyte* GetLongAttributeStringData(IwLongAttribute* self) {
		return null;
	}

	internal static unsafe int GetLongAttributeTypeId(IwLongAttribute* self) {
		return 12071;
	}

	/// <summary>
	/// 1 for 12071; otherwise the base attribute chain decides.
	/// </summary>
	internal static unsafe int IsLongAttributeOfType(IwLongAttribute* self, int typeId) {
		int result;
		if (12071 == typeId)
			result = 1;
		else
			result = IsAttributeOfType((IwAttribute*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeLongAttribute(IwLongAttribute* self, uint deleteFlags) {
		gfm(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwPointerAttribute

	internal static unsafe int GetPointerAttributeTypeId(IwPointerAttribute* self) {
		return 12074;
	}

	/// <summary>
	/// 1 for 12074; otherwise IsAttributeOfType.
	/// </summary>
	internal static unsafe int IsPointerAttributeOfType(IwPointerAttribute* self, int typeId) {
		int result;
		if (12074 == typeId)
			result = 1;
		else
			result = IsAttributeOfType((IwAttribute*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposePointerAttribute(IwPointerAttribute* self, uint deleteFlags) {
		ggb(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwVector3dAttribute

	/// <summary>
	/// Reports flags 0, dimension 3 and count 0 regardless of self.
	/// </summary>
	internal static unsafe uint GetVector3dAttributeFlags(IwVector3dAttribute* self) {
		return 0;
	}

	internal static unsafe uint GetVector3dAttributeDimension(IwVector3dAttribute* self) {
		return 3;
	}

	internal static unsafe uint GetVector3dAttributeCount(IwVector3dAttribute* self) {
		return 0;
	}

	internal static unsafe int* GetVector3dAttributeIntData(IwVector3dAttribute* self) {
		return null;
	}

	internal static unsafe sbyte* GetVector3dAttributeStringData(IwVector3dAttribute* self) {
		return null;
	}

	internal static unsafe int GetVector3dAttributeTypeId(IwVector3dAttribute* self) {
		return 12072;
	}

	internal static unsafe int IsVector3dAttributeOfType(IwVector3dAttribute* self, int typeId) {
		int result;
		if (12072 == typeId)
			result = 1;
		else
			result = IsAttributeOfType((IwAttribute*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeVector3dAttribute(IwVector3dAttribute* self, uint deleteFlags) {
		ggk(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwDrawingAttribute

	internal static unsafe uint GetDrawingAttributeFlags(IwDrawingAttribute* self) {
		return 0;
	}

	/// <summary>
	/// Reports a dimension of 14 with flags 0 and count 0.
	/// </summary>
	internal static unsafe uint GetDrawingAttributeDimension(IwDrawingAttribute* self) {
		return 14;
	}

	internal static unsafe uint GetDrawingAttributeCount(IwDrawingAttribute* self) {
		return 0;
	}

	internal static unsafe int* GetDrawingAttributeIntData(IwDrawingAttribute* self) {
		return null;
	}

	internal static unsafe sbyte* GetDrawingAttributeStringData(IwDrawingAttribute* self) {
		return null;
	}

	internal static unsafe int GetDrawingAttributeTypeId(IwDrawingAttribute* self) {
		return 12077;
	}

	internal static unsafe int IsDrawingAttributeOfType(IwDrawingAttribute* self, int typeId) {
		int result;
		if (12077 == typeId)
			result = 1;
		else
			result = IsAttributeOfType((IwAttribute*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeDrawingAttribute(IwDrawingAttribute* self, uint deleteFlags) {
		ggz(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwTagAttribute

	/// <summary>
	/// Reports a dimension of 8 with flags 0, count 0 and null double and string data.
	/// </summary>
	internal static unsafe uint GetTagAttributeDimension(IwTagAttribute* self) {
		return 8;
	}

	internal static unsafe uint GetTagAttributeFlags(IwTagAttribute* self) {
		return 0;
	}

	internal static unsafe uint GetTagAttributeCount(IwTagAttribute* self) {
		return 0;
	}

	internal static unsafe double* GetTagAttributeDoubleData(IwTagAttribute* self) {
		return null;
	}

	internal static unsafe sbyte* GetTagAttributeStringData(IwTagAttribute* self) {
		return null;
	}

	internal static unsafe int GetTagAttributeTypeId(IwTagAttribute* self) {
		return 12076;
	}

	internal static unsafe int IsTagAttributeOfType(IwTagAttribute* self, int typeId) {
		int result;
		if (12076 == typeId)
			result = 1;
		else
			result = IsAttributeOfType((IwAttribute*) self, typeId);

		return result;
	}

	/// <summary>
	/// Releases through the base attribute's ReleaseAttribute.
	/// </summary>
	internal static unsafe void ReleaseTagAttributeData(IwTagAttribute* self) {ReleaseAttribute((IwAttribute*) self);}

	/// <summary>
	/// Passes 106 followed by nine zero arguments to iyn.
	/// </summary>
	internal static unsafe void InitializeTagAttribute(IwTagAttribute* self) {
		iyn(self, (uint) 106, 0, 0, 0, 0, 0, 0, 0, 0, 0);}

	#endregion
	#region fo

	/// <summary>
	/// Passes self and three zeros to hhz.
	/// </summary>
	internal static unsafe void ResetFoContainer(fo* self) {
		hhz(self, 0, 0, 0);}

	internal static unsafe void* DisposeFoContainer(fo* self, uint deleteFlags) {
		hja(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region fp

	/// <summary>
	/// Passes self and three zeros to gia.
	/// </summary>
	internal static unsafe void ResetFpContainer(fp* self) {
		gia(self, 0, 0, 0);}

	internal static unsafe void* DisposeFpContainer(fp* self, uint deleteFlags) {
		hjv(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region MeshContainer

	/// <summary>
	/// Looks up an IwContext for the block through ilu and hands both to iwos_Free. This treats ptr
	/// as an IwObject, so it only suits blocks from which ilu can read a context.
	/// </summary>
	internal static unsafe void FreeMemory(void* ptr) {
		void* p = ptr;
		IwContext* pIwContext = ilu((IwObject*) p);
		iwos_Free(p, pIwContext);}

	/// <summary>
	/// Frees ptr with iwos_Free, using the context that ilu returns for ptr, as FreeMemory does.
	/// </summary>
	internal static unsafe void FreeMemoryInContext(void* ptr,
		IwContext* context) {
		void* ptr2 = ptr;
		IwContext* pIwContext = ilu((IwObject*) ptr2);
		iwos_Free(ptr2, pIwContext);}

	/// <summary>
	/// Releases with gih, then frees through FreeMemory, so the block is returned with the context
	/// that ilu finds on it.
	/// </summary>
	internal static unsafe void* DisposeMeshContainer(
		IwMeshContainer* self, uint deleteFlags) {
		gih(self);
		if (0 != (deleteFlags & 0x01U))
			FreeMemory(self);

		return self;
	}

	/// <summary>
	/// Releases with gil and frees with delete when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposePolygonToMeshOutput(
		IwPolygonToMESHOutput* self, uint deleteFlags) {
		gil(self);
		if (0 != (deleteFlags & 0x01U))
			delete(self);

		return self;
	}

	#endregion
	#region IwSurface

	/// <summary>
	/// Returns 1001 without using the file name or flags.
	/// </summary>
	internal static unsafe int WriteSurfaceToFile(IwSurface* self,
		sbyte* cOutputFileName,
		int		bSkipHeaderWrite,
		int		bNewFile) {
		return 1001;
	}

	internal static unsafe int GetSurfaceTypeId(IwSurface* self) {
		return 15001;
	}

	/// <summary>
	/// 1 for 15001; otherwise fbz with self viewed as an IwAObject.
	/// </summary>
	internal static unsafe int IsSurfaceOfType(IwSurface* self, int typeId) {
		int result;
		if (15001 == typeId)
			result = 1;
		else
			result = fbz((IwAObject*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeSurface(IwSurface* self, uint deleteFlags) {
		gje(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region fr

	internal static unsafe void ResetFrContainer(fr* self) {
		hjy(self, 0, 0, 0);}

	/// <summary>
	/// Releases with hkz and frees with FreeRaw when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposeFrContainer(fr* self, uint deleteFlags) {
		hkz(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	/// <summary>
	/// Returns 1001 for every input and does not write to rSolutions.
	/// </summary>
	internal static unsafe int SolveSurfacePoint(IwSurface* self,
		IwExtent2d* crUVDomain,
		IwSolverOperationType eSolverOperation,
		IwVector3d* crTestPoint,
		IwVector3d* cpOptInteriorPointingVector,
		double dDistanceTolerance,
		double* cpdOptTargetDistance,
		IwSolutionRequestedType eSolutionRequested,
		IwSolutionArray* rSolutions) {
		return 1001;
	}

	/// <summary>
	/// Passes every argument unchanged to iwt and returns its result, so point and derivative
	/// outputs come only from iwt.
	/// </summary>
	internal static unsafe int EvaluateSurfacePoint(
		IwSurface* self,
		IwVector2d* crUV,
			int bUFromLeft, int bVFromLeft,
		IwVector3d* rPoint,
		IwVector3d* rDU,
		IwVector3d* rDV) {
		return iwt(self, crUV, bUFromLeft, bVFromLeft, rPoint, rDU, rDV);
	}

	internal static unsafe int GetSurfaceDimension(IwSurface* self) {
		return 1;
	}

	/// <summary>
	/// Returns 0 for any vector.
	/// </summary>
	internal static unsafe int IsPointOnSurface(
		IwSurface* self, IwVector3d* crVector) {
		return 0;
	}

	/// <summary>
	/// Returns 1001 and writes nothing, including rbNeedsMoreIntersections and the optional curve
	/// and deviation lists.
	/// </summary>
	internal static unsafe int IntersectSurfaceWithPlane(
		IwSurface* self,
			IwContext* crContext,
			IwExtent2d* crUVDomain,
			IwPlane* crOtherPlane,
			IwExtent2d* crOtherUVDomain,
			int* bUseSurfaceEdges,
			double*	pdOpt3DApproximationTol,
			double*	pdOptAngleTolRadians,
			int*	rbNeedsMoreIntersections,
			DmCollection*		pOpt3DCurves,
			DmCollection*		pOptSurface1UVCurves,
			DmCollection*		pOptSurface2UVCurves,
			ea*		pOptCurveTypes,
			DfCollection*		pOptDeviations) {
		return 1001;
	}

	#region IwBSplineSurface

	internal static unsafe int GetBSplineSurfaceTypeId(IwBSplineSurface* self) {
		return 15002;
	}

	/// <summary>
	/// 1 for 15002; otherwise IsSurfaceOfType.
	/// </summary>
	internal static unsafe int IsBSplineSurfaceOfType(IwBSplineSurface* self, int typeId) {
		int result;
		if (15002 == typeId)
			result = 1;
		else
			result = IsSurfaceOfType((IwSurface*) self, typeId);

		return result;
	}

	#endregion
	#region fs

	internal static unsafe void ResetFsContainer(fs* self) {
		hlb(self, 0, 0, 0);}

	internal static unsafe void* DisposeFsContainer(fs* self, uint deleteFlags) {
		hmc(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwPlane

	internal static unsafe int GetPlaneTypeId(IwPlane* self) {
		return 15011;
	}

	/// <summary>
	/// Three-level chain. For example, IsPlaneOfType(self, 15001) fails 15011 and then 15002, and
	/// returns 1 at IsSurfaceOfType's 15001 check.
	/// </summary>
	internal static unsafe int IsPlaneOfType(IwPlane* self, int typeId) {
		int result;
		if (15011 == typeId)
			result = 1;
		else
			result = IsBSplineSurfaceOfType((IwBSplineSurface*) self, typeId);

		return result;
	}

	/// <summary>
	/// Releases with gkn and frees with FreeRaw when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposePlane(IwPlane* self, uint deleteFlags) {
		gkn(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwRegion

	internal static unsafe int GetRegionTypeId(IwRegion* self) {
		return 16012;
	}

	/// <summary>
	/// 1 for 16012; otherwise fdi with self viewed as an IwOwningTopology.
	/// </summary>
	internal static unsafe int IsRegionOfType(IwRegion* self, int typeId) {
		int result;
		if (16012 == typeId)
			result = 1;
		else
			result = fdi((IwOwningTopology*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeRegion(IwRegion* self, uint deleteFlags) {
		iuv(self);
		if (0 != (deleteFlags & 0x01U))
			fcn(self);

		return self;
	}

	#endregion
	#region IwShell

	internal static unsafe int GetShellTypeId(IwShell* self) {
		return 16013;
	}

	/// <summary>
	/// 1 for 16013; otherwise the same fdi fallback as regions.
	/// </summary>
	internal static unsafe int IsShellOfType(IwShell* self, int typeId) {
		int result;
		if (16013 == typeId)
			result = 1;
		else
			result = fdi((IwOwningTopology*) self, typeId);

		return result;
	}

	/// <summary>
	/// Releases with iom and frees through fcn when bit 0 of deleteFlags is set.
	/// </summary>
	internal static unsafe void* DisposeShell(IwShell* self, uint deleteFlags) {
		iom(self);
		if (0 != (deleteFlags & 0x01U))
			fcn(self);

		return self;
	}

	#endregion
	#region IwTree

	internal static unsafe int GetTreeTypeId(IwTree* self) {
		return 12200;
	}

	/// <summary>
	/// 1 for 12200; otherwise exb.
	/// </summary>
	internal static unsafe int IsTreeOfType(IwTree* self, int typeId) {
		int result;
		if (12200 == typeId)
			result = 1;
		else
			result = exb((IwObject*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeTree(IwTree* self, uint deleteFlags) {
		irp(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region IwMapPtrToPtr

	internal static unsafe int GetMapPtrToPtrTypeId(IwMapPtrToPtr* self) {
		return 12003;
	}

	internal static unsafe int IsMapPtrToPtrOfType(IwMapPtrToPtr* self, int typeId) {
		int result;
		if (12003 == typeId)
			result = 1;
		else
			result = exb((IwObject*) self, typeId);

		return result;
	}

	/// <summary>
	/// Passes 100 and 0 to gmq.
	/// </summary>
	internal static unsafe void InitializeMapPtrToPtr(IwMapPtrToPtr* self) {
		gmq(self, (uint) 100, 0);}

	internal static unsafe void* DisposeMapPtrToPtr(IwMapPtrToPtr* self, uint deleteFlags) {
		ita(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	/// <summary>
	/// isz returns an address for key, and newValue is stored through that address. An existing
	/// value for key is replaced without being freed here.
	/// </summary>
	internal static unsafe void SetMapEntry(IwMapPtrToPtr* self,
		void* key, void* newValue) {
		*(void**) isz(self, key) = newValue;
	}

	#endregion

	#region IwCacheObj

	/// <summary>
	/// Release is just ewq on self viewed as an IwObject.
	/// </summary>
	internal static unsafe void ReleaseCacheObj(IwCacheObj* self) {ewq((IwObject*) self);}

	internal static unsafe void* DisposeCacheObj(IwCacheObj* self, uint deleteFlags) {
		ReleaseCacheObj(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwCacheMgr

	/// <summary>
	/// Releases with iyi and frees with FreeRaw when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposeCacheMgr(IwCacheMgr* self, uint deleteFlags) {
		iyi(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region fu

	internal static unsafe void* DisposeFuContainer(fu* self, uint deleteFlags) {
		hbv(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region fv

	internal static unsafe void* DisposeFvContainer(fv* self, uint deleteFlags) {
		hbx(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwAltSrfCache

	/// <summary>
	/// Releases with iso, then FreeRaw when bit 0 is set.
	/// </summary>
	internal static unsafe void* DisposeAltSurfaceCache(IwAltSrfCache* self, uint deleteFlags) {
		iso(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region IwSurfaceCache

	internal static unsafe int GetSurfaceCacheTypeId(IwSurfaceCache* self) {
		return 15100;
	}

	/// <summary>
	/// 1 for 15100; otherwise exb.
	/// </summary>
	internal static unsafe int IsSurfaceCacheOfType(IwSurfaceCache* self, int typeId) {
		int result;
		if (15100 == typeId)
			result = 1;
		else
			result = exb((IwObject*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeSurfaceCache(IwSurfaceCache* self, uint deleteFlags) {
		inl(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	/// <summary>
	/// Sets *rbPointIsOk to 1 and returns 1000 for every UV point; the point itself is never read.
	/// </summary>
	internal static unsafe int TestSurfaceCachePoint(IwSurfaceCache* self,
		IwVector2d* crUVPoint, int* rbPointIsOk) {
		*rbPointIsOk = 1;
		return 1000;
	}

	#endregion

	#region IwTrimSrfCache

	internal static unsafe int GetTrimSurfaceCacheTypeId(IwTrimSrfCache* self) {
		return 16300;
	}

	/// <summary>
	/// For example, IsTrimSurfaceCacheOfType(self, 15100) fails 16300, then matches in
	/// IsSurfaceCacheOfType and returns 1.
	/// </summary>
	internal static unsafe int IsTrimSurfaceCacheOfType(IwTrimSrfCache* self, int typeId) {
		int result;
		if (16300 == typeId)
			result = 1;
		else
			result = IsSurfaceCacheOfType((IwSurfaceCache*) self, typeId);

		return result;
	}

	internal static unsafe void* DisposeTrimSurfaceCache(IwTrimSrfCache* self, uint deleteFlags) {
		ite(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion
	#region TrimSurfaceCacheList

	/// <summary>
	/// Passes self and three zeros to hna; DisposeFwContainer releases the same list with hob.
	/// </summary>
	internal static unsafe void ResetFwContainer(TrimSurfaceCacheList* self) {
		hna(self, 0, 0, 0);}

	internal static unsafe void* DisposeFwContainer(TrimSurfaceCacheList* self, uint deleteFlags) {
		hob(self);
		if (0 != (deleteFlags & 0x01U))
			FreeRaw(self);

		return self;
	}

	#endregion

	#region IwSubdivisionTolerances

	/// <summary>
	/// Leaves every field of self unchanged.
	/// </summary>
	internal static unsafe void ResetSubdivisionTolerances(IwSubdivisionTolerances* self) {
		// do nothing
	}

	#endregion
}
