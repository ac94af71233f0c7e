namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    using Common.Base.Types;
    using Common.DataModel.DataModels;
    using Shader.Base;
    using System;

    /// <summary>
    /// This interface defines the drawing lighting values that are accessible in the Drawing Manager
    /// </summary>
    public interface IDrawingLighting : IDisposable
    {
        /// <summary>
        /// This property defines or gets the light set guid
        /// </summary>
        Guid LightSetGuid
        { get; set; }

        /// <summary>
        /// This property defines or gets the scene guid which is used to create a unique hash that can be used for caching etc.
        /// </summary>
        Guid SceneGuid
        {get;set;}

        /// <summary>
        /// This property returns the number of lights in the global array
        /// </summary>
        int NumLights
        { get; }

        /// <summary>
        /// This method adds a light to the global array
        /// </summary>
        /// <param name="light">The light to add</param>
        /// <param name="shadowmapset">The shadow map set</param>
        void AddLight(ILightData light, IShadowMapSet shadowmapset);

        /// <summary>
        /// This method creates a directional light
        /// </summary>
        /// <param name="direction">The direction of the light source.</param>
        /// <param name="intensity">The color/intensity of the light.</param>
        /// <param name="shadows">The shadow map information.</param>
        void CreateDirectionalLight(Float3 direction, Float4 intensity, IShadowMapSet shadows);

        /// <summary>
        /// This method creates a point light and adds it to the array.
        /// </summary>
        /// <param name="location">The 3d location in space of the light.</param>
        /// <param name="intensity">The color/intensity</param>
        /// <param name="shadows">The shadow map information.</param>
        void CreatePointLight(Float3 location, Float4 intensity, IShadowMapSet shadows);

        /// <summary>
        /// This environment samples light pixel information.
        /// </summary>
        /// <param name="direction">The direction of the light.</param>
        /// <param name="shadows">The shadow map for the environment.</param>
        void CreateEnvironmentSampleLight(Float3 direction, IShadowMapSet shadows);

        /// <summary>
        /// This method copies the light data from this array to another array at a given index.
        /// </summary>
        /// <param name="t">The target drawing lighting source.</param>
        /// <param name="index">The index to use.</param>
        void CopyLightInto(IDrawingLighting t, int index);

        /// <summary>
        /// This method amps of the lighting intensity 
        /// </summary>
        /// <param name="p">The multiplier.</param>
        void AmplifyLighting(float p);

        /// <summary>
        /// This method clears the existing lights collection.
        /// </summary>
        void ClearLights();

        /// <summary>
        /// This method returns true if the light has a shadow map 
        /// </summary>
        /// <param name="index">The light index to check.</param>
        /// <returns>Whether or not the light has a shadow map associated w/ it.</returns>
        bool LightHasShadow(int index);

        /// <summary>
        /// This method returns true if any light has shadowmapping
        /// </summary>
        /// <returns>Whether or not any light has shadow mapping.</returns>
        bool AnyLightHasShadow();

        /// <summary>
        /// This method returns the type of the light.
        /// </summary>
        /// <param name="index">The light index.</param>
        /// <returns>The light type</returns>
        LightType GetLightType(int index);

        /// <summary>
        /// This method returns true if the light is omnidirectional
        /// </summary>
        /// <param name="index">The light index</param>
        /// <returns>If the shadow is faked omnidirectional with a local environment.</returns>
        bool IsLightShadowOmnidirectional(int index);

        /// <summary>
        /// This method returns if a light has a colored shadow
        /// </summary>
        /// <param name="index">The light index</param>
        /// <returns>If the light shadow is colored.</returns>
        bool IsLightShadowColored(int index);

        /// <summary>
        /// This method returns the point light positions array, which is legacy techniques 
        /// from Object Viewer.
        /// </summary>
        /// <returns>The possibly null shader variable</returns>
        Float3[] GetPointLightPositionsArray();

        /// <summary>
        /// This method returns the point light directions array, which is legacy techniques 
        /// from Object Viewer.
        /// </summary>
        /// <returns>The possibly null shader variable</returns>
        Float3[] GetPointLightDirectionsArray();

        /// <summary>
        /// This method returns the point light colors array, which is legacy techniques 
        /// from Object Viewer.
        /// </summary>
        /// <returns>The possibly null shader variable</returns>
        Float4[] GetPointLightLightsArray();

        /// <summary>
        /// This method returns the point light attenuations array, which is legacy techniques 
        /// from Object Viewer.
        /// </summary>
        /// <returns>The possibly null shader variable</returns>
        Float3[] GetPointLightAttenuationsArray();

        /// <summary>
        /// This method returns the point light surface intensity at the origin
        /// </summary>
        float[] GetPointLightIntensitiesAtOrigin();

        /// <summary>
        /// This method returns the point light spot angles array, which is legacy techniques 
        /// from Object Viewer.
        /// </summary>
        /// <returns>The possibly null shader variable</returns>
        Float2[] GetPointLightSpotAnglesArray();

        /// <summary>
        /// This method returns the point light matrix array, which is legacy techniques 
        /// from Object Viewer.
        /// </summary>
        /// <returns>The possibly null shader variable</returns>
        Matrix44[] GetPointLightMatrixArray();

        /// <summary>
        /// This method returns the shadow maps for the given light
        /// </summary>
        /// <param name="lightindex">The light index</param>
        /// <returns>The shadow map set associated with the indexed light, or null if there is something wrong.</returns>
        IShadowMapSet GetLightShadowMaps(int lightindex);
    }
}
