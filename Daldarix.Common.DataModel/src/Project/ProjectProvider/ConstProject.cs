namespace Daldarix.Common.DataModel.Project.ProjectProvider
{
    /// <summary>
    /// Project file versions at which the file format changed.
    /// </summary>
    public static class ConstProject
    {
        /// <summary>
        /// From this version on decals store their mask type.
        /// </summary>
        public const float Version_26_02 = 26.02f;
    }
}
