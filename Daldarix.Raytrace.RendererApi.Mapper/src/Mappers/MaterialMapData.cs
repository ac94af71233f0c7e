/*
 * Builds and keeps the renderer shader graph for one part's material, and sends changes to it
 * through a transaction. CreateData picks a unique material name, constructs the material
 * implementation and declares its graph under that name. SetAllowDisplacement, RebuildShader,
 * UpdateCornerRounding and UpdateOpacity then change that graph, and Destroy clears and deletes
 * it. The fields graphCreated and createdGraphFunctionName record whether a graph was declared and
 * with which declaration, so a rebuild can choose between modifying it in place and declaring it
 * again under a new name. CreateData must run before the update methods, because they read
 * CurrentMaterialImpl and MaterialName.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public class MaterialMapData : ANodeMapData, IMaterialMapData
    {
        #region fields

        /// <summary>
        /// Last unscaled rounding value, starting at 0. It is multiplied by CornerRadiusFactor
        /// whenever it is written as roundcornerradius.
        /// </summary>
        float cornerRounding;
        bool graphCreated ;
        /// <summary>
        /// The ShaderGraphDecl of the graph last declared. RebuildShader compares the new graph's
        /// declaration with it to tell whether a modify is enough.
        /// </summary>
        string createdGraphFunctionName = "";

        #endregion

        #region constructor

        public MaterialMapData( ITransactor transactor, IUniqueNamer uniqueNamer )
            : base( transactor, uniqueNamer )
        {
        }

        #endregion

        #region properties

        public IInventoryMaterialDataModel MaterialDataModel { get; private set; }
        public string MaterialName { get; private set; }
        public bool EnableDisplacement { get; private set; }

        public MaterialImplInfo CurrentMaterialImpl { get; private set; }

        #endregion

        #region IMaterialMapData

        public bool DisplacementAllowed => this.EnableDisplacement;

        public void CreateData( IPartInstanceDataModel partDataModel, IInventoryMaterialDataModel materialData, bool enableDisplacement, ITransactionApi transaction, bool forIesThumb = false, ICameraDataModel camera = null )
        {
            this.EnableDisplacement = enableDisplacement;
            this.MaterialDataModel = materialData;

            Common.Graphics.Material.UserMaterial userMaterial = null;
            if( this.MaterialDataModel != null )
            {
                userMaterial = this.MaterialDataModel.Material;

                if (userMaterial is MultiLayerRuntimeMaterial)
                    userMaterial = MaterialConverter.ConvertMultiLayerMaterialToUserMaterial( userMaterial );

                // The name is the model's Name plus "_material", round-tripped through ASCII
                // encoding so any non-ASCII character becomes '?' before the name is made unique.
                MaterialName = this.UniqueNamer.MakeUnique(System.Text.Encoding.ASCII.GetString(System.Text.Encoding.ASCII.GetBytes(this.MaterialDataModel.Name + "_material")));
            }
            else
            {
                // Without a material data model, a fixed base name is used and still made unique.
                this.MaterialName = this.UniqueNamer.MakeUnique( "DefaultMaterial_material" );
            }

            // Displacement is requested only when both the model's BumpAsDisplacement and
            // EnableDisplacement are true; a null model gives false.
            this.CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial(partDataModel, this.MaterialDataModel, this.MaterialDataModel?.Material, this.MaterialDataModel?.BumpAsDisplacement == true && this.EnableDisplacement, forIesThumb, camera);

            this.graphCreated = true;
            createdGraphFunctionName = this.CurrentMaterialImpl.shaderGraph.ShaderGraphDecl;
            transaction.DeclareShaderGraph( this.MaterialName, this.CurrentMaterialImpl.shaderGraph );
        }

        public bool SetAllowDisplacement( bool displacable, ITransactionApi trans )
        {
            // The shader is rebuilt only on an actual change, and the caller gets RebuildShader's
            // repaint flag. An unchanged value returns false with no transaction work.
            if( this.EnableDisplacement != displacable )
            {
                this.EnableDisplacement = displacable;
                return RebuildShader( trans );
            }
            else
                return false;
        }

        public override void Destroy( ITransactionApi trans )
        {
            // A declared graph is first replaced by an empty ShaderGraph under the same name. The
            // name is then deleted whether or not a graph was declared.
            if( graphCreated == true )
            {
                ShaderGraph shaderGraph = new ShaderGraph();
                trans.ModifyShaderGraph( this.MaterialName, shaderGraph );
            }
            trans.Delete( this.MaterialName );
        }

        public bool RebuildShader( ITransactionApi trans)
        {
            bool returnNeedsRepaint = false;

            // Unlike CreateData, the rebuild passes no part data model, camera or thumbnail flag.
            CurrentMaterialImpl = MaterialConverter.ConstructMiaMaterial( null, this.MaterialDataModel, this.MaterialDataModel?.Material, this.MaterialDataModel?.BumpAsDisplacement == true && this.EnableDisplacement );
            // A null implementation returns false and leaves the transaction untouched.
            if (CurrentMaterialImpl == null )
                return returnNeedsRepaint;

            // Corner rounding is applied again to the fresh graph, using the same material-type
            // filter as UpdateCornerRounding.
            if( this.CurrentMaterialImpl.shaderGraph != null
                && this.MaterialDataModel != null
                && ! ( this.MaterialDataModel.Material is Common.Graphics.Material.IGenericUserMaterial )
                && ! ( this.MaterialDataModel.Material is Common.Graphics.Material.PbrMaterial ) )
            {
                this.CurrentMaterialImpl.shaderGraph.AssignAttribute("roundcornerradius", this.cornerRounding * this.Transactor.Api.Details.CornerRadiusFactor);
            }

            // If no graph was declared yet, it is declared under the current name and no repaint
            // is requested.
            if( this.graphCreated == false )
            {
                this.graphCreated = true;
                createdGraphFunctionName = this.CurrentMaterialImpl.shaderGraph.ShaderGraphDecl;
                trans.DeclareShaderGraph( this.MaterialName, this.CurrentMaterialImpl.shaderGraph );
            }
            else if( this.CurrentMaterialImpl.shaderGraph != null && createdGraphFunctionName != this.CurrentMaterialImpl.shaderGraph.ShaderGraphDecl )
            {
                trans.Delete(this.MaterialName); //Delete the graph to prevent leaking it.
                // The declaration changed, so the graph is declared again instead of modified. The
                // old name is deleted, a new unique name is made, and true asks the caller to
                // repaint.
                this.MaterialName = this.UniqueNamer.MakeUnique(this.MaterialDataModel.Name + "_material");
                createdGraphFunctionName = this.CurrentMaterialImpl.shaderGraph.ShaderGraphDecl;
                trans.DeclareShaderGraph(this.MaterialName, this.CurrentMaterialImpl.shaderGraph);
                returnNeedsRepaint = true;
            }
            else if( this.CurrentMaterialImpl.shaderGraph != null )
            { 
                // The declaration is the same, so the graph is modified in place under the
                // existing name and false is returned.
                trans.ModifyShaderGraph( MaterialName, CurrentMaterialImpl.shaderGraph );
            }


            return returnNeedsRepaint;
        }

        public void UpdateCornerRounding( float rounding, ITransactionApi trans )
        {
            // Redundant updates are skipped by FloatingEqual. For generic user or PBR materials
            // the field is not updated and keeps its previous value.
            if ( ! MathHelpers.FloatingEqual( this.cornerRounding, rounding )
                && ! ( this.MaterialDataModel?.Material is Common.Graphics.Material.IGenericUserMaterial )
                && ! ( this.MaterialDataModel?.Material is Common.Graphics.Material.PbrMaterial ) )
            {
                this.cornerRounding = rounding;
                var attrSet = new AttributeSet();
                // Only this attribute is sent, through ModifyAttributes, without resending the
                // whole graph.
                attrSet.AssignAttribute("roundcornerradius", this.cornerRounding * this.Transactor.Api.Details.CornerRadiusFactor);
                trans.ModifyAttributes( this.MaterialName, attrSet );
            }
        }

        public void UpdateOpacity( float newopacity, bool doAssign, ITransactionApi trans )
        {
            // Materials without a transparency parameter ignore opacity changes.
            if ( ! string.IsNullOrEmpty(CurrentMaterialImpl.TransparencyTextureParameter) )
            {
                // A missing entry counts as fully opaque (1.0). For example, a new value of 0.9995
                // is within 0.001 of 1.0, so nothing changes.
                float currentOpacity = this.CurrentMaterialImpl.shaderGraph.HasEntry(CurrentMaterialImpl.TransparencyTextureParameter) ? this.CurrentMaterialImpl.shaderGraph.GetFloat(CurrentMaterialImpl.TransparencyTextureParameter) : 1.0f;
                if (!MathHelpers.IsWithinEpsilon(currentOpacity, newopacity, 0.001f))
                {
                    currentOpacity = newopacity;
                    // The local graph is always updated. With doAssign false, the change reaches
                    // the renderer only when the graph is next declared or modified.
                    this.CurrentMaterialImpl.shaderGraph.AssignAttribute(CurrentMaterialImpl.TransparencyTextureParameter, currentOpacity);

                    if (doAssign == true)
                    {
                        AttributeSet attrSet = new AttributeSet();
                        attrSet.AssignAttribute(CurrentMaterialImpl.TransparencyTextureParameter, currentOpacity);
                        trans.ModifyAttributes(this.MaterialName, attrSet);
                    }
                }
            }
        }
        #endregion
    }
}
