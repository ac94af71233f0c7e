/*
 * Covers the Look2 material path: templated material data is written by
 * Look2MaterialXmlSerializer, read back through the deserializer and factory, and converted by
 * Look2MaterialConverter into GenericMaterialData. Values live in a tree of Look2AttributeData
 * nodes that hold Look2ValueData entries, whose named parameters carry text, and FindValue reaches
 * one entry by names from the root. Later tests build such trees by hand to probe missing,
 * unparsable and comma-culture input, and the last one drives Look2ValueParameterResolver
 * directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.Exchange.Scene.Types.Materials.Look2;
using Daldarix.ImportExport.Look2MaterialUtility;
using Xunit;

namespace Daldarix.Tests.MaterialConversion
{
	public class Look2MaterialConversionTests
	{
		/// <summary>
		/// Names are followed downward from the root attribute, for example "look", "Material",
		/// "DiffuseColor".
		/// </summary>
		private static Look2ValueData FindValue(Look2AttributeData root, params string[] path)
		{
			return Look2ValuePathResolver.GetValueData(root, path);
		}

		[Fact]
		public void Look2MaterialSavedWithTheSerializerReadsBackAndConvertsToAGenericMaterial()
		{
			// Starting from the template means the tree already holds every value the serializer
			// maps; the next lines give a few of them distinctive values.
			Look2MaterialData look = Look2MaterialDataFactory.CreateTemplatedMaterialData();
			look.Name = "Brass";
			look.DiffuseColor.DefaultValue = new Float4(0.5f, 0.25f, 1f, 1f);
			look.Transparency.DefaultValue = 0.3f;
			look.DiffuseTextureData.TileS = 2;
			look.DiffuseTextureData.TileT = 3;
			look.DiffuseTextureData.AddressU = TextureData.AddressType.Clamp;

			// A GUID in the name keeps parallel runs from sharing a file, and finally deletes the
			// file whether or not an assertion fails.
			string file = Path.Combine(Path.GetTempPath(), "look2-" + Guid.NewGuid().ToString("N") + ".look2");
			try
			{
				using (FileStream stream = File.Create(file))
				{
					Look2MaterialXmlSerializer.SerializeMaterial(stream, look);
				}

				// The root XML element is an Attribute named "look", the same name as the root
				// node of the tree.
				XElement root = XDocument.Load(file).Root;
				Assert.Equal("Attribute", root.Name.LocalName);
				Assert.Equal("look", (string)root.Attribute("name"));

				Look2MaterialData reloaded;
				using (FileStream stream = File.OpenRead(file))
				{
					// Reading takes two steps: the deserializer yields a tree, and the factory
					// builds typed material data from its root attribute.
					reloaded = Look2MaterialDataFactory.CreateMaterialData(Look2MaterialXmlDeserializer.DeserializeMaterial(stream).RootAttribute);
				}

				// The file keeps colours gamma-encoded (exponent 2.2); reading applies 1/2.2.
				Look2ValueData diffuse = FindValue(reloaded.RootAttribute, "look", "Material", "DiffuseColor");
				// The stored text is 0.5^2.2, about 0.218, and is parsed with the invariant
				// culture because the file uses a decimal point.
				Assert.Equal(Math.Pow(0.5, 2.2), double.Parse(diffuse.ValueParameters["valueX"].Current, System.Globalization.CultureInfo.InvariantCulture), 4);
				Assert.Equal("Brass", reloaded.Name);
				Assert.Equal(0.5f, reloaded.DiffuseColor.DefaultValue.X, 4);
				Assert.Equal(0.25f, reloaded.DiffuseColor.DefaultValue.Y, 4);
				// TileS and TileT share one Scale value and keep their own components.
				Assert.Equal(2f, reloaded.DiffuseTextureData.TileS);
				Assert.Equal(3f, reloaded.DiffuseTextureData.TileT);
				Assert.Equal(TextureData.AddressType.Clamp, reloaded.DiffuseTextureData.AddressU);
				// Only AddressU was set, so AddressV stays Wrap; FlipSourceVCoordinates reads back
				// true even though this test never set it.
				Assert.Equal(TextureData.AddressType.Wrap, reloaded.DiffuseTextureData.AddressV);
				Assert.True(reloaded.DiffuseTextureData.FlipSourceVCoordinates);

				GenericMaterialData generic = Look2MaterialConverter.ConvertToGenericMaterialData(reloaded);

				// The generic material takes the file's colour as it stands, without the gamma step.
				Assert.Equal((float)Math.Pow(0.5, 2.2), generic.DiffuseColor.DefaultValue.X, 4);
				Assert.Equal((float)Math.Pow(0.25, 2.2), generic.DiffuseColor.DefaultValue.Y, 4);
				Assert.Equal(1f, generic.DiffuseColor.DefaultValue.W);
				Assert.Equal(0.3f, generic.Transparency.DefaultValue, 4);
				// The generic material holds the very same texture object, so a change made
				// through either material reaches both.
				Assert.Same(reloaded.DiffuseTextureData, generic.DiffuseTextureData);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void SerializingAMaterialWhoseTreeLacksAMappedValueThrows()
		{
			Look2MaterialData look = Look2MaterialDataFactory.CreateTemplatedMaterialData();
			// Removing the whole BlendAttributes subtree leaves its IsActive value without a
			// source in the tree.
			Look2AttributeData blend = look.RootAttribute.Attributes.Single(attribute => attribute.Name == "BlendAttributes");
			look.RootAttribute.Attributes.Remove(blend);

			ApplicationException error = Assert.Throws<ApplicationException>(() => Look2MaterialXmlSerializer.SerializeMaterial(new MemoryStream(), look));
			// The message names the missing value by its path, with the names joined by '|'.
			Assert.Contains("look|BlendAttributes|IsActive", error.Message);
		}

		[Fact]
		public void ConversionToGenericKeepsDefaultsForValuesTheFileLacksOrCannotParse()
		{
			// Minimal tree: a root "look" with one "Material" attribute that holds only a
			// Transparency value whose text is not a number, and no DiffuseColor at all.
			Look2AttributeData material = new Look2AttributeData { Name = "Material" };
			Look2ValueData transparency = new Look2ValueData { Name = "Transparency" };
			transparency.ValueParameters.Add("value", new Look2ValueParameters { Current = "not a number" });
			material.Values.Add(transparency);
			Look2AttributeData root = new Look2AttributeData { Name = "look" };
			root.Attributes.Add(material);

			GenericMaterialData generic = Look2MaterialConverter.ConvertToGenericMaterialData(new Look2MaterialData { RootAttribute = root });

			// A missing colour value reads as opaque black; an unparsable value leaves the default.
			Assert.Equal(new Float4(0, 0, 0, 1), generic.DiffuseColor.DefaultValue);
			Assert.Equal(0f, generic.Transparency.DefaultValue);
		}

		[Fact]
		public void ConversionToGenericReadsInvariantNumbersUnderACommaCulture()
		{
			Look2AttributeData material = new Look2AttributeData { Name = "Material" };
			Look2ValueData diffuse = new Look2ValueData { Name = "DiffuseColor" };
			// The texts use a decimal point, which de-DE would read differently if they were
			// parsed with the current culture.
			diffuse.ValueParameters.Add("valueX", new Look2ValueParameters { Current = "0.9" });
			diffuse.ValueParameters.Add("valueY", new Look2ValueParameters { Current = "0.5" });
			// Only X, Y and Z are given; the expected alpha of 1 shows that W defaults to opaque.
			diffuse.ValueParameters.Add("valueZ", new Look2ValueParameters { Current = "1" });
			material.Values.Add(diffuse);
			Look2ValueData transparency = new Look2ValueData { Name = "Transparency" };
			transparency.ValueParameters.Add("value", new Look2ValueParameters { Current = "0.15" });
			material.Values.Add(transparency);
			Look2AttributeData root = new Look2AttributeData { Name = "look" };
			root.Attributes.Add(material);

			GenericMaterialData generic;
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// The culture is switched inside try and restored in finally, so it does not leak
				// to other tests even if the conversion throws.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				generic = Look2MaterialConverter.ConvertToGenericMaterialData(new Look2MaterialData { RootAttribute = root });
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			Assert.Equal(new Float4(0.9f, 0.5f, 1f, 1f), generic.DiffuseColor.DefaultValue);
			Assert.Equal(0.15f, generic.Transparency.DefaultValue);
		}

		[Fact]
		public void ParameterResolverReadsMissingParametersAsDefaultsAndWritesInvariantText()
		{
			Look2ValueData value = new Look2ValueData { Name = "Scale" };

			// With no parameters at all, a Float2 reads as zero and a bool as false instead of
			// failing.
			Assert.Equal(new Float2(0, 0), Look2ValueParameterResolver.GetValue(typeof(Float2), value));
			Assert.Equal(false, Look2ValueParameterResolver.GetValue(typeof(bool), value));

			// A Float2 is written as two parameters, valueX and valueY, in invariant text: "1.5"
			// and "-2".
			Look2ValueParameterResolver.SetValue(new Float2(1.5f, -2f), value);
			Assert.Equal("1.5", value.ValueParameters["valueX"].Current);
			Assert.Equal("-2", value.ValueParameters["valueY"].Current);

			value.ValueParameters.Add("value", new Look2ValueParameters { Current = "1" });
			// Scalar types use the single "value" parameter, and "1" reads as true.
			Assert.Equal(true, Look2ValueParameterResolver.GetValue(typeof(bool), value));
			value.ValueParameters["value"].Current = "src_alpha";
			// The text "src_alpha" matches the enum member Src_Alpha, so names are compared
			// without regard to case.
			Assert.Equal(Look2BlendModes.Src_Alpha, Look2ValueParameterResolver.GetValue(typeof(Look2BlendModes), value));
			// A type the resolver does not handle raises NotSupportedException.
			Assert.Throws<NotSupportedException>(() => Look2ValueParameterResolver.GetValue(typeof(Uri), value));
		}
	}
}
