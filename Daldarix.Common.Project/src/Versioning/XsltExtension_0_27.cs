/*
 * Runs as an XSLT extension object that reads transforms from an XML tree and writes rebuilt
 * Matrix and MeshOffset fragments back into it. The Store methods parse a matrix or mesh offset,
 * file it under the Guid attribute of the owning element, and either return the node unchanged or
 * replace it with identity or origin. The Resolve methods later read those dictionaries by joint
 * or model Guid and compose the stored values into new Position or MeshOffset elements. All
 * methods share the two dictionaries, so a Guid's Store call must run before any Resolve call that
 * looks it up. Otherwise the Resolve call falls back to identity.
 */
using Daldarix.Common.Asset;
using Daldarix.Common.Asset.Versioning;
using Daldarix.Common.Base.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.XPath;

namespace Daldarix.Common.Project.Versioning
{
    public class XsltExtension_0_27 : IVersionConverterXslExtension
    {
        public Uri XmlNamespace
        {
            get { return new Uri("bsxsl:XsltExtension_0_27"); }
        }

        /// <summary>
        /// Matrices keyed by the Guid of the element that owns each Matrix child. These are filled
        /// by StoreMatrix and StoreAndMakeIdentityMatrix and read for joint and model lookups.
        /// </summary>
        private Dictionary<Guid, Matrix34> storedMatrices = new Dictionary<Guid, Matrix34>();
        
        /// <summary>
        /// Mesh offsets keyed by owner Guid, filled only by StoreAndMakeOriginMeshOffset and read
        /// only by ResolveJointVariantMeshOffset.
        /// </summary>
        private Dictionary<Guid, Float3> meshOffsets = new Dictionary<Guid, Float3>();


        /// <summary>
        /// Expects the navigator on a Matrix element whose parent carries a Guid attribute. It
        /// records the matrix and returns the navigator repositioned on the parent's Matrix child,
        /// so the output keeps the original values.
        /// </summary>
        public XPathNavigator StoreMatrix(XPathNavigator nodePath)
        {
            Matrix34 matrix = ConvertToMatrix34(nodePath);

            nodePath.MoveToParent();
            // An absent or malformed Guid attribute makes the Guid constructor throw, which aborts
            // the call.
            Guid guid = new Guid(nodePath.GetAttribute("Guid", ""));

            nodePath.MoveToChild("Matrix", "");

            // A repeated Guid overwrites the earlier entry, so the last matrix stored for it wins.
            if (storedMatrices.ContainsKey(guid))
            {
                storedMatrices[guid] = matrix;
            }
            else
            {
                storedMatrices.Add(guid, matrix);
            }

            return nodePath;
        }

        /// <summary>
        /// Stores the matrix the same way as StoreMatrix, but hands back an identity Matrix, so the
        /// output drops the transform while keeping it for later Resolve calls.
        /// </summary>
        public XPathNavigator StoreAndMakeIdentityMatrix(XPathNavigator nodePath)
        {
            Matrix34 matrix = ConvertToMatrix34(nodePath);

            nodePath.MoveToParent();
            Guid guid = new Guid(nodePath.GetAttribute("Guid", ""));

            nodePath.MoveToChild("Matrix", "");

            if (storedMatrices.ContainsKey(guid))
            {
                storedMatrices[guid] = matrix;
            }
            else
            {
                storedMatrices.Add(guid, matrix);
            }

            return ConvertToXPathNavigator(Matrix34.Identity, "Matrix");
        }

        /// <summary>
        /// Expects a MeshOffset element with X, Y and Z attributes under a Guid-bearing parent. It
        /// stores the offset and replaces it with an origin offset.
        /// </summary>
        public XPathNavigator StoreAndMakeOriginMeshOffset(XPathNavigator nodePath)
        {
            Float3 offset = ConvertToFloat3(nodePath);

            nodePath.MoveToParent();
            Guid guid = new Guid(nodePath.GetAttribute("Guid", ""));

            nodePath.MoveToChild("MeshOffset", "");

            if (meshOffsets.ContainsKey(guid))
            {
                meshOffsets[guid] = offset;
            }
            else
            {
                meshOffsets.Add(guid, offset);
            }

            return ConvertToXPathNavigator(Float3.Origin, "MeshOffset");
        }

