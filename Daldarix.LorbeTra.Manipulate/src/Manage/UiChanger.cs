using Daldarix.Common.Base;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.Playback;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.Linq;
using Daldarix.LocalizationResources.ManipulateResources;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
	/// <summary>
	/// Routes UI property and reference edits to the undoable project document, the animation layer
	/// or the current configuration, depending on what the edited model is and whether it is
	/// animated.
	/// </summary>
	public class UiChanger : IUiChanger, IChanger
	{
		#region member data

		private readonly IUndoRedoChanger projectChanger;
		private readonly IAnimationChanger animationChanger;
		private readonly IProjectDocument projectDocument;
		private readonly IAnimationPoserManager poserManager;
		private readonly IAnimationDataProvider animationDocument;
		private readonly IKeyframeCreator keyframeCreator;
		private readonly IAnimationPlaybackManager animationPlaybackManager;
		private readonly IUserSettings userSettings;
		private readonly IDrawControlManager drawControlManager;
		private readonly INotifications notifications;

		private static readonly ILog log = LogManager.GetLogger();

		#endregion

		#region properties
		/// <summary>
		/// Set by the ChangeProperty overloads that take an override and cleared when they return,
		/// so only reference changes made during that call pass the override.
		/// </summary>
		private ChangeType? overrideChangeType;

		#endregion

		/// <summary>
		/// Null when there is no current view context; every configuration branch checks for null
		/// first and then falls through to the normal document change.
		/// </summary>
		private IProjectCurrents CurrentProjectCurrents
		{
			get
			{
				if (drawControlManager.CurrentViewContext == null)
					return null;

				return drawControlManager.CurrentViewContext.GetService<IProjectCurrents>();
			}
		}

		public bool IsProRenderActive
		{
			get { return userSettings.RenderEngine == Common.Base.Types.RenderEngine.ProRender; }
		}

		public UiChanger(IUndoRedoChanger projectChanger, IProjectDocument projectDocument, IAnimationChanger animationChanger, IAnimationDataProvider animationDocument, IKeyframeCreator keyframeCreator, IAnimationPlaybackManager animationPlaybackManager, IUserSettings userSettings, IDrawControlManager drawControlManager, IAnimationPoserManager poserManager, INotifications notifications)
		{
			this.projectChanger = projectChanger;
			this.poserManager = poserManager;
			this.drawControlManager = drawControlManager;
			this.userSettings = userSettings;
			this.animationPlaybackManager = animationPlaybackManager;
			this.keyframeCreator = keyframeCreator;
			this.animationDocument = animationDocument;
			this.animationChanger = animationChanger;
			this.projectDocument = projectDocument;
			this.notifications = notifications;
		}

		#region IChanger Members

		/// <summary>
		/// Stores the override before delegating, so it also applies to any nested ChangeProperty
		/// calls made during this change.
		/// </summary>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType, string genericParameterName)
		{
			this.overrideChangeType = overrideChangeType;
			ChangeProperty<T>(dataModel, propertyName, newValue, genericParameterName);
			this.overrideChangeType = null;
		}

		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, ChangeType? overrideChangeType)
		{
			this.overrideChangeType = overrideChangeType;
			ChangeProperty<T>(dataModel, propertyName, newValue);
			this.overrideChangeType = null;
		}

		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue)
		{
			ChangeProperty<T>(dataModel, propertyName, newValue, string.Empty);
		}

		/// <summary>
		/// Order matters: reference changes go first, then unmapped models, then clearing
		/// live-update flags, then the animated paths, then configuration records, and finally the
		/// plain undoable document change.
		/// </summary>
		public void ChangeProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue, string genericParameterName)
		{
			// First see if this is a data model reference change. Easy.
			if (newValue is IBaseDataModel &&
				!(newValue is IAnimationKeyframeChannelSet))
			{
				ChangeReferenceProperty(dataModel, propertyName, newValue as IBaseDataModel);

				// Update material user applied flag
				if (dataModel is IPartInstanceDataModel && propertyName == "Material")
				{
					// Recurses through this same method, so the flag change is itself routed
					// through the mapping, animation and configuration logic.
					ChangeProperty(dataModel, "UserAppliedMaterial", true);
				}
				return;
			}

			// We better have an mapping to a material document in the animation document
			T animDataModelValue = newValue;
			// A value that knows its data provider is translated into its document counterpart,
			// but only the final document change uses the translated value; the animation paths
			// keep the original.
			if (newValue is IDataProviderAware)
			{
				animDataModelValue = (T)((IDataProviderAware)newValue).MapAnimationToDocument(animationDocument);
			}

			// A model with no document counterpart can't be animated or tracked by a
			// configuration, so it gets a plain change on itself.
			IBaseDataModel documentDataModel = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(dataModel);
			if (documentDataModel == null)
			{
				// Abort! Can't animate a new material!  :(
				// Make the non-animated change
				projectChanger.ChangeProperty(dataModel, propertyName, newValue);
				return;
			}

			// Update CanBeLiveUpdated if relevant change was made
			if (dataModel is IBackgroundDataModel && propertyName != "CanBeLiveUpdated")
			{
				// Any other edit to a live-updatable background, plate or material clears
				// CanBeLiveUpdated. The name check stops the nested call from recursing forever.
				if (((IBackgroundDataModel)dataModel).CanBeLiveUpdated)
				{
					ChangeProperty(dataModel, "CanBeLiveUpdated", false);
				}
			}
			if (dataModel is IBackgroundPlateDataModel && propertyName != "CanBeLiveUpdated")
			{
				if (((IBackgroundPlateDataModel)dataModel).CanBeLiveUpdated)
				{
					ChangeProperty(dataModel, "CanBeLiveUpdated", false);
				}
			}
			if (dataModel is IInventoryMaterialDataModel && propertyName != "CanBeLiveUpdated")
			{
				if (((IInventoryMaterialDataModel)dataModel).CanBeLiveUpdated)
				{
					ChangeProperty(dataModel, "CanBeLiveUpdated", false);
				}
			}

			// If we are animating and the parameter is animated, do keyframe animation change
			if (dataModel is IAnimatableDataModel)
			{
				if (keyframeCreator.IsParameterAnimated(dataModel as IAnimatableDataModel, propertyName))
				{
					IViewBaseContext currentViewBaseContext = this.drawControlManager.CurrentViewContext;
					IAnimatableDataModel animatableDocumentDataModel = dataModel as IAnimatableDataModel;
					var animations = animatableDocumentDataModel.GetCurrentAnimations(currentViewBaseContext == null ? null : currentViewBaseContext.Get<IAnimationCurrents>());

					// With keyframed animations present, auto-keyframing wins: the value is set on
					// the animation layer, then a key is written at the playback time for each
					// animation that has auto-keyframing on.
					if (animations.OfType<IKeyframedAnimationDataModel>().Any())
					{
						if (animations.OfType<IKeyframedAnimationDataModel>().Any(adm => adm.EnableAutoKeyframing))
						{
							animationChanger.ChangeProperty(dataModel, propertyName, newValue);
							
							foreach (var adm in animations.OfType<IKeyframedAnimationDataModel>().Where(adm => adm.EnableAutoKeyframing))
							{
								keyframeCreator.UpdateAnimatedDataModelAtTimeInAnimation(dataModel as IAnimatableDataModel, animationPlaybackManager.CurrentTime, adm);
							}
							return;
						}
						else
						{
							// With no auto-keyframing, non-camera models, and cameras when camera
							// undo is off, change only the animation layer. Cameras with camera
							// undo on go on to the paths below.
							if (!(dataModel is ICameraDataModel) || userSettings.EnableCameraMoveUndo == false)
							{
								animationChanger.ChangeProperty(dataModel, propertyName, newValue);
								return;
							}
						}
                    }

                    // Reached when there are no keyframed animations, or for a camera with camera
                    // undo on. A rotation modifier then owns the document state, so Position and
                    // Target are converted before storing.
                    if (propertyName == "Position" || propertyName == "Target")
                    {
                        // See if this datamodel has a modifier we need to respect
                        var rotationModifier = animatableDocumentDataModel.GetCurrentAnimations(currentViewBaseContext == null ? null : currentViewBaseContext.Get<IAnimationCurrents>()).OfType<IRotationAnimationDataModel>().FirstOrDefault();

                        if (rotationModifier != null)
                        {
                            // This is a change in the position of the datamodel outside of the modifier. That modifier is responsible for the state
                            // of the document, so make the edit to the document, and then modify the animation dataModel by the inverse modifier
                            ChangeRotatedPositionProperty(dataModel, documentDataModel, propertyName, newValue);
                            return;
                        }
                    }

                    // If we would normally have ccreated an undo command for this change but we are animating, we don't want to. This will cause our animation to get out of sync.
                    if ((dataModel is ICameraDataModel) && !userSettings.EnableCameraMoveUndo)
                    {
                        animationChanger.ChangeProperty(dataModel, propertyName, newValue);
                        var changed = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(dataModel);
                        if (changed != null)
                        {
                            changed.TrySetProperty(propertyName, newValue);
                        }
                        return;
                    }
                }
            }

            // Pending, if the document model is in the current configuration, edit it in the
            // configuration. Note that we also want to update the document model, but doing so
            // won't exercise these code paths.
            if ((CurrentProjectCurrents != null) &&
				(CurrentProjectCurrents.CurrentConfiguration != null) &&
				!IsTurnTable(documentDataModel))
            {
				if (documentDataModel is IPartInstanceDataModel)
				{
					if (propertyName == "Visible"
						|| propertyName == "Opacity"
						|| propertyName == "IsShadowCatcher"
						|| propertyName == "ShadowCatcherIntensity"
						|| propertyName == "ShadowCatcherReflection"
						|| propertyName == "ShadowCatcherRoughness")
					{
						// A locked configuration drops the edit without any notice. Material swaps
						// in ChangeReferenceProperty show a warning instead.
						if (CurrentProjectCurrents.CurrentConfiguration.Locked)
							return;

						var documentInstance = documentDataModel as IPartInstanceDataModel;
						var instance = dataModel as IPartInstanceDataModel;
						// The animation model is updated first, because the record is built from
						// its current values, not from newValue.
						animationChanger.ChangeProperty(instance, propertyName, newValue);

                        CurrentProjectCurrents.CurrentConfiguration.UpdatePartRecordVisibility(documentInstance, instance.Visible, instance.Opacity, instance.IsShadowCatcher, instance.ShadowCatcherIntensity, instance.ShadowCatcherReflection, instance.ShadowCatcherRoughness, projectChanger);
						return;
					}
				}
				
				if (documentDataModel is IModelInstanceDataModel)
				{
					if (propertyName == "Active"
						|| propertyName == "Opacity")
					{
						if (CurrentProjectCurrents.CurrentConfiguration.Locked)
							return;

						var documentInstance = documentDataModel as IModelInstanceDataModel;
						animationChanger.ChangeProperty(dataModel, propertyName, newValue);
						var instance = dataModel as IModelInstanceDataModel;

						CurrentProjectCurrents.CurrentConfiguration.UpdateModelRecord(documentInstance, instance.Active, instance.Opacity, projectChanger);
						return;
					}
				}
				
				if (documentDataModel is ICutPlaneDataModel)
				{
					if (propertyName == "Active")
					{
						if (CurrentProjectCurrents.CurrentConfiguration.Locked)
							return;
						
						var documentCutPlane = documentDataModel as ICutPlaneDataModel;
						animationChanger.ChangeProperty(dataModel, propertyName, newValue);
						var cutPlane = dataModel as ICutPlaneDataModel;
						
						
						CurrentProjectCurrents.CurrentConfiguration.UpdateCutPlaneRecord(documentCutPlane, cutPlane.Active, projectChanger);
						return;
					}
				}
            }

			// Normal operation - make undoable change in document
			projectChanger.ChangeProperty(documentDataModel, propertyName, animDataModelValue, genericParameterName);
		}

		private bool IsTurnTable(IBaseDataModel dataModel)
		{
			if (dataModel is IModelInstanceDataModel)
				return (dataModel as IModelInstanceDataModel).IsTurntable;

			if (dataModel is IPartInstanceDataModel)
				return (dataModel as IPartInstanceDataModel).Model.IsTurntable;

			return false;
		}

		/// <summary>
		/// Finds the offset between the animation and document matrices, inv(anim) * doc, and
		/// applies it on the right of the new value before it goes to the document, so that the
		/// modifier's offset is kept. With anim = doc, the offset is identity and the document
		/// receives newValue unchanged.
		/// </summary>
		private void ChangeRotatedPositionProperty(IBaseDataModel animDataModel, IBaseDataModel documentDataModel, string propertyName, object newValue)
		{
			if (propertyName == "Position")
			{
				IPositionableDataModel animPositionDataModel = animDataModel as IPositionableDataModel;
				IPositionableDataModel docPositionDataModel = documentDataModel as IPositionableDataModel;
				// Calls Invert on the matrix, so it relies on the current animation matrix being
				// invertible.
				Matrix34 animToDocMatrix = animPositionDataModel.Position.Invert() * docPositionDataModel.Position;

				projectChanger.ChangeProperty(documentDataModel, propertyName, (Matrix34)newValue * animToDocMatrix);
				animationChanger.ChangeProperty(animDataModel, propertyName, newValue);
			}
			else if (propertyName == "Target")
			{
				IAimableDataModel animAimableDataModel = animDataModel as IAimableDataModel;
				IAimableDataModel docAimableDataModel = documentDataModel as IAimableDataModel;
				Matrix34 animToDocMatrix = animAimableDataModel.Target.Invert() * docAimableDataModel.Target;

				projectChanger.ChangeProperty(documentDataModel, propertyName, (Matrix34)newValue * animToDocMatrix);
				animationChanger.ChangeProperty(animDataModel, propertyName, newValue);
			}
		}

		private void ChangeReferenceProperty<T>(IBaseDataModel dataModel, string propertyName, T newValue)
			where T : class, IBaseDataModel
		{
			// Get the data model form the animation document that matches the referring material data model in the application document
			// we shouldn't depend on a mapping to flow from one data model to another since we are actually changing the mapping in our change
			IBaseDataModel documentDataModel = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(dataModel) ?? dataModel;
			var convertedNewValue = animationDocument.GetMappedDataModelAnimationToDocument<T>(newValue);
			if (convertedNewValue == null)
				convertedNewValue = newValue;


            IBaseDataModel documentReference = (IBaseDataModel)convertedNewValue;

			//If we are trying to swap a Part in a configuration, we need to be able to retain all of the other part changes
			if (CurrentProjectCurrents != null &&
				(CurrentProjectCurrents.CurrentConfiguration != null) &&
				(dataModel is IPartInstanceDataModel) && propertyName == "Material")
            {
                if (CurrentProjectCurrents.CurrentConfiguration.Locked)
                {
                    notifications.Show(ManipulateResource.UiChanger_Current_configuration_is_locked, NotificationButtons.OK, NotificationTypes.GenericWarning);
                    return;
                }

                var documentInstance = documentDataModel as IPartInstanceDataModel;
				var animInstance = animationDocument.GetMappedDataModelDocumentToAnimation<IPartInstanceDataModel>(documentInstance);

				var animMaterial = animationDocument.GetMappedDataModelDocumentToAnimation<IInventoryMaterialDataModel>((IInventoryMaterialDataModel)newValue);

                // The record receives the document-mapped counterpart of the material, or the
                // material as passed in when it has none.
                CurrentProjectCurrents.CurrentConfiguration.UpdateOrAddPartRecordMaterial(documentInstance, (IInventoryMaterialDataModel)convertedNewValue, projectChanger);

				return;
            }

			// Normal operation - make undoable change in document
			if (documentDataModel != null)
			{
				// Passes the stored override change type. It is null unless an enclosing
				// override-taking ChangeProperty call set it.
				projectChanger.ChangeProperty(documentDataModel, propertyName, documentReference, overrideChangeType);
			}
		}

		public void AddReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{ 
            IBaseDataModel convertedReference = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(reference);
            if (convertedReference == null)
                convertedReference = reference;

			IBaseDataModel documentReferrer = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(referrer);
			if (documentReferrer != null)
			{
				projectChanger.AddReference(documentReferrer, propertyName, convertedReference);
			}
			else
			{
				projectChanger.AddReference(referrer, propertyName, convertedReference);
			}
		}

		public void InsertReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, int index)
		{
			// Get the data model form the animation document that matches the referring material data model in the application document
			// we shouldn't depend on a mapping to flow from one data model to another since we are actually changing the mapping in our change
			IBaseDataModel animationDocumentReferrer = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(referrer);

			IBaseDataModel convertedReference = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(reference);
			if (convertedReference == null)
				convertedReference = reference;

			if (animationDocumentReferrer != null)
			{
				projectChanger.InsertReference(animationDocumentReferrer, propertyName, convertedReference, index);
			}
			else
			{
				// With no mapped referrer, the original reference is inserted and the converted
				// one is not used. MoveReference behaves the same way.
				projectChanger.InsertReference(referrer, propertyName, reference, index);
			}
		}

		public void RemoveReference(IBaseDataModel referrer, string propertyName, int index)
		{
			// Get the data model form the animation document that matches the referring material data model in the application document
			// we shouldn't depend on a mapping to flow from one data model to another since we are actually changing the mapping in our change
			IBaseDataModel animationDocumentReferrer = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(referrer);

			if (animationDocumentReferrer != null)
			{
				projectChanger.RemoveReference(animationDocumentReferrer, propertyName, index);
			}
			else
			{
				projectChanger.RemoveReference(referrer, propertyName, index);
			}
		}

		public void RemoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference)
		{
			// Get the data model form the animation document that matches the referring material data model in the application document
			// we shouldn't depend on a mapping to flow from one data model to another since we are actually changing the mapping in our change
			IBaseDataModel animationDocumentReferrer = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(referrer);

			IBaseDataModel convertedReference = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(reference);
			if (convertedReference == null)
				convertedReference = reference;

			if (animationDocumentReferrer != null)
			{
				projectChanger.RemoveReference(animationDocumentReferrer, propertyName, convertedReference);
			}
			else
			{
				projectChanger.RemoveReference(referrer, propertyName, convertedReference);
			}
		}

		public void MoveReference(IBaseDataModel referrer, string propertyName, IBaseDataModel reference, IBaseDataModel dropTarget, ReorderType reorderType)
		{
			// Get the data model form the animation document that matches the referring material data model in the application document
			// we shouldn't depend on a mapping to flow from one data model to another since we are actually changing the mapping in our change
			IBaseDataModel animationDocumentReferrer = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(referrer);

			IBaseDataModel convertedDropTarget = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(dropTarget);
			if (convertedDropTarget == null)
				convertedDropTarget = dropTarget;

			IBaseDataModel convertedReferenceValue = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(reference);
			if (convertedReferenceValue == null)
				convertedReferenceValue = reference;

			if (animationDocumentReferrer != null)
			{
				projectChanger.MoveReference(animationDocumentReferrer, propertyName, convertedReferenceValue, convertedDropTarget, reorderType);
			}
			else
			{
				projectChanger.MoveReference(referrer, propertyName, reference, dropTarget, reorderType);
			}
		}

		public void MoveReferenceAcross(IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, string propertyName, IBaseDataModel referentToBeMoved)
		{
			// Get the data model form the animation document that matches the referring material data model in the application document
			// we shouldn't depend on a mapping to flow from one data model to another since we are actually changing the mapping in our change
			IBaseDataModel animationDocumentDestinationReferrer = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(destinationReferrer);
			IBaseDataModel animationDocumentSourceReferrer = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(sourceReferrer);

			IBaseDataModel convertedReferenceValue = animationDocument.GetMappedDataModelAnimationToDocument<IBaseDataModel>(referentToBeMoved);
			if (convertedReferenceValue == null)
				convertedReferenceValue = referentToBeMoved;

			// convertedReferenceValue has already fallen back to referentToBeMoved, so it is never
			// null here.
			projectChanger.MoveReferenceAcross(animationDocumentDestinationReferrer ?? destinationReferrer, animationDocumentSourceReferrer ?? sourceReferrer, propertyName, convertedReferenceValue ?? referentToBeMoved);
		}

		/// <summary>
		/// Composite commands cover only the project undo stack; animation-layer changes are not
		/// grouped into them.
		/// </summary>
		public ICompositeCommandHelper BeginCompositeCommand()
		{
			return projectChanger.BeginCompositeCommand();
		}

		public void EndCompositeCommand(ICompositeCommandHelper compositeCommandHelper)
		{
			projectChanger.EndCompositeCommand(compositeCommandHelper);
		}

		/// <summary>
		/// Always false, so the animation hold change compares matrices approximately.
		/// </summary>
		public bool UseExactMatrixCompare()
		{
			// This setting allows for more granular setting of matrices in the animation hold change.
			return false;
		}

		#endregion
	}
}
