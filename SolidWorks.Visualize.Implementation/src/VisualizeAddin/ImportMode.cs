namespace VisualizeAddin
{
    /// <summary>
    /// The import settings the application is started with: each names a settings file in the add-in's
    /// ImportSettings folder.
    /// </summary>
    public enum ImportMode
    {
        APPEARANCE_FAST,
        AUTOMATIC_FLEXIBLE,
        AUTOMATIC_ANIMATIONS
    }
}
