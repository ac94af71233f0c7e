/*
 * Lists the ways new project objects are created, one method per kind, each returning the data
 * model it made. Overloads differ only in their inputs: nothing at all, a file or folder path, a
 * URI, or mesh handles with a description, matrix and asProp flag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Adds new nodes to the open project, each in one undoable step.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IObjectCreationManager
    {
        IWorldDataModel CreateWorld();
        ICameraDataModel CreateCamera();
        IModelSetDataModel CreateModelSet();
        IAnimationSetDataModel CreateAnimationSet();
        ISceneDataModel CreateScene();
        IBackgroundDataModel CreateBackground(String filename);
        IBackgroundDataModel CreateBackgroundSky();
        IBackgroundPlateDataModel CreateBackgroundPlate(String filename);
        IForegroundPlateDataModel CreateForegroundPlate(String filename);
        ILightDataModel CreateLight();
        ILightDataModel CreateLightInternalOnly();
        ILightDataModel CreateIesLightFromPath(String filename);
        IInventoryTextureDataModel CreateTexture();
        IInventoryMaterialDataModel CreateMaterial();
        IModelInstanceDataModel CreateProceduralModel(ProceduralTypes proceduralType, bool asProp);
        /// <summary>
        /// Same as the overload above with an added float parameter.
        /// </summary>
        IModelInstanceDataModel CreateProceduralModel(ProceduralTypes proceduralType, bool asProp, float param);
        IModelInstanceDataModel CreateModelFromUri(Uri uri);
        IModelInstanceDataModel CreateModelInstanceFromMeshes(IEnumerable<MeshHandle> meshHandles, String description, Matrix34 matrix, bool asProp);
        /// <summary>
        /// Takes mesh construction infos in place of plain mesh handles; the other parameters match
        /// the overload above.
        /// </summary>
        IModelInstanceDataModel CreateModelInstanceFromMeshes(IEnumerable<MeshConstructionInfo> meshHandlesAndSettings, String description, Matrix34 matrix, bool asProp);
        IModelInstanceDataModel CreateTurntableModel(IModelSetDataModel modelSet, IModelInstanceDataModel parent);
        ICutPlaneDataModel CreateCutPlane();
        IDecalDataModel CreateDecal();
        IDecalDataModel CreateDecal(string pathToImage);
        /// <summary>
        /// decalName defaults to null when omitted, here and in the next method, where frames is a
        /// float.
        /// </summary>
        IDecalDataModel CreateVideoTexture(string pathToVideo, string decalName = null);
        IDecalDataModel CreateImageSequenceVideoTexture(string pathToFolder, float frames, string decalName = null);
        IDecalDataModel CreateBumpDecal();
    }
}
