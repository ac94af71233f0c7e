/*
 * Mirrors one decal data model into renderer objects through a transaction API: a coordinate
 * projection shader connected into a coordinate transform shader, a decal, a decal instance placed
 * at the decal's world matrix, and one attachment instance per target part. CreateData builds all
 * of these in order, and the Update methods later rebuild or modify single pieces. The attachment
 * list is kept in step with AllParts by diffing the two. Each attachment is also registered with
 * the part's map updater, which handles showing, hiding and removing it. Destroy hands the
 * registrations back and deletes the shared renderer objects.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
	/// <summary>
	/// Holds the unique renderer names produced in CreateData; every later update and Destroy
	/// addresses the renderer objects only through those names, so CreateData must run first.
	/// </summary>
	public class DecalMapData : ANodeMapData, IDecalMapData
	{
		public IDecalDataModel DecalDataModel { get; private set; }

		private ISceneContents sceneContents;
		private MotionBlurDerivator motionBlurDerivator;
		private IDocumentMapUpdater documentMapUpdater;
		private ISceneContents rendererSceneContents;
		/// <summary>
		/// FunctionDecl of the projection shader now declared, compared in UpdateUVProjection to
		/// choose between modifying that shader and replacing it.
		/// </summary>
		private string coordinateProjectionCurrentFunction;

		public IDecalMaterialMapData DecalMaterialData { get; private set; }

		public string DecalName { get; private set; }

		public string InstanceName { get; private set; }

		public string CoordinateProjectionName { get; private set; }

		public string CoordinateTransformName { get; private set; }

		private int labelColorInt;

		/// <summary>
		/// Passed to CreateTransformMapUpdater when a target part has no transform updater yet.
		/// </summary>
		private IBaseDataModel instanceContainer;

		/// <summary>
		/// One entry per part the decal is currently attached to; AttachToParts diffs this against
		/// AllParts, and the update, visibility and Destroy paths walk it.
		/// </summary>
		private List<DecalPartAttachmentEntry> attachedToTransforms = new List<DecalPartAttachmentEntry>();

		public DecalMapData(ITransactor transactor, IUniqueNamer uniqueNamer,
			ISceneContents sceneContents,
			MotionBlurDerivator motionBlurDerivator,
			IDocumentMapUpdater documentMapUpdater,
			ISceneContents rendererSceneContents)
			: base(transactor, uniqueNamer)
		{
			this.sceneContents = sceneContents;
			this.motionBlurDerivator = motionBlurDerivator;
			this.documentMapUpdater = documentMapUpdater;
			this.rendererSceneContents = rendererSceneContents;
		}

		public bool CreateData(IDecalDataModel decal,
			IDecalMaterialMapData decalMaterialMapData,
			IBaseDataModel instanceContainer,
			ITransactionApi transactionApi)
		{
			try
			{
				DecalDataModel = decal;
				DecalMaterialData = decalMaterialMapData;

				// The same label value goes onto the main instance and every pattern element
				// instance.
				labelColorInt = LabelColorUniqueGenerator.NextLabelColor().ToBGRAInt();

				this.instanceContainer = instanceContainer;

				//Uniquify
				this.DecalName = this.UniqueNamer.MakeUnique(decal.Name + "_object");
				this.InstanceName = this.UniqueNamer.MakeUnique(decal.Name + "_instance");

				this.CoordinateProjectionName = this.UniqueNamer.MakeUnique(decal.Name + "_coordinateprojection");
				this.CoordinateTransformName = this.UniqueNamer.MakeUnique(decal.Name + "_coordinatetransform");

				var mapping = GetCurrentCoordinateMapping();

				//Shaders
				var coordProj = BuildCoordinateSourceShader(mapping);
				transactionApi.DeclareShader(CoordinateProjectionName, coordProj);
				this.coordinateProjectionCurrentFunction = coordProj.FunctionDecl;

				var coordXform = BuildCoordinateTransformShader(mapping);
				transactionApi.DeclareShader(CoordinateTransformName, coordXform);

				// Feeds the projection output into the transform shader's "coordinate" input;
				// UpdateUVProjection recreates this link whenever it replaces the projection
				// shader.
				transactionApi.CreateShaderConnection(CoordinateProjectionName, CoordinateTransformName, "coordinate", "");

				//Decal
				Decal rayDecal = CreateDecalInfo(decal);
				transactionApi.DeclareDecal(DecalName, rayDecal);

				//Instance
				Instance rayInstance = BuildInstance();
				// Declared after the decal because the instance attaches to DecalName, and before
				// AttachToParts because non-patterned attach instances attach to InstanceName.
				transactionApi.DeclareInstance(InstanceName, rayInstance);

				//Give the decal its transform
				InstanceTransform xform = BuildTransform();
				transactionApi.SetInstanceTransform(InstanceName, xform);

				AttachToParts(transactionApi);
				UpdateAttachedDecalVisibility();

				return true;

			}
			catch (Exception ex)
			{
				Log.Info("Failed to create decal data ", ex);
				return false;
			}
		}

		private TextureCoordinateMapping GetCurrentCoordinateMapping()
		{
			// Enum values not listed below keep this Ortho default.
			var mapping = (TextureCoordinateMapping)new TextureCoordinateMappingOrtho();
			switch (DecalDataModel.DecalCoordinateMapping)
			{
				case TextureCoordinateGenerationEnum.Cylindrical:
					// Scales Y by the reciprocal of the mapping height, so a
					// ProjectionMappingHeight of 2 gives a Y scale of 0.5.
					mapping = new TextureCoordinateMappingCylinder(Matrix34.Scale(new Float3(1.0f, 1.0f / DecalDataModel.ProjectionMappingHeight, 1.0f)));
					break;
				case TextureCoordinateGenerationEnum.Spherical:
					mapping = new TextureCoordinateMappingSphere();
					break;
				case TextureCoordinateGenerationEnum.Boxmap:
					mapping = new TextureCoordinateMappingBox();
					break;
				case TextureCoordinateGenerationEnum.Ortho:
					mapping = new TextureCoordinateMappingOrtho();
					break;
				case TextureCoordinateGenerationEnum.MeshLookupTC_0:
					// Null tells the shader builders to read the mesh's own UVs instead of
					// projecting.
					mapping = null;
					break;
			}

			return mapping;
		}

		private Function BuildCoordinateSourceShader(TextureCoordinateMapping mapping)
		{
			if (mapping == null)
			{
				//If no projection, just use original UVS
				return TextureLookupMapper.BuildUVSourceShader();
			}

			return TextureLookupMapper.BuildCoordinateSourceShader(mapping, this.Transactor.Api.Details.ProjectorTransforms);
		}

		private Function BuildCoordinateTransformShader(TextureCoordinateMapping mapping)
		{
			//Create a coordinate transform
			Matrix23 xform = TextureLookupMapper.BuildUvPostTransform(mapping, Matrix23.Identity, this.Transactor.Api.Details.UVTextureTransforms) * DecalDataModel.TextureOperations.GetUvMatrix();

			var function = new Function { FunctionDecl = "mdl::base::transform_coordinate(float4x4,::base::texture_coordinate_info)" };
			function.AssignAttribute("transform", xform.ToMatrix44());

			return function;
		}

		private void AttachToParts(ITransactionApi trans)
		{
			// Worked diff: if AllParts yields {A, B} and entries exist for {B, C}, then C is
			// detached, A is attached, and B is left alone.
			var attached = AllParts.ToList();

			//Detach parts that are no longer attached
			var detached = attachedToTransforms.Where(a => !attached.Contains(a.PartInstance)).ToList();

			//Attach parts that are not already attached
			var newAttaches = attached.Where(p => !attachedToTransforms.Any(a => a.PartInstance == p)).ToList();

			foreach (DecalPartAttachmentEntry detach in detached)
			{
				IPartMapMultiLayerUpdater partLayerUpdater = documentMapUpdater.FindPartMapUpdater(detach.PartInstance);
				// When the part has no updater, the entry stays in the list and its renderer
				// objects are left in place.
				if (partLayerUpdater != null)
				{
					partLayerUpdater.RemoveDecal(detach.InstanceName);

					trans.Delete(detach.InstanceName);
					attachedToTransforms.Remove(detach);
					if (detach.IsOnPatternedPart)
					{
						// Patterned parts also own a per-element decal, named with the part's
						// Guid, which goes away with the attachment.
						trans.Delete(string.Format("{0}_On_PatternElement_{1}", DecalName, detach.PartInstance.Guid));
					}
				}
			}

			foreach (IPartInstanceDataModel n in newAttaches)
			{
				IPartMapMultiLayerUpdater partMapUpdater = documentMapUpdater.FindPartMapUpdater(n);

				// A part that is not mapped yet gets a transform updater first, if it lacks one,
				// and then a part updater; starting either can map more of the document before
				// this loop goes on.
				if (partMapUpdater == null)
				{
					ITransformMapUpdater xformUpater = documentMapUpdater.FindTransformMapUpdater(n);
					if (xformUpater == null)
					{
						xformUpater = documentMapUpdater.CreateTransformMapUpdater(n, instanceContainer, trans);
						if (xformUpater != null)
						{
							xformUpater.StartMapping();	//Recursion warning
						}
					}
					partMapUpdater = documentMapUpdater.CreatePartMapUpdater(n, trans, null);
					if (partMapUpdater != null)
					{
						partMapUpdater.StartMapping();	//Recursion warning
					}
				}

				var attach = new DecalPartAttachmentEntry
				{
					PartInstance = n,
					InstanceName = this.UniqueNamer.MakeUnique("decalattach_" + DecalDataModel.Name + "_" + n.Name)
				};

				//The decal instance is on an element of a pattern
				if (DecalDataModel.PatternedParts.Contains(n))
				{
					//For patterned parts create the decal in the 'nested' coordinate space.
					trans.DeclareDecal(string.Format("{0}_On_PatternElement_{1}", DecalName, n.Guid), CreateDecalInfo(DecalDataModel));
					var decalAttach = BuildPatternDecalInstance(n);
					trans.DeclareInstance(attach.InstanceName, decalAttach);

					//and set its TO value to the space that the part is nested.
					trans.SetInstanceTransform(attach.InstanceName, new InstanceTransform { Transform = DecalDataModel.LocalSpaceProjection });
					attach.IsOnPatternedPart = true;
				}
				else
				{
					// set the part to be at identity
					var partTransform = new InstanceTransform();
					// The inverse of the part's mesh world matrix takes the decal into the part's
					// local space; UpdatePartTransform recomputes it when the part moves.
					partTransform.Transform = n.GetMeshWorldMatrix().Invert();

					//create the attach instance
					var decalAttach = new Instance();
					// Non-patterned attachments reuse the main decal instance, so they follow its
					// world transform.
					decalAttach.Attached = InstanceName;
					trans.DeclareInstance(attach.InstanceName, decalAttach);
					//Set the attach transform
					trans.SetInstanceTransform(attach.InstanceName, partTransform);
				}

				// The part updater is told the attach instance name, which ShowDecal, HideDecal
				// and RemoveDecal later use.
				partMapUpdater.AddDecal(attach.InstanceName);

				attachedToTransforms.Add(attach);
			}
		}

		private void UpdateAttachedDecalVisibility()
		{
			// Active selects show or hide for each attachment; the Enabled flag is handled
			// separately, through the "disable" attribute in BuildInstance.
			foreach (DecalPartAttachmentEntry attach in attachedToTransforms)
			{
				//Each part instance updater manages its own local attaches.
				IPartMapMultiLayerUpdater partInstanceUpdater = documentMapUpdater.FindPartMapUpdater(attach.PartInstance);
				if (partInstanceUpdater == null)
					continue;

				if (DecalDataModel.Active)
				{
					// Entries whose part no longer has an updater are skipped above.
					partInstanceUpdater.ShowDecal(attach.InstanceName);
				}
				else
				{
					partInstanceUpdater.HideDecal(attach.InstanceName);
				}
			}
		}

		public void UpdateUVProjection(ITransactionApi trans)
		{
			var mapping = GetCurrentCoordinateMapping();

			var coordXform = BuildCoordinateTransformShader(mapping);
			// The transform shader keeps its declaration and name, so modifying it in place is
			// enough.
			trans.ModifyShader(CoordinateTransformName, coordXform);

			var coordProj = BuildCoordinateSourceShader(mapping);
			if (coordProj.FunctionDecl == this.coordinateProjectionCurrentFunction)
			{
				trans.ModifyShader(CoordinateProjectionName, coordProj);
			}
			else
			{
				// A different FunctionDecl means a different shader function, so the old shader is
				// deleted and a new one is declared under a fresh unique name.
				trans.Delete(CoordinateProjectionName);
				this.CoordinateProjectionName = this.UniqueNamer.MakeUnique(DecalDataModel.Name + "_coordinateprojection");
				trans.DeclareShader(CoordinateProjectionName, coordProj);
				trans.CreateShaderConnection(CoordinateProjectionName, CoordinateTransformName, "coordinate", "");
				this.coordinateProjectionCurrentFunction = coordProj.FunctionDecl;
				// The decals still name the old projection shader, so they are rebuilt to point at
				// CoordinateProjectionName.
				UpdateDecal(trans);
			}
		}

		public void UpdatePartTransform(ITransactionApi trans, IPartInstanceDataModel part)
		{
			// Only the first entry for the part is updated; a part with no attachment is ignored.
			var attach = attachedToTransforms.FirstOrDefault(att => att.PartInstance == part);
			if (attach != null)
			{
				InstanceTransform partTransform = new InstanceTransform();
				partTransform.Transform = attach.PartInstance.GetMeshWorldMatrix().Invert();
				trans.SetInstanceTransform(attach.InstanceName, partTransform);
			}
		}

		public IEnumerable<IPartInstanceDataModel> AllParts
		{
			get
			{
				// Yields the main part, then the other variants only when multiple-part projection
				// is enabled (skipping nulls), then every patterned part.
				if (DecalDataModel.Part != null)
					yield return DecalDataModel.Part;

				if (DecalDataModel.EnableMultiplePartProjection && DecalDataModel.OtherPartVariants != null)
				{
					foreach (IPartInstanceDataModel other in DecalDataModel.OtherPartVariants)
						if (other != null)
							yield return other;
				}

				foreach (IPartInstanceDataModel n in DecalDataModel.PatternedParts)
				{
					yield return n;
				}
			}
		}

		private Decal CreateDecalInfo(IDecalDataModel decal)
		{
			Decal ddecal = new Decal();
			// Non-ortho mappings get a fixed cube of half-size 100.
			ddecal.BoundsMin = new Float3(-100, -100, -100);
			ddecal.BoundsMax = new Float3(100, 100, 100);

			if (decal.DecalCoordinateMapping == TextureCoordinateGenerationEnum.Ortho)
			{
				// For ortho, X and Z span -2 to 2 and Y spans the projection depth on both sides;
				// a MaximumProjectionDepth of 0.5 gives -0.5 to 0.5.
				ddecal.BoundsMin = new Float3(-2.0f, -decal.MaximumProjectionDepth, -2.0f);
				ddecal.BoundsMax = new Float3(2.0f, decal.MaximumProjectionDepth, 2.0f);
			}

			ddecal.UvBoundsMin = new Float3(0, 0, 0);
			ddecal.UvBoundsMax = new Float3(1, 1, 1);
			ddecal.Faces = Decal.DecalFaceTypes.FrontFace;
			// SortIndex orders overlapping decals; UpdateDecal pushes changes to it.
			ddecal.Priority = decal.SortIndex;
			ddecal.TextureSpace = 0;

			ddecal.ProjectionReference = CoordinateTransformName;
			ddecal.CoordinateProjectionReference = CoordinateProjectionName;
			//Reference the material
			var matRef = new Ref { Reference = DecalMaterialData.MaterialName };
			ddecal.AssignAttribute("material", matRef);

			// Faces is reset to front here, then Back switches it to BackFace and FrontAndBack to
			// Both.
			ddecal.Faces = Decal.DecalFaceTypes.FrontFace;
			if (decal.DecalFacingType == DecalFaceType.Back)
				ddecal.Faces = Decal.DecalFaceTypes.BackFace;
			if (decal.DecalFacingType == DecalFaceType.FrontAndBack)
				ddecal.Faces = Decal.DecalFaceTypes.Both;

			return ddecal;
		}

		private Instance BuildInstance()
		{
			var instance = new Instance();

			instance.AssignAttribute("label", labelColorInt);
			instance.Attached = DecalName;

			var mysteryVisAttrib = true;
			var enabledVisAttrib = DecalDataModel.Enabled;

			// A model that is not Enabled yields "disable" true; UpdateVisibility re-sends this
			// instance to apply changes.
			instance.AssignAttribute("disable", !enabledVisAttrib);
			instance.AssignAttribute("visible", mysteryVisAttrib);
			return instance;
		}

		private Instance BuildPatternDecalInstance(IPartInstanceDataModel patternedPart)
		{
			var instance = new Instance();

			instance.AssignAttribute("label", labelColorInt);
			// Attaches to the per-element decal declared in AttachToParts, matched through the
			// same name format.
			instance.Attached = string.Format("{0}_On_PatternElement_{1}", DecalName, patternedPart.Guid);

			var mysteryVisAttrib = true;
			var enabledVisAttrib = DecalDataModel.Enabled;

			instance.AssignAttribute("disable", !enabledVisAttrib);
			instance.AssignAttribute("visible", mysteryVisAttrib);
			return instance;
		}

		public void UpdateDecalLocation(ITransactionApi trans)
		{
			//Update the decal's transform
			InstanceTransform xform = BuildTransform();
			trans.SetInstanceTransform(InstanceName, xform);
			// Patterned attachments ignore the main instance transform, so their nested placement
			// is set again from LocalSpaceProjection.
			var onNested = attachedToTransforms.Where(e => e.IsOnPatternedPart);
			foreach (DecalPartAttachmentEntry att in onNested)
			{
				var nestedXform = new InstanceTransform { Transform = DecalDataModel.LocalSpaceProjection };
				trans.SetInstanceTransform(att.InstanceName, nestedXform);
			}
		}

		public void UpdateDecal(ITransactionApi trans)
		{
			//Update the decal's data if things like priority have changed
			Decal decal = CreateDecalInfo(DecalDataModel);

			// The same Decal data is applied to the main decal and to every per-element copy, so
			// priority, faces, bounds and references stay identical.
			trans.ModifyDecal(DecalName, decal);

			var onNested = attachedToTransforms.Where(e => e.IsOnPatternedPart);
			foreach (DecalPartAttachmentEntry att in onNested)
			{
				trans.ModifyDecal(string.Format("{0}_On_PatternElement_{1}", DecalName, att.PartInstance.Guid), decal);
			}

		}

		/// <summary>
		/// Places the main instance at the decal model's mesh world matrix; used both at creation
		/// and by UpdateDecalLocation.
		/// </summary>
		private InstanceTransform BuildTransform()
		{
			var transformX = new InstanceTransform();
			var matrix = DecalDataModel.GetMeshWorldMatrix();

			transformX.Transform = matrix;
			return transformX;
		}

		public void UpdateVisibility(ITransactionApi trans)
		{
			//Rebuild the decal instance with its current enabled state
			Instance decalInstance = BuildInstance();
			trans.ModifyInstance(InstanceName, decalInstance);
		}

		public void UpdateAttachments()
		{
			// Runs the diff in its own transaction, which ends when the using block disposes it.
			using (ITransactionApi trans = PushTransaction())
			{
				AttachToParts(trans);
			}
		}

		public void UpdateDecalVisibility()
		{
			UpdateAttachedDecalVisibility();
		}

		public override void Destroy(ITransactionApi trans)
		{
			//Detach from all
			foreach (DecalPartAttachmentEntry attach in attachedToTransforms)
			{
				// Every attachment is handed back to its part updater when one still exists;
				// patterned attachments also have their instance cleared and deleted here.
				IPartMapMultiLayerUpdater partInstanceUpdater = documentMapUpdater.FindPartMapUpdater(attach.PartInstance);
				if (partInstanceUpdater != null)
				{
					partInstanceUpdater.RemoveDecal(attach.InstanceName);
				}

				if (attach.IsOnPatternedPart)
				{
					var delInstance = new Instance();
					trans.ModifyInstance(attach.InstanceName, delInstance);
					trans.DeleteAttribute(attach.InstanceName, "material");
					trans.Delete(attach.InstanceName);
					trans.Delete(string.Format("{0}_On_PatternElement_{1}", DecalName, attach.PartInstance.Guid));
				}
			}
			// Clearing the list means later calls see no attachments.
			attachedToTransforms.Clear();

			var delXform = new Instance();
			// The main instance is replaced by an empty instance and its material attribute
			// removed before the projection shader, instance and decal are deleted.
			trans.ModifyInstance(InstanceName, delXform);
			trans.DeleteAttribute(InstanceName, "material");
			trans.Delete(CoordinateProjectionName);
			trans.Delete(InstanceName);
			trans.Delete(DecalName);
		}
	}
}
