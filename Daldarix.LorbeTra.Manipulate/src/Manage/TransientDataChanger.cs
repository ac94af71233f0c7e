/*
 * Sends property and position edits aimed at document models to their mapped animation models,
 * through the animation changers, and records which properties of which animation model were
 * touched. The record is a map from animation model to a set of property names. CommitChanges
 * reads each recorded property from the animation model and writes it to the mapped document model
 * through the main changer. CancelChanges reads the document model's value and writes it back onto
 * the animation model. Both empty the record when they finish, so each set of edits is applied or
 * undone once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.Common.DataModel.DataProvider;
using System.Security.Cryptography;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
   /// <summary>
   /// A variant of the change manager that supports transient changes that are either committed or rolled back
   /// 
   /// 1) Intercepts positional data model informations
   /// 2) Performs automatic mapping from the Document (Author) world to the Animation world
   /// 3) Enables supports for rolling back transient changes
   /// </summary>
   [System.Reflection.Obfuscation(Exclude = true)]
   public class TransientDataChanger : ITransientDataChanger
   {
      /// <summary>
      /// Main changer, used only by CommitChanges to write values into the document models.
      /// </summary>
      readonly IChanger changer;
      readonly IPositionChanger positionChanger;
      readonly IAnimationChanger animationChanger;
      readonly IAnimationPositionChanger animationPositionChanger;
      /// <summary>
      /// Resolves the mapping in both directions: document to animation when edits arrive, and
      /// animation to document when they are committed or cancelled.
      /// </summary>
      readonly IAnimationDataProvider animationDataProvider;
      /// <summary>
      /// Mappings of Property Changes made
      /// </summary>
      private Dictionary<IBaseDataModel, Dictionary<string, bool>> modifications = new Dictionary<IBaseDataModel, Dictionary<string, bool>>();

      public TransientDataChanger( IChanger changer, IPositionChanger positionChanger, IAnimationChanger animationChanger, IAnimationPositionChanger animationPositionChanger, IAnimationDataProvider animationDataProvider )
      {
         this.changer = changer;
         this.animationDataProvider = animationDataProvider;
         this.animationPositionChanger = animationPositionChanger;
         this.animationChanger = animationChanger;
         this.positionChanger = positionChanger;
      }

      /// <summary>
      /// The document model is left untouched here. Only the mapped animation model changes until
      /// CommitChanges or CancelChanges runs.
      /// </summary>
      public void ChangeProperty<T>( IBaseDataModel dataModel, string propertyName, T newValue )
      {
         // A data-model value is refused before anything is recorded or forwarded, so the record
         // stays unchanged.
         if ( newValue is IBaseDataModel )
         {
            throw new NotImplementedException( "Do not assign references when using a TransientDataChanger" );
         }

         // get data model document to animation
         IBaseDataModel animationDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IBaseDataModel>( dataModel );
         // With no mapping, the passed model itself is edited and recorded. If it also has no
         // animation-to-document mapping, commit and cancel skip it later and its edit stays in
         // place.
         if ( animationDataModel == null )
         {
            animationDataModel = dataModel;
         }

         NoteChange( animationDataModel, propertyName );

         // pass on to base changer
         animationChanger.ChangeProperty( animationDataModel, propertyName, newValue );
      }

      /// <summary>
      /// The record works as a set. The bool is always true and only the keys are read. For
      /// example, three edits of "Position" on one model leave a single entry.
      /// </summary>
      private void NoteChange( IBaseDataModel dataModel, string propertyName )
      {
         Dictionary<string, bool> propertyChanges;
         if ( !modifications.TryGetValue( dataModel, out propertyChanges ) )
         {
            propertyChanges = new Dictionary<string, bool>();
            modifications.Add( dataModel, propertyChanges );
         }

         if ( !propertyChanges.ContainsKey( propertyName ) )
         {
            propertyChanges.Add( propertyName, true );
         }
      }

      /// <summary>
      /// Composite commands here group only animation-side edits. The document-side writes in
      /// CommitChanges use the main changer's own composite command.
      /// </summary>
      public ICompositeCommandHelper BeginCompositeCommand()
      {
         return animationChanger.BeginCompositeCommand();
      }

      public void EndCompositeCommand( ICompositeCommandHelper compositeCommandHelper )
      {
         animationChanger.EndCompositeCommand( compositeCommandHelper );
      }

      public void AddReference( IBaseDataModel referrer, string propertyName, IBaseDataModel reference )
      {
         throw new NotImplementedException();
      }

      public void InsertReference( IBaseDataModel referrer, string propertyName, IBaseDataModel reference, int index )
      {
         throw new NotImplementedException();
      }

      public void RemoveReference( IBaseDataModel referrer, string propertyName, int index )
      {
         throw new NotImplementedException();
      }

      public void RemoveReference( IBaseDataModel referrer, string propertyName, IBaseDataModel reference )
      {
         throw new NotImplementedException();
      }

      public void MoveReference( IBaseDataModel referrer, string propertyName, IBaseDataModel reference, IBaseDataModel dropTarget, ReorderType reorderType )
      {
         throw new NotImplementedException();
      }

      public void MoveReferenceAcross( IBaseDataModel destinationReferrer, IBaseDataModel sourceReferrer, string propertyName, IBaseDataModel referentToBeMoved )
      {
         throw new NotImplementedException();
      }

      /// <summary>
      /// Names are recorded as strings and resolved by reflection at commit or cancel time. They
      /// must match public property names on the model types.
      /// </summary>
      public void ChangeWorldPosition( IWorldPositionableDataModel positionable, Matrix34 worldMatrix )
      {
         IWorldPositionableDataModel animationPositionable = animationDataProvider.GetMappedDataModelDocumentToAnimation<IWorldPositionableDataModel>( positionable );
         if ( animationPositionable == null )
         {
            animationPositionable = positionable;
         }

         NoteChange( animationPositionable, "Position" );

         // For aimable models, "Target" is recorded as well, so it is copied or restored along
         // with "Position".
         if ( animationPositionable is IAimableDataModel )
         {
            NoteChange( animationPositionable, "Target" );
         }

         animationPositionChanger.ChangeWorldPosition( animationPositionable, worldMatrix );
      }

      public void ChangePivotPoint( IPositionableDataModel positionable, Matrix34 pivotMatrix )
      {
         IPositionableDataModel animationPositionable = animationDataProvider.GetMappedDataModelDocumentToAnimation<IPositionableDataModel>( positionable );
         if ( animationPositionable == null )
         {
            animationPositionable = positionable;
         }

         // A pivot change records "MeshOffset" in addition to "Position".
         NoteChange( animationPositionable, "Position" );
         NoteChange( animationPositionable, "MeshOffset" );

         if ( animationPositionable is IAimableDataModel )
         {
            NoteChange( animationPositionable, "Target" );
         }

         animationPositionChanger.ChangePivotPoint( animationPositionable, pivotMatrix );
      }

      public void ChangeAimTargetPosition( IWorldAimableDataModel aimable, Matrix34 targetMatrix, Matrix34? worldMatrix = null )
      {
         //get data model document to animation
         IWorldAimableDataModel animationAimable = animationDataProvider.GetMappedDataModelDocumentToAnimation<IWorldAimableDataModel>( aimable );
         if ( animationAimable == null )
         {
            animationAimable = aimable;
         }

         // All three names are recorded whatever the model's concrete type. The optional
         // worldMatrix is passed through unchanged.
         NoteChange( animationAimable, "Position" );
         NoteChange( animationAimable, "MeshOffset" );
         NoteChange( animationAimable, "Target" );

         animationPositionChanger.ChangeAimTargetPosition( animationAimable, targetMatrix, worldMatrix );
      }

      /// <summary>
      /// Commits all existing transient changes to the main data
      /// </summary>
      public void CommitChanges()
      {
         // Every document write is grouped into one composite command of the main changer. The
         // command is closed when the using block ends.
         using ( changer.BeginCompositeCommand() )
         {
            foreach ( KeyValuePair<IBaseDataModel, Dictionary<string, bool>> modifyOperation in modifications )
            {
               // get data model animation to document
               IBaseDataModel documentDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>( modifyOperation.Key );
               // Animation models with no document counterpart are skipped. Their recorded names
               // are still dropped by the Clear below.
               if ( documentDataModel == null )
               {
                  continue;
               }
               foreach ( string propertyName in modifyOperation.Value.Keys )
               {
                  // The value is read from the animation model when the commit runs, so only the
                  // latest value is copied. For example, Position set to A, then B, then C is
                  // committed once as C.
                  PropertyInfo property = modifyOperation.Key.GetType().GetProperty( propertyName );

                  changer.ChangeProperty( documentDataModel, propertyName, property.GetGetMethod().Invoke( modifyOperation.Key, null ) );
               }
            }
         }

         // Clearing the record means a second commit or cancel with no new edits does nothing.
         modifications.Clear();
      }

      /// <summary>
      /// Cancel existing transient changes from the main data
      /// </summary>
      public void CancelChanges()
      {
         // Restoring writes to the animation models, so the animation changer's composite command
         // groups them.
         using ( animationChanger.BeginCompositeCommand() )
         {
            foreach ( KeyValuePair<IBaseDataModel, Dictionary<string, bool>> modifyOperation in modifications )
            {
               // get data model animation to document
               IBaseDataModel documentDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<IBaseDataModel>( modifyOperation.Key );

               foreach ( string propertyName in modifyOperation.Value.Keys )
               {
                  // Unmapped models keep their transient values, because there is no document
                  // value to restore from.
                  if ( documentDataModel != null )
                  {
                     PropertyInfo property = documentDataModel.GetType().GetProperty( propertyName );

                     // The property is looked up on the document model's type and read from it,
                     // then written back onto the animation model. This undoes the transient edit.
                     animationChanger.ChangeProperty( modifyOperation.Key, propertyName, property.GetGetMethod().Invoke( documentDataModel, null ) );
                  }
               }
            }
         }

         // The record is emptied even for skipped models, so later calls no longer track them.
         modifications.Clear();
      }

      public bool UseExactMatrixCompare()
      {
         return false;
      }
   }
}