        /// <summary>
        /// The navigator's parent must have a JointGuid child whose text is a Guid. That parent is
        /// then the starting point for the base-node search.
        /// </summary>
        public XPathNavigator ResolveJointVariantMatrix(XPathNavigator nodePath)
        {
            nodePath.MoveToParent();
            nodePath.MoveToChild("JointGuid", "");
            Guid jointGuid = new Guid(nodePath.Value);
            nodePath.MoveToParent();

            // This call moves the shared navigator through ancestors and children, so its position
            // afterwards depends on how far the search went.
            Matrix34 baseTransform = FindInventoryModelMatrixFromJointVariant(nodePath);
            nodePath.MoveToParent();

            // If no matrix was stored for the joint, the result is plain identity and the
            // inventory model matrix is not applied.
            Matrix34 matrix = Matrix34.Identity;
            if (storedMatrices.ContainsKey(jointGuid))
            {
                // The joint's matrix is composed with the inventory model matrix.
                matrix = storedMatrices[jointGuid] * baseTransform;
            }

            // The result is written as a Position element with A to D rows, not as a Matrix
            // element.
            return ConvertToXPathNavigator(matrix, "Position");
        }

        /// <summary>
        /// Works like ResolveJointVariantMatrix but reads meshOffsets. It turns the stored offset
        /// into a translation matrix before composing it with the inventory model matrix, and emits
        /// a MeshOffset matrix.
        /// </summary>
        public XPathNavigator ResolveJointVariantMeshOffset(XPathNavigator nodePath)
        {
            nodePath.MoveToParent();
            nodePath.MoveToChild("JointGuid", "");
            Guid jointGuid = new Guid(nodePath.Value);
            nodePath.MoveToParent();

            Matrix34 baseTransform = FindInventoryModelMatrixFromJointVariant(nodePath);

            Matrix34 matrix = Matrix34.Identity;
            if (meshOffsets.ContainsKey(jointGuid))
            {
                matrix = Matrix34.Translation(meshOffsets[jointGuid]) * baseTransform;
            }

            return ConvertToXPathNavigator(matrix, "MeshOffset");
        }

        /// <summary>
        /// Expects the navigator on a matrix element whose parent also has RelativeTransform and
        /// PivotOffsetLocalSpace children. It composes the root matrix with the relative transform.
        /// </summary>
        public XPathNavigator ResolvePositionableOffsetMatrix(XPathNavigator nodePath)
        {
            Matrix34 root = ConvertToMatrix34(nodePath);
            nodePath.MoveToParent();

            nodePath.MoveToChild("RelativeTransform", "");
            Matrix34 offset = ConvertToMatrix34(nodePath);
            nodePath.MoveToParent();

            nodePath.MoveToChild("PivotOffsetLocalSpace", "");
            Float3 pivot = ConvertToFloat3(nodePath);

            // The rotation rows come from the product. The translation row is then replaced, so
            // the product's own translation is discarded.
            Matrix34 result = root * offset;
            result.d = result.Transform(pivot);//move the origin to the pivot;

            return ConvertToXPathNavigator(result, "Position");
        }

        public XPathNavigator ResolvePositionableOffset(XPathNavigator nodePath)
        {
            Float3 offset = ConvertToFloat3(nodePath);
            // The offset is negated before it becomes a translation, so an offset of (1, 2, 3)
            // yields a translation by (-1, -2, -3).
            return ConvertToXPathNavigator(Matrix34.Translation(-offset), "MeshOffset");
        }


        #region Versioning Utilities
        /// <summary>
        /// For deprecated versioning logic - support for JointVariant nodes with a BaseNode object.
        /// 
        /// The caller should store navigation when invoking this method and rely on that for subsequent processing
        /// </summary>
        /// <param name="nodePath"></param>
        /// <returns>The matrix of the inventory model corresponding to the joint variant</returns>
        Matrix34 FindInventoryModelMatrixFromJointVariant(XPathNavigator nodePath)
        {
            // The first two moves go from the joint variant's container to its grandparent, where
            // a BaseNode child is expected.
            nodePath.MoveToParent();

            // need to find the base node, typically one more level up
            nodePath.MoveToParent();
            nodePath.MoveToChild("BaseNode", "");
            // The navigator is never set to null, so the loop ends only through a return or the
            // break.
            while (nodePath != null)
            {
                // The test runs on the whole serialized subtree text, so a match anywhere inside
                // the current node counts. If the BaseNode move failed, the current node is the
                // ancestor itself.
                if (nodePath.OuterXml.Contains("ModelVariantNode"))
                {
                    nodePath.MoveToChild("ModelGuid", "");
                    Guid modelGuid = new Guid(nodePath.Value);
                    if (storedMatrices.ContainsKey(modelGuid))
                    {
                        return storedMatrices[modelGuid];
                    }

                    //If no matrix is stored for the model, assume identity transform for now
                    return Matrix34.Identity;
                }

                // Each step climbs two levels before retrying BaseNode. Reaching the root on
                // either move ends the search with identity.
                if (!nodePath.MoveToParent() || !nodePath.MoveToParent())
                {
                    break;
                }
                nodePath.MoveToChild("BaseNode", "");
            }

            //Base node was not found in any ancestor, just assume it's identity transform for now
            return Matrix34.Identity;
        }

