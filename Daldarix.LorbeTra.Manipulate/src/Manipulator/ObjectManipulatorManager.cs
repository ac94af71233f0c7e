/*
 * Chooses which manipulator should handle the current selection for a given manipulate mode and
 * selecting mode, and keeps every manipulator pointed at the active view context. The constructor
 * receives seventeen manipulators and stores each in a field and in manipulatorList. It also
 * subscribes to the draw control manager, so that a change of current view pushes the new context
 * to all of them. AcquireManipulator reads the selection from that context and narrows the choice
 * to decal, texture-mapping or object manipulators. It then walks a fixed priority order per mode
 * and returns the first manipulator that can edit at least one selected model, or null.
 */
namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
	using System;
	using System.Linq;
	using System.Windows;

	using Daldarix.Common.Base.Types;
	using Daldarix.Common.DataModel.Contexts;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Draw;
	using Daldarix.Common.Interfaces.Forms;
	using Daldarix.Common.Interfaces.Framework;
	using Daldarix.Common.Interfaces.Input;
	using Daldarix.Common.Interfaces.Manipulate;
	using Daldarix.Common.AppFramework.Modes;
	using Daldarix.Common.DataModel.Selections;
	using Daldarix.Common.Interfaces.Progress;
	using Daldarix.Common.Interfaces.Drawing;
	using Daldarix.Common.Interfaces.Contexts;

	using Daldarix.ObjectPanarchy.Panarchy;

	using Daldarix.LorbeTra.Manipulate.Interfaces;
	using Daldarix.LorbeTra.Drawing.Interfaces;
	using Daldarix.LorbeTra.ProjectDrawing.Interfaces;

	using Daldarix.LorbeTra.Manipulate.Manipulator;
	using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;

	public class ObjectManipulatorManager : IObjectManipulatorManager
	{
		/// <summary>
		/// Source of the view context; it is read once in the constructor and again on each
		/// CurrentChanged event.
		/// </summary>
		private readonly IDrawControlManager drawControlManager;

		private readonly CombinedManipulator combinedTransformManipulator;
		private readonly SteroMoveAndRotateManipulator steroMoveAndRotateManipulator;
		private readonly AimAndRotateManipulator aimAndRotateManipulator;
		private readonly ScaleManipulator scaleManipulator;
		private readonly XZYawManipulator xzYawManipulator;
		private readonly PivotManipulator pivotManipulator;

		//textureCoordinateMappingManipulators
		private readonly TextureCoordinateMappingOrthoManipulator tcmOrthoManipulator;
		private readonly TextureCoordinateMappingBoxManipulator tcmBoxManipulator;
		private readonly TextureCoordinateMappingCylinderManipulator tcmCylinderManipulator;
		private readonly TextureCoordinateMappingRadialManipulator tcmRadialManipulator;
		private readonly TextureCoordinateMappingSphereManipulator tcmSphereManipulator;

		//decalManipulators
		private readonly DecalManipulator decalManipulator;
		private readonly DecalManipulatorSpherical decalManipulatorSpherical;
		private readonly DecalManipulatorCylindrical decalManipulatorCylindrical;
		private readonly DecalMoveAndRotateManipulator decalMoveAndRotateManipulator;
		private readonly DecalScaleManipulator decalScaleManipulator;
		private readonly CompassRoseManipulator compassRoseManipulator;

		/// <summary>
		/// The constructor writes this field directly, then passes it to the manipulators once
		/// manipulatorList is built.
		/// </summary>
		private IViewBaseContext currentViewContext;
		/// <summary>
		/// Write-only property: assigning it stores the context and copies it to every entry of
		/// manipulatorList, so manipulatorList must already exist when it is assigned.
		/// </summary>
		private IViewBaseContext CurrentViewContext
		{
			set
			{
				this.currentViewContext = value;
				foreach (var man in this.manipulatorList)
				{
					man.CurrentViewContext = this.currentViewContext;
				}
			}
		}

		/// <summary>
		/// Holds each of the seventeen manipulators passed to the constructor. It is used only to
		/// broadcast the view context; AcquireManipulator picks by its own order, not by this
		/// array's.
		/// </summary>
		private readonly ObjectManipulator[] manipulatorList;

		public ObjectManipulatorManager(IDrawControlManager drawControlManager,
										ScaleManipulator scaleManipulator,
										XZYawManipulator xzYawManipulator,
										TextureCoordinateMappingOrthoManipulator tcmOrthoManipulator,
										TextureCoordinateMappingBoxManipulator tcmBoxManipulator,
										TextureCoordinateMappingCylinderManipulator tcmCylinderManipulator,
										TextureCoordinateMappingSphereManipulator tcmSphereManipulator,
										TextureCoordinateMappingRadialManipulator tcmRadialManipulator,
										CombinedManipulator combinedTransformManipulator,
										SteroMoveAndRotateManipulator steroMoveAndRotateManipulator,
										AimAndRotateManipulator aimAndRotateManipulator,
										PivotManipulator pivotManipulator,
										DecalManipulator decalManipulator,
										DecalManipulatorSpherical decalManipulatorSpherical,
										DecalManipulatorCylindrical decalManipulatorCylindrical,
										DecalMoveAndRotateManipulator decalMoveAndRotateManipulator,
										DecalScaleManipulator decalScaleManipulator,
										CompassRoseManipulator compassRoseManipulator)
		{
			this.drawControlManager = drawControlManager;
			this.decalScaleManipulator = decalScaleManipulator;
			this.decalMoveAndRotateManipulator = decalMoveAndRotateManipulator;
			this.scaleManipulator = scaleManipulator;
			this.xzYawManipulator = xzYawManipulator;
			this.tcmOrthoManipulator = tcmOrthoManipulator;
			this.tcmBoxManipulator = tcmBoxManipulator;
			this.tcmCylinderManipulator = tcmCylinderManipulator;
			this.tcmSphereManipulator = tcmSphereManipulator;
			this.tcmRadialManipulator = tcmRadialManipulator;
			this.decalManipulator = decalManipulator;
			this.decalManipulatorSpherical = decalManipulatorSpherical;
			this.decalManipulatorCylindrical = decalManipulatorCylindrical;
			this.combinedTransformManipulator = combinedTransformManipulator;
			this.steroMoveAndRotateManipulator = steroMoveAndRotateManipulator;
			this.aimAndRotateManipulator = aimAndRotateManipulator;
			this.pivotManipulator = pivotManipulator;
			this.compassRoseManipulator = compassRoseManipulator;

			// Later view switches reach the manipulators through this handler, which reassigns
			// CurrentViewContext.
			drawControlManager.CurrentChanged += drawControlManager_CurrentChanged;
			this.currentViewContext = drawControlManager.CurrentViewContext;

			manipulatorList = new ObjectManipulator[]
			{
				scaleManipulator,
				xzYawManipulator,
				pivotManipulator,
				tcmOrthoManipulator,
				tcmBoxManipulator,
				tcmCylinderManipulator,
				tcmRadialManipulator,
				tcmSphereManipulator,
				decalManipulator,
				decalManipulatorSpherical,
				decalManipulatorCylindrical,
				decalMoveAndRotateManipulator,
				decalScaleManipulator,
				combinedTransformManipulator,
				steroMoveAndRotateManipulator,
				aimAndRotateManipulator,
				compassRoseManipulator
			};
			this.CurrentViewContext = this.currentViewContext;
		}

		/// <summary>
		/// section 8.2.2.12 Manipulators 
		/// </summary>
		public static bool CanSelectTextureManipulator(IAnimationSelections selections)
		{
			// A null selection collection, such as the one AcquireManipulator passes when there is
			// no view context, means no texture manipulator.
			if (selections == null)
			{
				return false;
			}
			// Only part instances, materials and decals are counted; other selected models don't
			// affect the result.
			var ipdms = selections.OfType<IPartInstanceDataModel>();
			int ipdmsCount = ipdms.Count();
			int imdmslCount = selections.OfType<IInventoryMaterialDataModel>().Count();
			int decalCount = selections.OfType<IDecalDataModel>().Count();
			// Any decal in the selection rules out texture manipulators, whatever else is
			// selected.
			if (decalCount > 0)
			{
				return false;
			}

			// One part and no material: the part must itself carry a material, so a lone part
			// whose Material is null gives false, while one with a material gives true.
			if (ipdmsCount == 1 && imdmslCount == 0)
			{
				var ipdm = ipdms.First();
				if (ipdm == null || ipdm.Material == null)
				{
					return false;
				}
			}
			else if (ipdmsCount > 1 || imdmslCount > 1)
			{
				return false;
			}

			// Remaining cases: one part plus one material gives true without checking the part's
			// Material, one material alone gives true, and nothing relevant selected (0 and 0)
			// gives false.
			return ipdmsCount == 1 || imdmslCount == 1;
		}

		public static bool CanSelectDecalManipulator(IAnimationSelections selections)
		{
			if (selections == null)
			{
				return false;
			}
			// True only when the selection holds exactly one model and that model is a decal. A
			// decal plus a part gives counts 2 and 1 and returns false; an empty selection passes
			// 0 == 0 but fails the == 1 test.
			var ddms = selections.OfType<IDecalDataModel>();
			return selections.Count() == ddms.Count() && ddms.Count() == 1;
		}

		public Manipulator AcquireManipulator(ManipulateModes manipulateMode, SelectingModes selectingMode)
		{
			// With no view context, selections is null; the static checks then return false and
			// CanManipulatorUseAnySelectedNodes returns false too, so every mode yields null.
			var selections = currentViewContext?.Get<IAnimationSelections>();
			var context = selections;

			// Within each case the tests run top to bottom and the first manipulator that can edit
			// any selected model wins, so reordering them changes which manipulator is returned
			// when several qualify.
			switch (manipulateMode)
			{
				case ManipulateModes.Move:
					{
						// A single selected decal tries the decal manipulators first: cylindrical,
						// spherical, plain, then move-and-rotate. If none accepts it, the
						// selecting-mode branch below still runs.
						if (CanSelectDecalManipulator(context))
						{
							if (CanManipulatorUseAnySelectedNodes(decalManipulatorCylindrical))
							{
								return decalManipulatorCylindrical;
							}
							if (CanManipulatorUseAnySelectedNodes(decalManipulatorSpherical))
							{
								return decalManipulatorSpherical;
							}
							if (CanManipulatorUseAnySelectedNodes(decalManipulator))
							{
								return decalManipulator;
							}

							if (CanManipulatorUseAnySelectedNodes(decalMoveAndRotateManipulator))
							{
								return decalMoveAndRotateManipulator;
							}
						}
						// In Material mode a failed texture test ends at the null return; object
						// manipulators are tried only outside Material mode.
						if (selectingMode == SelectingModes.Material)
						{
							if (CanSelectTextureManipulator(context))
							{
								if (CanManipulatorUseAnySelectedNodes(tcmOrthoManipulator))
								{
									return tcmOrthoManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmBoxManipulator))
								{
									return tcmBoxManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmCylinderManipulator))
								{
									return tcmCylinderManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmRadialManipulator))
								{
									return tcmRadialManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmSphereManipulator))
								{
									return tcmSphereManipulator;
								}
							}
						}
						else
						{
							if (CanManipulatorUseAnySelectedNodes(aimAndRotateManipulator))
							{
								return aimAndRotateManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(steroMoveAndRotateManipulator))
							{
								return steroMoveAndRotateManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(compassRoseManipulator))
							{
								return compassRoseManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(combinedTransformManipulator))
							{
								return combinedTransformManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(compassRoseManipulator))
							{
								return compassRoseManipulator;
							}
						}
						return null;
					}

				case ManipulateModes.Rotate:
					{
						// Unlike Move, texture manipulators come first and every later group runs
						// whatever the selecting mode. A Material-mode selection that fails the
						// texture test can therefore still get a decal or object manipulator.
						if (selectingMode == SelectingModes.Material && CanSelectTextureManipulator(context))
						{
							if (CanManipulatorUseAnySelectedNodes(tcmOrthoManipulator))
							{
								return tcmOrthoManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmBoxManipulator))
							{
								return tcmBoxManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmCylinderManipulator))
							{
								return tcmCylinderManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmRadialManipulator))
							{
								return tcmRadialManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmSphereManipulator))
							{
								return tcmSphereManipulator;
							}
						}
						if (CanSelectDecalManipulator(context))
						{
							if (CanManipulatorUseAnySelectedNodes(decalManipulatorCylindrical))
							{
								return decalManipulatorCylindrical;
							}
							if (CanManipulatorUseAnySelectedNodes(decalManipulatorSpherical))
							{
								return decalManipulatorSpherical;
							}
							if (CanManipulatorUseAnySelectedNodes(decalManipulator))
							{
								return decalManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(decalMoveAndRotateManipulator))
							{
								return decalMoveAndRotateManipulator;
							}
						}


						// Object manipulators are the fallback for any selection not handled by
						// the texture or decal groups above.
						if (CanManipulatorUseAnySelectedNodes(aimAndRotateManipulator))
						{
							return aimAndRotateManipulator;
						}
						if (CanManipulatorUseAnySelectedNodes(steroMoveAndRotateManipulator))
						{
							return steroMoveAndRotateManipulator;
						}
						if (CanManipulatorUseAnySelectedNodes(combinedTransformManipulator))
						{
							return combinedTransformManipulator;
						}
						if (CanManipulatorUseAnySelectedNodes(compassRoseManipulator))
						{
							return compassRoseManipulator;
						}
						return null;
					}

				case ManipulateModes.Scale:
					{

						// Outside Material mode the combined manipulator is tried before the decal
						// group, so if it accepts the selected decal it wins over the decal
						// manipulators.
						if (selectingMode == SelectingModes.Material)
						{
							if (CanSelectTextureManipulator(context))
							{
								if (CanManipulatorUseAnySelectedNodes(tcmOrthoManipulator))
								{
									return tcmOrthoManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmBoxManipulator))
								{
									return tcmBoxManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmCylinderManipulator))
								{
									return tcmCylinderManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmRadialManipulator))
								{
									return tcmRadialManipulator;
								}
								if (CanManipulatorUseAnySelectedNodes(tcmSphereManipulator))
								{
									return tcmSphereManipulator;
								}
							}
						}
						else
						{
							if (CanManipulatorUseAnySelectedNodes(combinedTransformManipulator))
							{
								return combinedTransformManipulator;
							}
						}
						// Reached in Material mode when no texture manipulator applied, or outside
						// it when the combined manipulator accepted nothing; decalScaleManipulator
						// is offered only in this case.
						if (CanSelectDecalManipulator(context))
						{
							if (CanManipulatorUseAnySelectedNodes(decalManipulatorCylindrical))
							{
								return decalManipulatorCylindrical;
							}

							if (CanManipulatorUseAnySelectedNodes(decalManipulatorSpherical))
							{
								return decalManipulatorSpherical;
							}
							if (CanManipulatorUseAnySelectedNodes(decalManipulator))
							{
								return decalManipulator;
							}

							if (CanManipulatorUseAnySelectedNodes(decalScaleManipulator))
							{
								return decalScaleManipulator;
							}

							if (CanManipulatorUseAnySelectedNodes(combinedTransformManipulator))
							{
								return combinedTransformManipulator;
							}
						}
						// The compass rose is the last resort for Scale, whatever the selection
						// type.
						if (CanManipulatorUseAnySelectedNodes(compassRoseManipulator))
						{
							return compassRoseManipulator;
						}
						return null;
					}

				case ManipulateModes.XZYaw:
					{
						// Texture manipulators are tried twice. The first pass runs only in
						// Material mode; the else-if below runs in any selecting mode when the
						// selection is not a lone decal. The xzYaw manipulator is the final
						// fallback.
						if (selectingMode == SelectingModes.Material && CanSelectTextureManipulator(context))
						{
							if (CanManipulatorUseAnySelectedNodes(tcmOrthoManipulator))
							{
								return tcmOrthoManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmBoxManipulator))
							{
								return tcmBoxManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmCylinderManipulator))
							{
								return tcmCylinderManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmRadialManipulator))
							{
								return tcmRadialManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmSphereManipulator))
							{
								return tcmSphereManipulator;
							}
						}
						if (CanSelectDecalManipulator(context))
						{
							if (CanManipulatorUseAnySelectedNodes(decalManipulatorCylindrical))
							{
								return decalManipulatorCylindrical;
							}
							if (CanManipulatorUseAnySelectedNodes(decalManipulatorSpherical))
							{
								return decalManipulatorSpherical;
							}
							if (CanManipulatorUseAnySelectedNodes(decalManipulator))
							{
								return decalManipulator;
							}
						}
						else if (CanSelectTextureManipulator(context))
						{
							if (CanManipulatorUseAnySelectedNodes(tcmOrthoManipulator))
							{
								return tcmOrthoManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmBoxManipulator))
							{
								return tcmBoxManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmCylinderManipulator))
							{
								return tcmCylinderManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmRadialManipulator))
							{
								return tcmRadialManipulator;
							}
							if (CanManipulatorUseAnySelectedNodes(tcmSphereManipulator))
							{
								return tcmSphereManipulator;
							}
						}
						if (CanManipulatorUseAnySelectedNodes(xzYawManipulator))
						{
							return xzYawManipulator;
						}
						return null;
					}
				// Pivot ignores the selection type and offers only the pivot manipulator.
				case ManipulateModes.Pivot:
					if (CanManipulatorUseAnySelectedNodes(pivotManipulator))
					{
						return pivotManipulator;
					}
					return null;
				// Any other mode has no manipulator.
				default:
					return null;
			}
		}


		/// <summary>
		/// Asks the manipulator about each selected model and stops at the first one it can edit;
		/// an empty selection or a missing view context gives false. It fetches the selection again
		/// rather than taking it from AcquireManipulator.
		/// </summary>
		private bool CanManipulatorUseAnySelectedNodes(ObjectManipulator manipulator)
		{
			if (currentViewContext == null) return false;

			var selection = currentViewContext.Get<IAnimationSelections>();

			foreach (var dm in selection)
			{
				if (manipulator.CanManipulatorEdit(dm))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Keeps the manipulators in step with the draw control manager's current view.
		/// </summary>
		void drawControlManager_CurrentChanged(object sender, EventArgs eventArgs)
		{
			this.CurrentViewContext = drawControlManager.CurrentViewContext;
		}
	}
}
