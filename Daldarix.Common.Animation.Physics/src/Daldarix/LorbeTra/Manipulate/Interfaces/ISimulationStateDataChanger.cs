/*
 * Records default car positions from world-positionable data models, puts cars back at those
 * positions, and discards the recorded positions.
 */
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System.Reflection;

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
	[Obfuscation(Exclude = true)]
	public interface ISimulationStateDataChanger
	{
		void RecordDefaultCarPositions(IWorldPositionableDataModel dataModel);
		void ResetCarToDefaultPos();
        void ClearRecords();
    }
}