        /// <summary>
        /// Emits rows a, b, c and d as child elements A, B, C and D of the named element, for
        /// example i = 2 writes row c as C. The invariant culture keeps a dot as the decimal
        /// separator whatever the thread culture is.
        /// </summary>
        XPathNavigator ConvertToXPathNavigator(Matrix34 matrix, string name)
        {
            var xml = $"<{name}>";
            for (int i = 0; i < 4; i++)
            {
                var v = default(Float3);

                if (i == 0)
                {
                    v = matrix.a;
                }
                else if (i == 1)
                {
                    v = matrix.b;
                }
                else if (i == 2)
                {
                    v = matrix.c;
                }
                else if (i == 3)
                {
                    v = matrix.d;
                }

                xml += $"<{(char)('A' + i)}";
                xml += $" X=\"{v.X.ToString(NumberFormatInfo.InvariantInfo)}\"";
                xml += $" Y=\"{v.Y.ToString(NumberFormatInfo.InvariantInfo)}\"";
                xml += $" Z=\"{v.Z.ToString(NumberFormatInfo.InvariantInfo)}\"";
                xml += "/>";
            }
            xml += $"</{name}>";

            return XPathHelpers.BuildNavigatorFromXmlString(xml);
        }

        XPathNavigator ConvertToXPathNavigator(Float3 f, string name)
        {
            // Writes a single empty element with the vector as X, Y and Z attributes, in invariant
            // culture.
            return XPathHelpers.BuildNavigatorFromXmlString($"<{name} " +
                $" X=\"{f.X.ToString(NumberFormatInfo.InvariantInfo)}\"" +
                $" Y=\"{f.Y.ToString(NumberFormatInfo.InvariantInfo)}\"" +
                $" Z=\"{f.Z.ToString(NumberFormatInfo.InvariantInfo)}\"" +
                $"/>");
        }

        /// <summary>
        /// Does not move the navigator. A missing or non-numeric attribute makes float.Parse throw.
        /// </summary>
        Float3 ConvertToFloat3(XPathNavigator nodePath)
        {
            return new Float3()
            {
                X = float.Parse(nodePath.GetAttribute("X", ""), NumberFormatInfo.InvariantInfo),
                Y = float.Parse(nodePath.GetAttribute("Y", ""), NumberFormatInfo.InvariantInfo),
                Z = float.Parse(nodePath.GetAttribute("Z", ""), NumberFormatInfo.InvariantInfo)
            };
        }

        /// <summary>
        /// Reads the first four child nodes by position, not by name, into rows a to d. It then
        /// returns to the parent, so callers can navigate on from the same element.
        /// </summary>
        private static Matrix34 ConvertToMatrix34(XPathNavigator matrixNodeTree)
        {
            Matrix34 matrix = new Matrix34();
            matrixNodeTree.MoveToFirstChild();
            matrix.a.X = float.Parse(matrixNodeTree.GetAttribute("X", ""), NumberFormatInfo.InvariantInfo);
            matrix.a.Y = float.Parse(matrixNodeTree.GetAttribute("Y", ""), NumberFormatInfo.InvariantInfo);
            matrix.a.Z = float.Parse(matrixNodeTree.GetAttribute("Z", ""), NumberFormatInfo.InvariantInfo);
            matrixNodeTree.MoveToNext(); //Float3 B
            matrix.b.X = float.Parse(matrixNodeTree.GetAttribute("X", ""), NumberFormatInfo.InvariantInfo);
            matrix.b.Y = float.Parse(matrixNodeTree.GetAttribute("Y", ""), NumberFormatInfo.InvariantInfo);
            matrix.b.Z = float.Parse(matrixNodeTree.GetAttribute("Z", ""), NumberFormatInfo.InvariantInfo);
            matrixNodeTree.MoveToNext();
            matrix.c.X = float.Parse(matrixNodeTree.GetAttribute("X", ""), NumberFormatInfo.InvariantInfo);
            matrix.c.Y = float.Parse(matrixNodeTree.GetAttribute("Y", ""), NumberFormatInfo.InvariantInfo);
            matrix.c.Z = float.Parse(matrixNodeTree.GetAttribute("Z", ""), NumberFormatInfo.InvariantInfo);
            matrixNodeTree.MoveToNext();
            matrix.d.X = float.Parse(matrixNodeTree.GetAttribute("X", ""), NumberFormatInfo.InvariantInfo);
            matrix.d.Y = float.Parse(matrixNodeTree.GetAttribute("Y", ""), NumberFormatInfo.InvariantInfo);
            matrix.d.Z = float.Parse(matrixNodeTree.GetAttribute("Z", ""), NumberFormatInfo.InvariantInfo);
            matrixNodeTree.MoveToParent();
            return matrix;
        }
        #endregion
    }
}
