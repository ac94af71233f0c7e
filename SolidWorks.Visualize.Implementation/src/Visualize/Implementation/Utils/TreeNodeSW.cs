/*
 * Builds an in-memory tree over SolidWorks objects (features, components, documents, bodies),
 * recording each one's type label, name, owning document title and visibility when the node is
 * created. The constructor adds each node to its parent's Children and copies the hidden state
 * down from the parent, so parents must be built before their children. Hidden flags are snapshots
 * and do not follow later changes. The path properties walk up the Parent chain through
 * GetAncestors and join non-blank names with "/". FullComponentPath also drops ancestors whose
 * type is listed in SwHelpers.TypesToCheck.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace SolidWorks.Visualize.Implementation.Utils
{
    public class TreeNodeSW
    {
        public object SolidWorksObject { get; private set; }
        public string Name { get; private set; }
        public string ModelDocName { get; private set; }
        public string NodeType { get; private set; }
        public TreeNodeSW Parent { get; private set; }
        public List<TreeNodeSW> Children { get; private set; }
        public bool IsHidden { get; private set; }
        public bool ParentHidden { get; private set; }
        public bool HasComponentOverride { get; set; } = false;

        /// <summary>
        /// ParentHidden reads the parent's flags, which were set when the parent was built, so the
        /// value carries down the whole chain. A parent hidden after this node is created is not
        /// reflected here.
        /// </summary>
        public TreeNodeSW(object swObject, TreeNodeSW parent = null)
        {
            SolidWorksObject = swObject;
            Parent = parent;
            Children = new List<TreeNodeSW>();

            // Add this node to the parent's children list if parent exists
            parent?.Children.Add(this);

            // Determine type and name with a switch statement
            SetTypeNameAndHidden(swObject);

            // Cascade the hidden state from the parent chain
            ParentHidden = parent != null && (parent.IsHidden || parent.ParentHidden);
        }

        /// <summary>
        /// C# pattern matching takes the first case that matches, so an object matching several of
        /// these types gets the earlier case's fields.
        /// </summary>
        private void SetTypeNameAndHidden(object obj)
        {
            switch (obj)
            {
                case Feature feature:
                    NodeType = feature.GetTypeName2();
                    Name = feature.Name;
                    ModelDocName = string.Empty;
                    IsHidden = feature.Visible == 1;
                    break;

                case Component2 comp:
                    NodeType = "Component2";
                    // Name is the PartialName taken from Name2 through HierarchicalName, not Name2
                    // as it stands.
                    Name = new Daldarix.Exchange.Common.Types.HierarchicalName(comp.Name2).PartialName;
                    ModelDoc2 compdoc = comp.GetModelDoc2();
                    // When GetModelDoc2 returns null, ModelDocName becomes empty instead of null.
                    ModelDocName = compdoc?.GetTitle() ?? string.Empty;
                    IsHidden = comp.IsHidden(false);
                    break;

                case ModelDoc2 modelDoc:
                    // Specific handling for ModelDoc2 subtypes
                    NodeType = modelDoc switch
                    {
                        AssemblyDoc => "AssemblyDoc",
                        PartDoc => "PartDoc",
                        _ => "ModelDoc2",
                    };
                    Name = modelDoc.GetTitle();
                    ModelDocName = modelDoc.GetTitle();
                    IsHidden = !modelDoc.Visible;
                    break;

                case Body2 body:
                    NodeType = "Body2";
                    Name = body.Name;
                    ModelDocName = string.Empty;
                    IsHidden = !body.Visible;
                    break;

                // An unrecognized object gets a null Name and keeps IsHidden false. Ancestors skip
                // it, but its own FullPath ends in "/" after a non-empty ancestor path, or is null
                // if the ancestor path is empty.
                default:
                    Name = null;
                    NodeType = "Unknown";
                    ModelDocName = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Yields lazily from the nearest parent up to the root and leaves out this node itself.
        /// </summary>
        public IEnumerable<TreeNodeSW> GetAncestors()
        {
            var current = Parent;
            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }

        /// <summary>
        /// Ancestors arrive nearest first, so Insert(0) puts them root first. For example, root
        /// "Asm" then "Sub" gives "Asm/Sub". Blank names are skipped, so no empty segments appear.
        /// </summary>
        private string AncestorPath
        {
            get
            {
                List<string> pathParts = new List<string>();

                foreach (var ancestor in GetAncestors())
                {
                    if (!string.IsNullOrWhiteSpace(ancestor.Name))
                    {
                        pathParts.Insert(0, ancestor.Name);
                    }
                }

                return string.Join("/", pathParts);
            }
        }
        /// <summary>
        /// Same walk as AncestorPath, but also leaves out ancestors whose NodeType is in
        /// SwHelpers.TypesToCheck.
        /// </summary>
        private string ComponentAncestorPath
        {
            get
            {
                List<string> pathParts = new List<string>();

                foreach (var ancestor in GetAncestors())
                {
                    if (!string.IsNullOrWhiteSpace(ancestor.Name) && !SwHelpers.TypesToCheck.Contains(ancestor.NodeType))
                    {
                        pathParts.Insert(0, ancestor.Name);
                    }
                }

                return string.Join("/", pathParts);
            }
        }
        /// <summary>
        /// For example, "Asm/Sub" plus Name "Body1" gives "Asm/Sub/Body1". A root node returns only
        /// its Name.
        /// </summary>
        public string FullPath
        {
            get
            {
                string path = AncestorPath;

                if (!string.IsNullOrEmpty(path))
                    path += "/" + Name; // `Name` is this node's name
                else
                    path = Name;

                return path;
            }
        }

        /// <summary>
        /// Built like FullPath, but from the filtered component ancestor path.
        /// </summary>
        public string FullComponentPath
        {
            get
            {
                string path = ComponentAncestorPath;

                if (!string.IsNullOrEmpty(path))
                    path += "/" + Name; // `Name` is this node's name
                else
                    path = Name;

                return path;
            }
        }

        public override string ToString()
        {
            return $"{Name} ({NodeType}, Children: {Children.Count})";
        }
    }
}
