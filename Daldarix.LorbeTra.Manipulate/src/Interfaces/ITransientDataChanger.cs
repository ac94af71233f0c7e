#region

using System.Reflection;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    /// <summary>
    /// A ITransientDataChanger object can cancel or commit its changes - while in flight, iper-operation arithmetic is avoided and iris usage is minimized.  Changes are then cancelled or committed in bulk rather than discretely during the operation.
    ///
    /// An example is a manipulator altering a part or polygon-- its accumulated position can change many times, though only the final state is needed to commit.  Rather than committing a new mesh and data model structure for each change, the follosing pattern should be used:
    /// 1) accumulate the local position changes.  Frequent data structure changes should be avoided.  Use any native calculation as possible.
    /// 2) Pass the LOCAL position changes to a transient data changer
    /// 3) Ask the ducumentcontrolmanager for the dc of the object being changed
    /// 4) As needed, get the world data for the object being changed - PolygonModelDataModel, HbmMeshWrapper for instance
    /// 5) Set the position changes of the transient data changer 
    /// 6) Ask the transient data changer to PROPOGATETRANSIENTPOLYGONMODELDATA - this single step pipes the world space data without iterative trailing iris allocation
    /// 7) As the manipulator adds positional changes, and carries them to step n+1 of this pattern, as many iterations of step 5 and 6 as necessary can be perfrmed.
    /// 8) The manipulator can at any point call CancelChanges, or CommitChanges, both of which operate in bulk, to revert to the initial state, or commit all changes.
    /// 
    /// This separation also allows the changs to be buffered in the undo stack.  There are three primary variations ar play -- 
    /// Commit: Use CanChange to cache the state of the object in the commit event of the manipulator
    /// Cancel: Use CanChange to cache the state of the object in the commit event of the manipulator.  Then in the cancel event, call CancelChanges prior to any restoration by undo
    /// 
    /// To mitigate lositng user user changes, one can create a storage mechanism and attach the decorated changes
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ITransientDataChanger : Common.DataModel.Manage.IChanger, Common.DataModel.Manage.IPositionChanger
    {
        /// <summary>
        /// Applies all accumulated changes in one step when the manipulation finishes.
        /// </summary>
        void CommitChanges();
        /// <summary>
        /// Reverts everything accumulated since the changes started, in one step. Call this before
        /// any undo restores the object.
        /// </summary>
        void CancelChanges();
    }
}
