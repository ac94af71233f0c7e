/*
 * Assigns a random GUID to each (model instance, scene, background) triple and resolves that GUID
 * back to the triple. FindModelSceneMappingID looks up an existing ID and returns Guid.Empty when
 * none exists. CreateModelSceneMappingID then adds an entry. FindEntryByID maps an ID back to its
 * entry. All entries sit in one list that is searched linearly.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class ModelSceneIDMapping
    {
        public IEnumerable<ModelSceneIDEntry> AllSceneIDs
        {
            get
            {
                return this.sceneEntries;
            }
        }

        /// <summary>
        /// Returns null when no entry carries the given ID.
        /// </summary>
        public ModelSceneIDEntry FindEntryByID(Guid modelSceneId)
        {
            foreach (ModelSceneIDEntry idEntry in this.sceneEntries)
            {
                if (idEntry.ModelSceneID == modelSceneId)
                {
                    return idEntry;
                }
            }

            return null;
        }

        /// <summary>
        /// The model, scene and background are compared by reference, since == on interface types
        /// does not call Equals. A null part matches only null.
        /// </summary>
        public Guid FindModelSceneMappingID(IModelInstanceDataModel model, ISceneDataModel scene, IBackgroundDataModel background)
        {
            foreach (ModelSceneIDEntry idEntry in this.sceneEntries)
            {
                if (idEntry.Model == model && idEntry.Scene == scene && idEntry.Background == background)
                {
                    return idEntry.ModelSceneID;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// The new entry is appended without checking for duplicates. A repeated triple gets a new
        /// ID, but lookups by triple still return the first one.
        /// </summary>
        public Guid CreateModelSceneMappingID(IModelInstanceDataModel model, ISceneDataModel scene, IBackgroundDataModel background)
        {
            var entry = new ModelSceneIDEntry();
            entry.Model = model;
            entry.Scene = scene;
            entry.Background = background;

            this.sceneEntries.Add(entry);

            return entry.ModelSceneID;
        }

        private readonly List<ModelSceneIDEntry> sceneEntries = new List<ModelSceneIDEntry>();

        public class ModelSceneIDEntry
        {
            public Guid ModelSceneID { get; set; }
            public IModelInstanceDataModel Model { get; set; }
            public ISceneDataModel Scene { get; set; }
            public IBackgroundDataModel Background { get; set; }

            /// <summary>
            /// The ID is created once, in the constructor, with Guid.NewGuid.
            /// </summary>
            public ModelSceneIDEntry()
            {
                this.ModelSceneID = Guid.NewGuid();
            }
        }
    }
}
