/*
 * Wraps a named shader function's attribute set as a scene item that carries a transform. Update
 * stores the attributes and pushes them outward. A texture-lookup shader forwards them to its
 * named texture. The "transform" entry and then the "projection_transform" entry each set the item
 * transform, so the projection transform wins when both exist. Transform changes publish an
 * RprVizShaderTransformChanged event, and other shaders can be linked in by parameter name.
 */
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Raytrace.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Maths;
using LANLETRA.ProRender.Visualize.Extensions;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizShader : RprVizItem
    {
        private const string TextureLookup = "texturelookup";
        private const string Texture = "texture";
        private const string Transform = "transform";
        private const string ProjectionTransform = "projection_transform";

        public AttributeSet Attributes { get; private set; }

        public readonly IDictionary<string, RprVizShader> LinkedShaders = new Dictionary<string, RprVizShader>();

        private RprVizTextures Textures { get; }

        public RprVizShader(string name, AttributeSet attributes, RprVizTextures textures, IEventAggregator events)
            : base(name, events)
        {
            // Textures has to be set before Update runs, because Update reads it for
            // texture-lookup shaders.
            Textures = textures;
            Update(attributes);
        }

        public void Update(AttributeSet attributes)
        {
            Attributes = attributes;

            UpdateTexture();
            UpdateTransform();
            UpdateProjectionTransform();
        }

        protected override void TransformChanged()
        {
            base.TransformChanged();
            Events.Publish(new RprVizShaderTransformChanged(this));
        }

        private void UpdateTexture()
        {
            // Only names with the texture-lookup prefix push attributes, and a missing texture is
            // ignored.
            if (Name.StartsWith(TextureLookup))
            {
                string name = Attributes.GetString(Texture);
                RprVizTexture texture = Textures.Get(name);
                if (texture == null)
                {
                    return;
                }
                texture.SetAttributes(Attributes);
            }
        }

        private void UpdateTransform()
        {
            if (!Attributes.HasEntry(Transform))
            {
                return;
            }
            Matrix transform = Matrix.FromViz(Attributes.GetMatrix44(Transform));

            SetTransform(transform);
        }

        private void UpdateProjectionTransform()
        {
            if (!Attributes.HasEntry(ProjectionTransform))
            {
                return;
            }
            Matrix transform = Matrix.FromViz(Attributes.GetMatrix44(ProjectionTransform));

            SetTransform(transform);
        }

        public void ConnectShader(RprVizShader subShader, string parameterLinked, string resultParameter)
        {
            // Links are keyed by parameter, so a second link to the same parameter replaces the
            // first. resultParameter isn't stored.
            LinkedShaders[parameterLinked] = subShader;
        }

        public uint? GetProjectionType()
        {
            if (Attributes.HasEntry("projection_type"))
            {
                return (uint)Attributes.GetInt("projection_type"); 
            }
            else
            {
                return null;
            }
        }

        public Matrix GetProjectionTransform()
        {
            if (Attributes.HasEntry(ProjectionTransform))
            {
                return Matrix.FromViz(Attributes.GetMatrix44(ProjectionTransform));
            }
            else
            {
                // Returns null when the attribute is absent, just as GetProjectionType does.
                return null;
            }
        }


    }


    public class RprVizShaderTransformChanged
    {
        public RprVizShader Shader { get; set; }

        public RprVizShaderTransformChanged(RprVizShader shader)
        {
            this.Shader = shader;
        }
    }
}
