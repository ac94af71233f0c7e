/*
 * Exposes three boolean rendering flags of a project data model for binding. Reads go straight to
 * the model. Writes that change a value are handed to the changer instead of being set on the
 * model directly. Every PropertyChanged event from the model is raised again here under the same
 * property name, so bound views see a change no matter how it reached the model.
 */
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [Obfuscation(Exclude = true)]
    public class ProjectViewModel : BaseViewModel
    {
        private IProjectDataModel dataModel;
        private IUiChanger changer;

        public ProjectViewModel(IProjectDataModel dataModel, IUiChanger changer)
        {
            this.dataModel = dataModel;
            this.changer = changer;
            // The setters below never raise notifications themselves, so this subscription is how
            // a change made through the changer reaches bindings on this view model.
            this.dataModel.PropertyChanged += this.DataModelOnPropertyChanged;
        }

        private void DataModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(e.PropertyName);
        }

        public bool EnableCausticSampling
        {
            get => this.dataModel.EnableCausticSampling;
            set
            {
                // If the value is unchanged, the setter returns early and nothing is sent to the
                // changer.
                if (this.dataModel.EnableCausticSampling == value)
                {
                    return;
                }

                // nameof passes this property's name, which matches the model's property of the
                // same name, together with the model and the new value.
                this.changer.ChangeProperty(this.dataModel, nameof(this.EnableCausticSampling), value);
            }
        }

        public bool EnableArchitecturalSampling
        {
            get => this.dataModel.EnableArchitecturalSampling;
            set
            {
                if (this.dataModel.EnableArchitecturalSampling == value)
                {
                    return;
                }

                this.changer.ChangeProperty(this.dataModel, nameof(this.EnableArchitecturalSampling), value);
            }
        }

        public bool EnableRefractBackplate
        {
            get => this.dataModel.EnableRefractBackplate;
            set
            {
                if (this.dataModel.EnableRefractBackplate == value)
                {
                    return;
                }

                // Uses the same pattern as the two setters above: compare first, then route the
                // change through the changer.
                this.changer.ChangeProperty(this.dataModel, nameof(this.EnableRefractBackplate), value);
            }
        }
    }
}
