/*
 * Gives each (model instance, scene, background) triple a random GUID for ground shadows, and maps
 * that GUID back to the triple. Callers first look up a triple with
 * FindModelGroundShadowMappingID. If that returns Guid.Empty, they register the triple with
 * CreateModelGroundShadowMappingID. FindEntryByID later resolves the GUID. Entries are kept in one
 * list, and every search is a linear scan.
 */
using Daldarix.Common.DataModel.DataModels;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class ModelGroundShadowIDMapping
    {
        public IEnumerable<ModelGroundShadowIDEntry> AllSceneIDs
        {
            get
            {
                return this.sceneEntries;
            }
        }

        /// <summary>
        /// Returns the first entry with this ID, or null if none matches, including when the list
        /// is empty.
        /// </summary>
        public ModelGroundShadowIDEntry FindEntryByID(Guid modelSceneId)
        {
            foreach (ModelGroundShadowIDEntry idEntry in this.sceneEntries)
            {
                if (idEntry.ModelGroundShadowID == modelSceneId)
                {
                    return idEntry;
                }
            }

            return null;
        }

        /// <summary>
        /// The triple is compared by reference, because == on interface types is reference
        /// equality. A null part matches only null.
        /// </summary>
        public Guid FindModelGroundShadowMappingID(IModelInstanceDataModel model, ISceneDataModel scene, IBackgroundDataModel background)
        {
            foreach (ModelGroundShadowIDEntry idEntry in this.sceneEntries)
            {
                if (idEntry.Model == model && idEntry.Scene == scene && idEntry.Background == background)
                {
                    return idEntry.ModelGroundShadowID;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// No check is made for an existing entry. Creating the same triple twice adds a second
        /// entry, and the find methods then return the first one.
        /// </summary>
        public Guid CreateModelGroundShadowMappingID(IModelInstanceDataModel model, ISceneDataModel scene, IBackgroundDataModel background)
        {
            var entry = new ModelGroundShadowIDEntry();
            entry.Model = model;
            entry.Scene = scene;
            entry.Background = background;

            this.sceneEntries.Add(entry);

            return entry.ModelGroundShadowID;
        }

        private readonly List<ModelGroundShadowIDEntry> sceneEntries = new List<ModelGroundShadowIDEntry>();

        public class ModelGroundShadowIDEntry
        {
            public Guid ModelGroundShadowID { get; set; }
            public IModelInstanceDataModel Model { get; set; }
            public ISceneDataModel Scene { get; set; }
            public IBackgroundDataModel Background { get; set; }

            /// <summary>
            /// Each new entry gets a fresh random GUID, so IDs do not depend on the objects they
            /// map.
            /// </summary>
            public ModelGroundShadowIDEntry()
            {
                this.ModelGroundShadowID = Guid.NewGuid();
            }
        }
    }
}
