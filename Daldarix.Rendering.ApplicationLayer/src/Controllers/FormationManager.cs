/*
 * Arranges the models of a pattern instance into a formation (vee, circle, grid or scatter). It
 * places each model at a world position computed from its index in the pattern. ReconstructPattern
 * first removes and re-clones the pattern's models through the undo/redo changer when a source
 * model exists. It then calls the public ApplyFormation, which builds an IModelFormation from the
 * pattern data and places the models. Position changes go to the document-mapped copy of each node
 * through the position changer.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Project.Base;
using Daldarix.LorbeTra.Manipulate.Models;
using Daldarix.LorbeTra.Clipboard.Manage;

using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;

namespace Daldarix.Rendering.ApplicationLayer.Controllers
{
	public class FormationManager : IFormationManager
	{
		readonly IDocumentBaseContext _documentContext;
		readonly IChanger _undoRedoChanger;
		readonly IDataProvider _dataProvider;
		readonly IPositionChanger _positionChanger;

		public FormationManager(IDocumentBaseContext documentContext, IChanger undoRedoChanger, IDataProvider dataProvider, IPositionChanger positionChanger)
		{
			_documentContext = documentContext;
			_undoRedoChanger = undoRedoChanger;
			_dataProvider = dataProvider;
			_positionChanger = positionChanger;

		}

		/// <summary>
		/// Walks x, y and z from 1 upward and maps each triple to a flat index into modelNodes,
		/// with x varying fastest. For a 3×2×1 count, (x=2, y=2, z=1) gives 1 + 1·3 = 4. Indexes
		/// beyond the list yield null and are skipped, so fewer models than slots is tolerated.
		/// </summary>
		void ApplyFormation(IModelFormation modelFormation, IList<IPatternedModelInstanceDm> modelNodes)
		{
			for (var z = 1; z <= modelFormation.ItemCount.Z; ++z)
			{
				for (var y = 1; y <= modelFormation.ItemCount.Y; ++y)
				{
					for (var x = 1; x <= modelFormation.ItemCount.X; ++x)
					{
						var linearIndex = x - 1 + (y - 1) * modelFormation.ItemCount.X + (z - 1) * modelFormation.ItemCount.X * modelFormation.ItemCount.Y;
						var modelNode = modelNodes.ElementAtOrDefault(linearIndex);

						if (modelNode != null)
						{
							float formationFactorX;

							// The factor runs from 0 at the first item to 1 at the last. With 3
							// items, x=2 gives 0.5. An axis with one item gets 0, which avoids
							// dividing by zero.
							formationFactorX = (modelFormation.ItemCount.X == 1) ? 0 : (float) (x - 1) / (modelFormation.ItemCount.X - 1);

							float formationFactorY;
							formationFactorY = (modelFormation.ItemCount.Y == 1) ? 0 : (float) (y - 1) / (modelFormation.ItemCount.Y - 1);


							float formationFactorZ;
							formationFactorZ = (modelFormation.ItemCount.Z == 1) ? 0 : (float) (z - 1) / (modelFormation.ItemCount.Z - 1);

							// Only grid formations use all three factors. Every other formation is
							// driven by the X factor alone.
							var deltaMatrix = modelFormation is ModelFormationGridBased
									? modelFormation.GetMatrix(formationFactorX, formationFactorY, formationFactorZ)
									: modelFormation.GetMatrix(formationFactorX);

							// Starts from identity and copies only the A, B and C parts from the
							// node's untransformed position. The other parts of the matrix stay at
							// identity values.
							var position = Matrix34.Identity;
							position.A = modelNode.UnTransformedPosition.A;
							position.B = modelNode.UnTransformedPosition.B;
							position.C = modelNode.UnTransformedPosition.C;

							var mappedNode = _documentContext.Get<IAnimationDataProvider>().GetMappedDataModelAnimationToDocument(modelNode);
							// The world position combines the local placement, the formation
							// offset, the parent's mesh offset and the parent's world matrix, in
							// that order.
							_positionChanger.ChangeWorldPosition(mappedNode, position * deltaMatrix * modelNode.Parent.MeshOffset *
								modelNode.GetParentWorldMatrix());
						}
					}
				}
			}
		}

		/// <summary>
		/// Truncates each count to an int. Any pattern type not listed here throws
		/// ApplicationException.
		/// </summary>
		IModelFormation CreateFormation(APatternData patternData, Float3 modelCount)
		{
			var itemCount = new Int3((int)modelCount.X, (int)modelCount.Y, (int)modelCount.Z);

			switch (patternData)
			{
				case VeePatternData vee:
					return new ModelFormationVeeBased(itemCount, vee);
				case CirclePatternData circle:
					return new ModelFormationCircleBased(itemCount, circle);
				case GridPatternData grid:
					return new ModelFormationGridBased(itemCount, grid);
				case ScatterPatternData scatter:
					return new ModelFormationScatterBased(itemCount, scatter);
				default:
					throw new ApplicationException();
			}
		}

		public void ReconstructPattern(IPatternInstanceDm patternInstanceDm)
		{
			var patternInstanceDmAn = _documentContext.Get<IAnimationDataProvider>().GetMappedDataModelAnimationToDocument(patternInstanceDm);

			var mainViewContext = _documentContext.FindAllDescendentsInclusive<IMainViewContext>().First();
			var projectCurrents = mainViewContext.Get<IProjectCurrents>();

			if (patternInstanceDm.SourceModelForPattern != null)
			{
				// The list is copied first, because the removals below change
				// patternInstanceDmAn.Models while it is being looped over.
				var copyList = new List<IModelInstanceDataModel>(patternInstanceDmAn.Models);

				foreach (var modelInstanceDataModel in copyList)
				{
					_undoRedoChanger.RemoveReference(patternInstanceDmAn, "Models", modelInstanceDataModel);
					_undoRedoChanger.RemoveReference(projectCurrents.CurrentModelSet, "Models", modelInstanceDataModel);
				}
			
				// Grid formations clone X·Y·Z models, and every other formation clones X models.
				// For example, a 2×3×1 grid creates 6 clones.
				for (var count = 1; count <= (patternInstanceDm.GetFormationType() == FormationType.Grid
							? patternInstanceDm.ModelCount.X * patternInstanceDm.ModelCount.Y * patternInstanceDm.ModelCount.Z 
							: patternInstanceDm.ModelCount.X); ++count)
				{
					var modelInstanceDataModel = PatternInstanceActions.CloneModelInstanceIntoPatternModelInstance(
						patternInstanceDmAn.SourceModelForPattern, mainViewContext, _undoRedoChanger, _dataProvider, true);

					((PatternedModelInstanceDm)modelInstanceDataModel).Parent = patternInstanceDmAn;

					_undoRedoChanger.AddReference(projectCurrents.CurrentModelSet, "Models", modelInstanceDataModel);
					_undoRedoChanger.AddReference(patternInstanceDmAn, "Models", modelInstanceDataModel);
				}
			}

			ApplyFormation(patternInstanceDm);
		}

		/// <summary>
		/// Returns at once for FormationType.None. Without a source model, the existing models are
		/// laid out as a single row of Models.Count items.
		/// </summary>
		public void ApplyFormation(IPatternInstanceDm patternInstanceDm)
		{
			if (patternInstanceDm.GetFormationType() == FormationType.None)
				return;

			var modelFormation = CreateFormation(patternInstanceDm.PatternData, patternInstanceDm.SourceModelForPattern != null 
                ? patternInstanceDm.ModelCount : new Float3(patternInstanceDm.Models.Count, 1, 1));
			ApplyFormation(modelFormation, patternInstanceDm.Models.ToList());
		}
	}
}
