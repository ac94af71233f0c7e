/*
 * Keeps animation-side copies of the project's current items (world, model set, camera, scene,
 * light set, background, plates, animation set, animation, configuration) in step with an
 * IProjectCurrents instance, using an IAnimationDataProvider to map models between document form
 * and animation form. A public setter never writes its own field: it maps the value to document
 * form and assigns it to projectCurrents. When projectCurrents raises CurrentsChanged,
 * CopyCurrents maps the document value back and hands it to the matching private Set method, which
 * stores it and raises this class's own events. OnBuiltUp must run before any of this syncing
 * happens, because it makes the subscription and the first full copy.
 */
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Microsoft.Practices.ObjectBuilder;

using System;

// ReSharper disable CheckNamespace
namespace Daldarix.Common.DataModel.Currents
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Every current starts as null; the fields are filled only through the private Set methods,
    /// which are reached from CopyCurrents or MakeCurrent.
    /// </summary>
    public class AnimationCurrents : IAnimationCurrents, IBuilderAware
    {
        /// <summary>
        /// Maps models in both directions: AnimationToDocument before a value is written to
        /// projectCurrents, and DocumentToAnimation when a value is copied back into this class.
        /// </summary>
        readonly IAnimationDataProvider animationDataProvider;
        /// <summary>
        /// Receives every value assigned through the public setters; its CurrentsChanged event,
        /// subscribed in OnBuiltUp, is the route by which those values come back into the fields
        /// here.
        /// </summary>
        readonly IProjectCurrents projectCurrents;

        #region IWorldCurrents Members

        /// <summary>
        /// Animation-side world, read by the getter and written only by SetCurrentWorld.
        /// </summary>
        IWorldDataModel currentWorld;

        /// <summary>
        /// Reading returns the local field, but writing goes to projectCurrents in document form.
        /// Right after a set, the getter therefore still returns the old value unless
        /// projectCurrents has raised CurrentsChanged and CopyCurrents has run in between. The same
        /// pattern holds for every Current property below.
        /// </summary>
        public IWorldDataModel CurrentWorld
        {
            get => currentWorld;
            set
            {
                // The value is converted to document form before it reaches projectCurrents; this
                // class keeps no copy of what was assigned.
                projectCurrents.CurrentWorld = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                // Raised on every set, even when the value is the same and the field has not
                // changed. This is in addition to any notification SetCurrentWorld raises when the
                // change comes back.
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        /// <summary>
        /// Stores a world coming back from projectCurrents or passed to MakeCurrent. The reference
        /// check makes a repeated instance a no-op, so no events fire when nothing changed.
        /// </summary>
        void SetCurrentWorld(IWorldDataModel datamodel)
        {
            if (!ReferenceEquals(currentWorld, datamodel))
            {
                currentWorld = datamodel;
                // The field is updated before both events, so handlers read the new value.
                // CurrentsChanged fires here without a property name.
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentWorld));
            }
        }

        #endregion

        #region IModelSetCurrents Members

        IModelSetDataModel currentModelSet;

        public IModelSetDataModel CurrentModelSet
        {
            get => currentModelSet;
            set
            {
                projectCurrents.CurrentModelSet = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentModelSet(IModelSetDataModel datamodel)
        {
            if (!ReferenceEquals(currentModelSet, datamodel))
            {
                currentModelSet = datamodel;
                // This method and SetCurrentCamera pass their property name, so CurrentsChanged
                // listeners can tell which current moved; the other Set methods pass none.
                OnCurrentsChanged(nameof(CurrentModelSet));
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentModelSet));
            }
        }

        #endregion

        #region ICameraCurrents Members

        ICameraDataModel currentCamera;

        public ICameraDataModel CurrentCamera
        {
            get => currentCamera;
            set
            {
                projectCurrents.CurrentCamera = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentCamera(ICameraDataModel datamodel)
        {
            // Same reference guard as the other Set methods, written as an early return.
            if (ReferenceEquals(currentCamera, datamodel)) return;
            currentCamera = datamodel;
            OnCurrentsChanged(nameof(CurrentCamera));
            PropertyChanged.RaisePropertyChanged(this, nameof(CurrentCamera));
        }

        #endregion

        #region ISceneCurrents Members

        ISceneDataModel currentScene;

        public ISceneDataModel CurrentScene
        {
            get => currentScene;
            set
            {
                projectCurrents.CurrentScene = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentScene(ISceneDataModel datamodel)
        {
            if (!ReferenceEquals(currentScene, datamodel))
            {
                currentScene = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentScene));
            }
        }

        #endregion

        #region ILightSetCurrents Members

        ILightSetDataModel currentLightSet;

        public ILightSetDataModel CurrentLightSet
        {
            get => currentLightSet;
            set
            {
                projectCurrents.CurrentLightSet = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentLightSet(ILightSetDataModel datamodel)
        {
            if (!ReferenceEquals(currentLightSet, datamodel))
            {
                currentLightSet = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentLightSet));
            }
        }

        #endregion

        #region IBackgroundCurrents Members

        IBackgroundDataModel currentBackground;

        public IBackgroundDataModel CurrentBackground
        {
            get => currentBackground;
            set
            {
                projectCurrents.CurrentBackground = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentBackground(IBackgroundDataModel datamodel)
        {
            if (!ReferenceEquals(currentBackground, datamodel))
            {
                currentBackground = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentBackground));
            }
        }

        #endregion

        #region IForegroundPlateCurrents Members

        IForegroundPlateDataModel currentForegroundPlate;

        public IForegroundPlateDataModel CurrentForegroundPlate
        {
            get => currentForegroundPlate;
            set
            {
                projectCurrents.CurrentForegroundPlate = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentForegroundPlate(IForegroundPlateDataModel datamodel)
        {
            if (!ReferenceEquals(currentForegroundPlate, datamodel))
            {
                currentForegroundPlate = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentForegroundPlate));
            }
        }

        #endregion

        #region IBackgroundPlateCurrents Members

        IBackgroundPlateDataModel currentBackgroundPlate;

        public IBackgroundPlateDataModel CurrentBackgroundPlate
        {
            get => currentBackgroundPlate;
            set
            {
                projectCurrents.CurrentBackgroundPlate = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentBackgroundPlate(IBackgroundPlateDataModel datamodel)
        {
            if (!ReferenceEquals(currentBackgroundPlate, datamodel))
            {
                currentBackgroundPlate = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentBackgroundPlate));
            }
        }

        #endregion

        #region IAnimationSetCurrents Members

        IAnimationSetDataModel currentAnimationSet;

        public IAnimationSetDataModel CurrentAnimationSet
        {
            get => currentAnimationSet;
            set
            {
                projectCurrents.CurrentAnimationSet = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentAnimationSet(IAnimationSetDataModel datamodel)
        {
            if (!ReferenceEquals(currentAnimationSet, datamodel))
            {
                currentAnimationSet = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentAnimationSet));
            }
        }

        #endregion

        #region IAnimationCurrents Members

        IAnimationDataModel currentAnimation;

        public IAnimationDataModel CurrentAnimation
        {
            get => currentAnimation;
            set
            {
                projectCurrents.CurrentAnimation = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentAnimation(IAnimationDataModel datamodel)
        {
            if (!ReferenceEquals(currentAnimation, datamodel))
            {
                currentAnimation = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentAnimation));
            }
        }

        #endregion

        #region IWriteableCurrents Members

        IConfigurationDataModel currentConfiguration;

        public IConfigurationDataModel CurrentConfiguration
        {
            get => currentConfiguration;
            set
            {
                projectCurrents.CurrentConfiguration = animationDataProvider.GetMappedDataModelAnimationToDocument(value);
                PropertyChanged.RaiseThisPropertyChanged(this);
            }
        }

        void SetCurrentConfiguration(IConfigurationDataModel datamodel)
        {
            if (!ReferenceEquals(currentConfiguration, datamodel))
            {
                currentConfiguration = datamodel;
                OnCurrentsChanged();
                PropertyChanged.RaisePropertyChanged(this, nameof(CurrentConfiguration));
            }
        }

        #endregion

        /// <summary>
        /// Carries a property name only for CurrentModelSet and CurrentCamera changes; for every
        /// other current, PropertyName is null.
        /// </summary>
        public event EventHandler<CurrentsChangedEventArgs> CurrentsChanged;
        /// <summary>
        /// Raised both by the public setters and by the Set methods, so a single assignment can
        /// produce more than one notification.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers nothing happens. The parameterless arguments carry a null property
        /// name.
        /// </summary>
        void OnCurrentsChanged()
        {
            CurrentsChanged?.Invoke(this, new CurrentsChangedEventArgs());
        }

        /// <summary>
        /// The name passed in is always the nameof of one of this class's Current properties.
        /// </summary>
        void OnCurrentsChanged(string propertyName)
        {
            CurrentsChanged?.Invoke(this, new CurrentsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only stores the dependencies. Subscribing and the first copy wait for OnBuiltUp, so
        /// until then every current reads null.
        /// </summary>
        public AnimationCurrents(IAnimationDataProvider animationDataProvider, IProjectCurrents projectCurrents)
        {
            this.animationDataProvider = animationDataProvider;
            this.projectCurrents = projectCurrents;
        }

        /// <summary>
        /// Forwards the name from projectCurrents' event; a null or empty name means refresh every
        /// current.
        /// </summary>
        void ProjectCurrentsCurrentsChanged(object sender, CurrentsChangedEventArgs e)
        {
            CopyCurrents(e.PropertyName);
        }

        /// <summary>
        /// Reads values from projectCurrents, maps each one to animation form and stores it through
        /// the matching Set method, which raises events only for references that actually changed.
        /// </summary>
        void CopyCurrents(string propertyName)
        {
            // With a null or empty name, all eleven currents are read again. For example, the call
            // from OnBuiltUp with null fills each field whose mapped value differs from the stored
            // reference and raises events for those alone.
            if (string.IsNullOrEmpty(propertyName))
            {
                SetCurrentAnimation(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentAnimation));
                SetCurrentAnimationSet(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentAnimationSet));
                SetCurrentBackground(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentBackground));
                SetCurrentBackgroundPlate(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentBackgroundPlate));
                SetCurrentCamera(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentCamera));
                SetCurrentForegroundPlate(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentForegroundPlate));
                SetCurrentLightSet(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentLightSet));
                SetCurrentModelSet(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentModelSet));
                SetCurrentScene(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentScene));
                SetCurrentWorld(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentWorld));
                SetCurrentConfiguration(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentConfiguration));
            }
            else
            {
                // The cases match this class's own property names, so projectCurrents must report
                // names spelled the same way, such as "CurrentCamera".
                switch (propertyName)
                {
                    case nameof(CurrentAnimation):
                        SetCurrentAnimation(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentAnimation));
                        break;
                    case nameof(CurrentAnimationSet):
                        SetCurrentAnimationSet(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentAnimationSet));
                        break;
                    case nameof(CurrentBackground):
                        SetCurrentBackground(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentBackground));
                        break;
                    case nameof(CurrentBackgroundPlate):
                        SetCurrentBackgroundPlate(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentBackgroundPlate));
                        break;
                    case nameof(CurrentCamera):
                        SetCurrentCamera(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentCamera));
                        break;
                    case nameof(CurrentForegroundPlate):
                        SetCurrentForegroundPlate(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentForegroundPlate));
                        break;
                    case nameof(CurrentLightSet):
                        SetCurrentLightSet(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentLightSet));
                        break;
                    case nameof(CurrentModelSet):
                        SetCurrentModelSet(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentModelSet));
                        break;
                    case nameof(CurrentScene):
                        SetCurrentScene(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentScene));
                        break;
                    case nameof(CurrentWorld):
                        SetCurrentWorld(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentWorld));
                        break;
                    case nameof(CurrentConfiguration):
                        SetCurrentConfiguration(animationDataProvider.GetMappedDataModelDocumentToAnimation(projectCurrents.CurrentConfiguration));
                        break;
                    // Any other non-empty name throws, and the exception propagates to whoever
                    // raised CurrentsChanged.
                    default:
                        throw new Exception("Unknown Property!!");
                }
            }
        }

        /// <summary>
        /// Sets currents directly from a model that is already in animation form, without mapping
        /// it and without writing to projectCurrents. The checks are separate ifs rather than
        /// else-ifs, so a model that implements several interfaces updates each matching current. A
        /// null model, for which every "is" test is false, changes nothing.
        /// </summary>
        public void MakeCurrent(IBaseDataModel dataModel)
        {
            if(dataModel is IAnimationDataModel)
            {
                SetCurrentAnimation((IAnimationDataModel)dataModel);
            }
            if (dataModel is IAnimationSetDataModel)
            {
                SetCurrentAnimationSet((IAnimationSetDataModel)dataModel);
            }
            if (dataModel is IBackgroundDataModel)
            {
                SetCurrentBackground((IBackgroundDataModel)dataModel);
            }
            if (dataModel is IBackgroundPlateDataModel)
            {
                SetCurrentBackgroundPlate((IBackgroundPlateDataModel)dataModel);
            }
            if (dataModel is ICameraDataModel)
            {
                SetCurrentCamera((ICameraDataModel)dataModel);
            }
            if (dataModel is IForegroundPlateDataModel)
            {
                SetCurrentForegroundPlate((IForegroundPlateDataModel)dataModel);
            }
            if (dataModel is ILightSetDataModel)
            {
                SetCurrentLightSet((ILightSetDataModel)dataModel);
            }
            if (dataModel is IModelSetDataModel)
            {
                SetCurrentModelSet((IModelSetDataModel)dataModel);
            }
            if (dataModel is ISceneDataModel)
            {
                SetCurrentScene((ISceneDataModel)dataModel);
            }
            if (dataModel is IWorldDataModel)
            {
                SetCurrentWorld((IWorldDataModel)dataModel);
            }
            if (dataModel is IConfigurationDataModel)
            {
                SetCurrentConfiguration((IConfigurationDataModel)dataModel);
            }
        }

        #region IBuilderAware Members

        /// <summary>
        /// Called by ObjectBuilder once the object has been built up; it starts the link with
        /// projectCurrents.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            // Subscribing before the initial copy ensures that a change raised after this line is
            // not missed.
            projectCurrents.CurrentsChanged += ProjectCurrentsCurrentsChanged;
            // Null selects the copy-everything branch, so all fields start in step with
            // projectCurrents.
            CopyCurrents(null);
        }

        /// <summary>
        /// Removes the handler so that projectCurrents stops calling into this instance and no
        /// longer holds a reference to it through the event.
        /// </summary>
        public void OnTearingDown()
        {
            projectCurrents.CurrentsChanged -= ProjectCurrentsCurrentsChanged;
        }

        #endregion
    }
}
