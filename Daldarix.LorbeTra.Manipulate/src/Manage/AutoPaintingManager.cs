/*
 * Reads the model's entry file, if there is one, and applies each stored material to the part of
 * the same name, all within one composite command. It then rewrites that entry from the parts'
 * current materials when the settings allow. GetEntryPath turns the model name into the entry's
 * file name, and GetStorageMegabytes sums the folder's size for the storage limit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
    /// <summary>
    /// Remembers which material each part of a model was painted with, one entry file per model
    /// name in AutoPaintDataFilePath, and paints a model of the same name again with those
    /// materials. Entries are stored only while the user settings allow it and the folder stays
    /// under the maximum storage (in megabytes).
    /// </summary>
    public class AutoPaintingManager : IAutoPaintingManager
    {
        /// <summary>
        /// Each entry line is a part name, a tab and a material name; a name that holds a tab gives
        /// more than two fields, so that line is skipped on reading.
        /// </summary>
        private const char Separator = '\t';

        private readonly IUserApplicationDataFolders userApplicationDataFolders;
        private readonly IUserSettings userSettings;
        private readonly IUiChanger changer;
        private readonly IDataProvider dataProvider;

        public AutoPaintingManager(IUserApplicationDataFolders userApplicationDataFolders, IUserSettings userSettings, IUiChanger changer, IDataProvider dataProvider)
        {
            this.userApplicationDataFolders = userApplicationDataFolders;
            this.userSettings = userSettings;
            this.changer = changer;
            this.dataProvider = dataProvider;
        }

        public string AutoPaintDataFilePath
        {
            get { return Path.Combine(userApplicationDataFolders.ProductFolder, "AutoPaint"); }
        }

        public bool ContainsData
        {
            get { return Directory.Exists(AutoPaintDataFilePath) && Directory.EnumerateFiles(AutoPaintDataFilePath).Any(); }
        }

        /// <summary>
        /// Paints the model's parts with the materials stored for them, where the project holds a
        /// material of the stored name, then stores the model's painting as it is now.
        /// </summary>
        public void AutoPaint(IModelInstanceDataModel modelInstanceDataModel, IAnimationSetDataModel animationSetDataModel, IProgressState progressState)
        {
            string entryPath = GetEntryPath(modelInstanceDataModel);
            if (File.Exists(entryPath))
            {
                // Only lines with exactly two fields are kept. When a part name appears twice, the
                // first line wins, so ToDictionary never meets a duplicate key: "Door\tRed" then
                // "Door\tBlue" gives Door → Red.
                var storedMaterials = File.ReadAllLines(entryPath)
                    .Select(line => line.Split(Separator))
                    .Where(fields => fields.Length == 2)
                    .GroupBy(fields => fields[0])
                    .ToDictionary(group => group.Key, group => group.First()[1]);
                var materials = dataProvider.Project.Inventory.Materials.ToList();

                using (changer.BeginCompositeCommand())
                {
                    foreach (var part in modelInstanceDataModel.Parts)
                    {
                        // A part with no name or no stored entry keeps its material.
                        if (part.Name == null || !storedMaterials.TryGetValue(part.Name, out string materialName))
                            continue;
                        // The first project material with the stored name is used; if the project
                        // has none, the part is left as it is. Only changes that differ from the
                        // current material are issued.
                        var material = materials.FirstOrDefault(m => m.Name == materialName);
                        if (material != null && part.Material != material)
                        {
                            changer.ChangeProperty(part, "Material", material);
                        }
                    }
                }
            }

            // The size is measured before this entry is written, so a write that starts under the
            // limit can take the folder past it.
            if (userSettings.StoreAutoPaintInformation && GetStorageMegabytes() < userSettings.MaximumAutoPaintStorage)
            {
                Directory.CreateDirectory(AutoPaintDataFilePath);
                // The whole entry is rewritten, so parts that now lack a name or a material drop
                // out of it.
                File.WriteAllLines(entryPath, modelInstanceDataModel.Parts
                    .Where(part => part.Name != null && part.Material != null)
                    .Select(part => part.Name + Separator + part.Material.Name));
            }
        }

        public void EraseAllEntries()
        {
            if (Directory.Exists(AutoPaintDataFilePath))
            {
                // The recursive delete removes every entry and the folder itself, after which
                // ContainsData is false.
                Directory.Delete(AutoPaintDataFilePath, true);
            }
        }

        private string GetEntryPath(IModelInstanceDataModel model)
        {
            // Invalid file name characters become '_' and a null name gives ".txt". Model names
            // that differ only in such characters share one entry: "a/b" gives "a_b.txt".
            string name = new string((model.Name ?? string.Empty).Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(AutoPaintDataFilePath, name + ".txt");
        }

        private float GetStorageMegabytes()
        {
            if (!Directory.Exists(AutoPaintDataFilePath))
                return 0f;
            // Only files directly in the folder are counted; 3,145,728 bytes gives 3 megabytes.
            return new DirectoryInfo(AutoPaintDataFilePath).EnumerateFiles().Sum(file => file.Length) / (1024f * 1024f);
        }
    }
}
