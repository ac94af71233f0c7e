/*
 * Turns whatever object is currently selected into three lists of models, parts and cut planes, so
 * command handlers can act on one shape of data. The object is tested against each supported view
 * model type in a fixed order, and the first match fills its list and returns. Materials are
 * expanded into the parts they are assigned to, and those parts are looked up in the document. A
 * null or unrecognized selection yields three empty lists.
 */
using System.Collections.Generic;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    public static class SelectionHelpers
    {
        public static void PullModelsAndPartsAndCutPlanesOutOfSelection(DocumentViewModel documentViewModel, object selection, out List<ModelViewModel> selectedModels, out List<PartViewModel> selectedParts, out List<CutPlaneViewModel> selectedCutPlanes)
        {
            // All three lists are created before any type test, so callers get non-null lists even
            // when nothing matches, including when the selection is null.
            selectedModels = new List<ModelViewModel>();
            selectedParts = new List<PartViewModel>();
            selectedCutPlanes = new List<CutPlaneViewModel>();

            var selectedModel = selection as ModelViewModel;
            if (selectedModel != null)
            {
                selectedModels.Add(selectedModel);
                return;
            }
            var selectedPart = selection as PartViewModel;
            if (selectedPart != null)
            {
                selectedParts.Add(selectedPart);
                return;
            }
            var multiModel = selection as MultiModelViewModel;
            if (multiModel != null)
            {
                selectedModels.AddRange(multiModel.ViewModels);
                return;
            }
            var multiPart = selection as MultiPartViewModel;
            if (multiPart != null)
            {
                selectedParts.AddRange(multiPart.ViewModels);
                return;
            }
            var material = selection as BaseMaterialViewModel;
            if (material != null)
            {
                foreach (var x in material.GetAllAssignedParts())
                {
                    // This is a hard cast: a null result is skipped, but a view model of another
                    // type would throw InvalidCastException.
                    var part = (PartViewModel)documentViewModel.FindViewModelFor(x);
                    if (part != null)
                    {
                        selectedParts.Add(part);
                    }
                }
                return;
            }
            // As in the single material case, parts that have no view model in the document are
            // skipped.
            var multiMaterials = selection as MultiMaterialViewModel;
            if (multiMaterials != null)
            {
                // The foreach casts each element to BaseMaterialViewModel, so an element of
                // another type throws. Parts are not de-duplicated across materials.
                foreach (BaseMaterialViewModel x in multiMaterials.ViewModels)
                {
                    foreach (var y in x.GetAllAssignedParts())
                    {
                        var part = (PartViewModel)documentViewModel.FindViewModelFor(y);
                        if (part != null)
                        {
                            selectedParts.Add(part);
                        }
                    }
                }
                return;
            }
            // Cut planes are checked last. A cut plane fills only the cut-plane list and leaves
            // the model and part lists empty.
            var cutPlane = selection as CutPlaneViewModel;
            if (cutPlane != null)
            {
                selectedCutPlanes.Add(cutPlane);
            }
        }
    }
}
