namespace Daldarix.Tessellators.TeltaZo
{
    public partial class Brep
    {
        /// <summary>
        /// Deletes the native brep in the context it was made in; a second call finds nothing to delete.
        /// </summary>
        unsafe private void DeleteNativeBrep()
        {
            if (brep != null)
            {
                Module1.DeleteBrep(brep, context);
                brep = null;
            }
        }
    }
}
