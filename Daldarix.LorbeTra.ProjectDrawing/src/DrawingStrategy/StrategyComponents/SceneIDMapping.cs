/*
 * Keeps one generated ID for each scene and background pairing. FindSceneMappingID searches the
 * entries linearly and returns Guid.Empty when no pair matches. CreateSceneMappingID always
 * appends a new entry, so callers look up first and create only on a miss to avoid duplicate
 * pairs.
 */
using Daldarix.Common.DataModel.DataModels;
using System;
using System.Collections.Generic;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class SceneIDMapping
    {
        public class SceneIDEntry
        {
            public Guid SceneID { get; set; }

            public Guid Scene { get; set; }

            public Guid Background { get; set; }

            public SceneIDEntry()
            {
                // Each entry gets a fresh random ID at construction, so Guid.Empty can mean "not
                // found" in FindSceneMappingID.
                SceneID = Guid.NewGuid();
            }
        }
        
        private readonly List<SceneIDEntry> sceneEntries = new List<SceneIDEntry>();



        public IEnumerable<SceneIDEntry> AllSceneIDs
        {
            get { return sceneEntries; }
        }

        public Guid FindSceneMappingID(ISceneDataModel scene, IBackgroundDataModel background)
        {
            // A null scene or background is compared as Guid.Empty. A pair that includes null
            // therefore matches an entry created with null in the same position.
            var sceneGuid = scene != null ? scene.Guid : Guid.Empty;
            var backgroundGuid = background != null ? background.Guid : Guid.Empty;
            foreach (var entry in sceneEntries)
            {
                if (entry.Scene == sceneGuid && entry.Background == backgroundGuid)
                {
                    return entry.SceneID;
                }
            }
            return Guid.Empty;
        }

        public Guid CreateSceneMappingID(ISceneDataModel scene, IBackgroundDataModel background)
        {
            var sceneGuid = scene != null ? scene.Guid : Guid.Empty;
            var backgroundGuid = background != null ? background.Guid : Guid.Empty;

            var newEntry = new SceneIDEntry();
            newEntry.Scene = sceneGuid;
            newEntry.Background = backgroundGuid;
            sceneEntries.Add(newEntry);
            return newEntry.SceneID;
        }
    }
}
