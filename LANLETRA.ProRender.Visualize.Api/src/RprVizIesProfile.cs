/*
 * Describes a light profile file and collects such profiles keyed by name.
 */
namespace LANLETRA.ProRender.Visualize.Api
{
    /// <summary>
    /// A light profile file and the light shader it belongs to.
    /// </summary>
    public class RprVizIesProfile
    {
        public string Name { get; }
        public string ShaderName { get; }
        public string ProfilePath { get; }

        public RprVizIesProfile(string name, string shaderName, string profilePath)
        {
            Name = name;
            ShaderName = shaderName;
            ProfilePath = profilePath;
        }
    }

    /// <summary>
    /// Add and Update take the key from the profile's own Name, so callers pass only the profile.
    /// </summary>
    public class RprVizIesProfiles : RprVizCollection<RprVizIesProfile>
    {
        public void Add(RprVizIesProfile profile)
        {
            Add(profile.Name, profile);
        }

        public void Update(RprVizIesProfile profile)
        {
            Update(profile.Name, profile);
        }
    }
}
