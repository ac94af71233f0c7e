namespace Daldarix.Exchange.SolidWorksUtils
{
    public interface IUserTextureImageAccessor
    {
        // This mostly exists for application wrapper managed interaction.
        // For example get an image inside content manager
        byte[] GetTextureImage(string imagePath);
        /// <summary>
        /// Tells the resolver whether to extract the image through this accessor before a path
        /// lookup.
        /// </summary>
        bool ExtractBeforeResolve();
    }
}
