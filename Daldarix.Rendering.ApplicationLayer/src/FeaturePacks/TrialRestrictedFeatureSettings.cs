/*
 * Reports project save and export as allowed only when the object was not built as a trial, since
 * both answers are the negation of the stored flag.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    internal class TrialRestrictedFeatureSettings
    {
        private readonly bool isTrial;

        public bool AllowProjectSave
        {
            get { return !isTrial; }
        }

        public bool AllowExport
        {
            get { return !isTrial; }
        }

        public TrialRestrictedFeatureSettings(bool isTrial)
        {
            this.isTrial = isTrial;
        }
    }
}
