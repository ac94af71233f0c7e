/*
 * Records a default simulation position for each mapped car data model and writes all recorded
 * positions back as one grouped change. RecordDefaultCarPositions maps the model to its document
 * counterpart, chooses and stores its default in the dictionary, then calls ResetCarToDefaultPos.
 * ResetCarToDefaultPos replays the dictionary. ClearRecords empties it.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Manage {
    [System.Reflection.Obfuscation(Exclude = true)]
    public class SimulationStateDataChanger : ISimulationStateDataChanger {
        #region Data members

        private readonly IChanger _changer;
        private readonly IPositionChanger _positionChanger;
        private readonly IAnimationChanger _animationChanger;

        private readonly IAnimationDataProvider _animationDataProvider;

        /// <summary>
        /// Keyed by the mapped document model. Recording the same model again replaces its entry.
        /// </summary>
        private readonly Dictionary<IPositionableDataModel, Matrix34> _recordedDataModelPosMap =
            new Dictionary<IPositionableDataModel, Matrix34>();
        #endregion

        #region Contructor
        public SimulationStateDataChanger(IPositionChanger positionChanger, IAnimationChanger animationChanger,
            IAnimationDataProvider animationDataProvider, IChanger changer) {
            _animationDataProvider = animationDataProvider;
            _changer = changer;
            _animationChanger = animationChanger;
            _positionChanger = positionChanger; 
        }
        
        #endregion

        #region Public Methods
        public void RecordDefaultCarPositions(IWorldPositionableDataModel dataModel) {
            // The cast assumes the provider returns a positionable model for the given input.
            IPositionableDataModel mappedDataModel =
                (IPositionableDataModel) _animationDataProvider.GetMappedDataModelAnimationToDocument(dataModel);

            // Models that are neither part nor model instances are recorded at Identity.
            Matrix34 defaultPhysSimCarPosation = Matrix34.Identity;

            if (mappedDataModel is PartInstanceDataModel) {
                var instanceDataModel = (PartInstanceDataModel) mappedDataModel;
                // A stored default equal to Identity counts as unset, so the current Position
                // becomes the default and is saved on the model.
                if (instanceDataModel.DefaultPhysSimStateCarPartPos == Matrix34.Identity) {
                    instanceDataModel.DefaultPhysSimStateCarPartPos =
                        defaultPhysSimCarPosation = instanceDataModel.Position;
                } else {
                    defaultPhysSimCarPosation = instanceDataModel.DefaultPhysSimStateCarPartPos;
                }
            } else if (mappedDataModel is ModelInstanceDataModel) {
                var instanceDataModel = (ModelInstanceDataModel) mappedDataModel;
                if (instanceDataModel.DefaultPhysSimStateCarPos == Matrix34.Identity) {
                    instanceDataModel.DefaultPhysSimStateCarPos =
                        defaultPhysSimCarPosation = instanceDataModel.Position;
                } else {
                    // Keeps the current X and Z and restores only the stored height. For example,
                    // Position.D (5,2,7) with a stored D.Y of 0 gives (5,0,7).
                    defaultPhysSimCarPosation = instanceDataModel.Position;
                    defaultPhysSimCarPosation.D = new Float3(instanceDataModel.Position.D.X,
                        instanceDataModel.DefaultPhysSimStateCarPos.D.Y, instanceDataModel.Position.D.Z);
                }
            }
            if (!_recordedDataModelPosMap.TryGetValue(mappedDataModel, out _)) {
                _recordedDataModelPosMap.Add(mappedDataModel, defaultPhysSimCarPosation);
            } else {
                _recordedDataModelPosMap[mappedDataModel] = defaultPhysSimCarPosation;
            }
            // Resets every recorded model, not just the one recorded here.
            ResetCarToDefaultPos();
        }
        
        public void ResetCarToDefaultPos()
        {
            // Groups the position changes into one composite command. An empty dictionary yields
            // an empty group.
            using (_animationChanger.BeginCompositeCommand())
            {
                foreach (KeyValuePair<IPositionableDataModel, Matrix34> recordedPosition in _recordedDataModelPosMap)
                {
                    // Sets the property by its name, "Position", through the changer.
                    _changer.ChangeProperty(recordedPosition.Key, "Position",
                        recordedPosition.Value);
                }
            }
        }
        public void ClearRecords()
        {
            // Defaults already stored on the models themselves stay in place, so later recordings
            // reuse them.
            _recordedDataModelPosMap.Clear();
        }
       
        #endregion
    }
}
