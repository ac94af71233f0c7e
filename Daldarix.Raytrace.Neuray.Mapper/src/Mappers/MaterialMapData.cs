/*
 * Keeps one material's shader graph in a Neuray transaction in step with an inventory material
 * data model. CreateData must run first: it picks a unique material name, builds the
 * implementation through MaterialConverter, and declares the graph under that name. RebuildShader
 * and SetAllowDisplacement rebuild the implementation later, while UpdateCornerRounding and
 * UpdateOpacity push single attributes under the current name. Destroy replaces the declared graph
 * with a freshly constructed one before deleting the name.
 */
using System.Text;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class MaterialMapData : ANodeMapData, IMaterialMapData
    {
        /// <summary>
        /// Starts at 1 and is reset to 1 by every rebuild, so UpdateOpacity compares against the
        /// value pushed since the latest rebuild.
        /// </summary>
        private float opacity = 1;
        private float cornerRounding;
        /// <summary>
        /// Declaration the graph was first declared with; RebuildShader compares against it to
        /// choose between modifying in place and redeclaring.
        /// </summary>
        private string createdGraphFunctionName = "";
        private bool graphCreated;

        public MaterialMapData(ITransactor transactor, IUniqueNamer uniqueNamer) : base(transactor, uniqueNamer)
        {
        }

        public IInventoryMaterialDataModel MaterialDataModel { get; private set; }
        public string MaterialName { get; private set; }
        public bool EnableDisplacement { get; private set; }
        public MaterialImplInfo CurrentMaterialImpl { get; private set; }

        public bool DisplacementAllowed => EnableDisplacement;

        public void CreateData(IInventoryMaterialDataModel materialData, bool enableDisplacement, ITransactionApi transaction, bool forIesThumb)
        {
            EnableDisplacement = enableDisplacement;
            MaterialDataModel = materialData;
            UserMaterial mat = null;
            if (MaterialDataModel != null)
            {
                mat = MaterialDataModel.Material;

                if (mat is MultiLayerRuntimeMaterial)
                {
                    mat = MaterialConverter.ConvertMultiLayerMaterialToUserMaterial(mat);
                }

                // The ASCII round trip turns each non-ASCII character into '?', so "Café" becomes
                // "Caf?_material" before MakeUnique.
                MaterialName = UniqueNamer.MakeUnique(Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(MaterialDataModel.Name + "_material")));
            }
            else
            {
                MaterialName = UniqueNamer.MakeUnique("DefaultMaterial_material");
            }

            // With no data model, null is passed for both model and material, and the default name
            // from above is used.
            CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial(MaterialDataModel, MaterialDataModel?.Material, EnableDisplacement, forIesThumb);
            graphCreated = true;
            createdGraphFunctionName = CurrentMaterialImpl.shaderGraph.ShaderGraphDecl;
            transaction.DeclareShaderGraph(MaterialName, CurrentMaterialImpl.shaderGraph);
        }

        public bool SetAllowDisplacement(bool displacable, ITransactionApi trans)
        {
            // An unchanged flag returns false without a rebuild; otherwise the result says whether
            // the rebuild redeclared under a new name.
            if (EnableDisplacement == displacable) return false;
            EnableDisplacement = displacable;
            return RebuildShader(trans);
        }

        public override void Destroy(ITransactionApi neuray)
        {
            // The graph is only replaced if a declaration was made.
            if (graphCreated)
            {
                var graph = new ShaderGraph();
                neuray.ModifyShaderGraph(MaterialName, graph);
            }

            neuray.Delete(MaterialName);
        }

        public bool RebuildShader(ITransactionApi neuray)
        {
            var functionNameChanged = false;
            // Reset so that a later UpdateOpacity with any value more than 0.001 from 1 reaches
            // the rebuilt graph.
            opacity = 1.0f;
            CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial(MaterialDataModel, MaterialDataModel?.Material, EnableDisplacement, false);

            if (CurrentMaterialImpl == null) return false;

            // Reapplies the stored corner rounding to the new graph, skipping GenericMdlMaterial
            // just as UpdateCornerRounding does.
            if (CurrentMaterialImpl.shaderGraph != null && MaterialDataModel != null && !(MaterialDataModel.Material is GenericMdlMaterial))
            {
                CurrentMaterialImpl.shaderGraph.AssignAttribute("roundcornerradius", cornerRounding);
            }

            if (!graphCreated)
            {
                graphCreated = true;
                createdGraphFunctionName = CurrentMaterialImpl.shaderGraph.ShaderGraphDecl;
                neuray.DeclareShaderGraph(MaterialName, CurrentMaterialImpl.shaderGraph);
            }
            else if (CurrentMaterialImpl.shaderGraph != null && (createdGraphFunctionName != CurrentMaterialImpl.shaderGraph.ShaderGraphDecl))
            {
                // A changed declaration cannot be modified in place, so the old entry is deleted
                // and the graph is declared under a newly generated unique name.
                neuray.Delete(MaterialName);
                MaterialName = UniqueNamer.MakeUnique(MaterialDataModel != null ? Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(MaterialDataModel.Name + "_material")) : "DefaultMaterial_material");
                createdGraphFunctionName = CurrentMaterialImpl.shaderGraph.ShaderGraphDecl;
                neuray.DeclareShaderGraph(MaterialName, CurrentMaterialImpl.shaderGraph);
                functionNameChanged = true;
            }
            else if (CurrentMaterialImpl.shaderGraph != null)
            {
                // Same declaration, so the existing entry is updated under the unchanged name.
                neuray.ModifyShaderGraph(MaterialName, CurrentMaterialImpl.shaderGraph);
            }

            // True only on the redeclaration path, telling callers that MaterialName now differs.
            return functionNameChanged;
        }

        public void UpdateCornerRounding(float rounding, ITransactionApi trans)
        {
            // With no data model the pattern test is false, so the comparison with false passes
            // and rounding is still sent.
            if (!MathHelpers.FloatingEqual(cornerRounding, rounding) && MaterialDataModel?.Material is GenericMdlMaterial == false)
            {
                cornerRounding = rounding;
                var attributeSet = new AttributeSet();
                attributeSet.AssignAttribute("roundcornerradius", cornerRounding);
                trans.ModifyAttributes(MaterialName, attributeSet);
            }
        }

        public void UpdateOpacity(float newopacity, bool doAssign, ITransactionApi trans)
        {
            // The 0.001 tolerance skips near-equal values: from 1, a new value of 0.9995 does
            // nothing.
            if (!MathHelpers.IsWithinEpsilon(opacity, newopacity, 0.001f)  && MaterialDataModel?.Material is GenericMdlMaterial == false)
            {
                opacity = newopacity;
                CurrentMaterialImpl.shaderGraph.AssignAttribute("cutout_opacity", opacity);
                // Without doAssign only the in-memory graph changes and nothing is sent to the
                // transaction.
                if (doAssign)
                {
                    var attributeSet = new AttributeSet();
                    attributeSet.AssignAttribute("cutout_opacity", opacity);
                    trans.ModifyAttributes(MaterialName, attributeSet);
                }
            }
        }
    }
}
