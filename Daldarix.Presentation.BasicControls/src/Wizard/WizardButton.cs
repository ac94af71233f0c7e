namespace Daldarix.Presentation.BasicControls.Wizard
{
    /// <summary>
    /// Values are fixed from zero to three, so code storing or comparing them as integers keeps
    /// working only if they stay unchanged.
    /// </summary>
    public enum WizardButton
    {
        /// <summary>
        /// Back button
        /// </summary>
        Back = 0,
        /// <summary>
        /// Next button
        /// </summary>
        Next = 1,
        /// <summary>
        /// Apply button
        /// </summary>
        Apply = 2,
        /// <summary>
        /// Cancel button
        /// </summary>
        Cancel = 3,
        /// <summary>
        /// Finish button; hidden unless a page shows it
        /// </summary>
        Finish = 4,
        /// <summary>
        /// The same buttons under the names the animation wizard's pages use
        /// </summary>
        Previous = Back,
        BackButton = Back,
        NextButton = Next,
        ApplyButton = Apply,
        CancelButton = Cancel
    }
}
