/*
 * A Windows Forms window that shows a tree of hierarchical contexts on the left and the singletons
 * of the selected context on the right. When shown, it subscribes to the root's ContextsChanged
 * event and builds the tree; each later change rebuilds from the context that raised it. The map
 * keeps one tree node per context across rebuilds. Each TreeNode's Tag leads back to its Node, so
 * the selection handlers can fill the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Container;

namespace Daldarix.Common.AppFramework.Controls
{
    public class DebugContextForm : Form
    {
        /// <summary>
        /// Pairs a context with its tree node and parent Node; the tree node is labelled and
        /// expanded once, at construction.
        /// </summary>
        private class Node
        {
            private readonly TreeNode treeNode;
            private readonly IHierarchicalContext context;
            private readonly Node parent;

            public Node(IHierarchicalContext context, Node parent)
            {
                this.context = context;
                this.treeNode = new TreeNode(this.GetText());
                this.treeNode.Tag = this;
                this.treeNode.Expand();
                this.parent = parent;
            }

            /// <summary>
            /// Type name followed by the hash code in hexadecimal, so a context of a type named
            /// Root with hash 255 reads Root[FF].
            /// </summary>
            private string GetText()
            {
                // ReSharper disable once UseStringInterpolation
                return string.Format("{0}[{1:X}]", this.context.GetType().Name, this.context.GetHashCode());
            }

            public TreeNode TreeNode
            {
                get { return this.treeNode; }
            }

            public IHierarchicalContext Context
            {
                get { return this.context; }
            }

            public Node Parent
            {
                get { return this.parent; }
            }
        }

        private readonly IHierarchicalContext rootContext;

        /// <summary>
        /// Entries are only added, never removed, so a context seen once keeps its tree node for
        /// the life of the form.
        /// </summary>
        private Dictionary<IHierarchicalContext, Node> map = new Dictionary<IHierarchicalContext, Node>();
        private System.ComponentModel.IContainer components;
        private SplitContainer splitContainer1;
        private TreeView treeView;
        private ListView listView;
        private System.Windows.Forms.ColumnHeader cName;
        private System.Windows.Forms.ColumnHeader cHash;
        private System.Windows.Forms.ColumnHeader cImpl;
        private System.Windows.Forms.ColumnHeader cFullImpl;

        public DebugContextForm(IHierarchicalContext rootContext)
        {
            this.rootContext = rootContext;
            this.InitializeComponent();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (this.rootContext != null)
            {
                this.rootContext.ContextsChanged += this.events_ContextsChanged;
            }
            this.UpdateTree(this.rootContext);
            this.treeView.ExpandAll();
        }
        
        /// <summary>
        /// The sender must be an IHierarchicalContext; it is passed with no parent Node and the
        /// top-level nodes, so a sender not yet in the map becomes a new root in the tree.
        /// </summary>
        private void events_ContextsChanged(object sender, EventArgs e)
        {
            IHierarchicalContext hc = (IHierarchicalContext) sender;
            this.UpdateTree(hc);
        }
        
        private void UpdateTree(IHierarchicalContext hc)
        {
            this.UpdateChildren(hc, null, this.treeView.Nodes);
        }

        /// <summary>
        /// Reuses the node when the context is already mapped, otherwise adds a new one to nodes,
        /// then recurses into every child; known nodes are still walked so newly added descendants
        /// appear. The context must implement IHierarchicalContextDebugInterface, or the cast
        /// throws.
        /// </summary>
        private void UpdateChildren(IHierarchicalContext hc, Node p, TreeNodeCollection nodes)
        {
            Node node;
            if (!this.map.TryGetValue(hc, out node))
            {
                node = new Node(hc, p);
                nodes.Add(node.TreeNode);
                this.map[hc] = node;
            }
            foreach (IHierarchicalContext hierarchicalContext in ((IHierarchicalContextDebugInterface) hc).Children())
            {
                this.UpdateChildren(hierarchicalContext, node, node.TreeNode.Nodes);
            }
        }

        /// <summary>
        /// The context must implement IContextDebugInterface, or the cast throws. A null value
        /// would throw on GetHashCode.
        /// </summary>
        private void UpdateListView(Node node)
        {
            IContextDebugInterface debugContext = (IContextDebugInterface) node.Context;
            this.listView.Items.Clear();
            foreach (KeyValuePair<Type, object> singleton in debugContext.GetSingletons())
            {
                // The first column holds the key type's name; the other three describe the
                // singleton instance: its hash in decimal, then its runtime type's short and full
                // names.
                ListViewItem listViewItem = new ListViewItem(singleton.Key.Name);
                this.listView.Items.Add(listViewItem);
                listViewItem.SubItems.Add(singleton.Value.GetHashCode().ToString());
                listViewItem.SubItems.Add(singleton.Value.GetType().Name);
                listViewItem.SubItems.Add(singleton.Value.GetType().FullName);
            }
            // Rows are sorted by the first column, ascending, only after the list is filled.
            this.listView.Sorting = SortOrder.Ascending;
            this.listView.Sort();
        }

        /// <summary>
        /// Kept alongside AfterSelect because clicking the already selected node raises no
        /// AfterSelect, so this handler refreshes the list in that case.
        /// </summary>
        private void treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            Node node = (Node) e.Node.Tag;
            this.UpdateListView(node);
        }


        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            Node node = (Node) e.Node.Tag;
            this.UpdateListView(node);
        }

        protected override void Dispose(bool disposing)
        {
            // Removes the handler added in OnShown so the root context stops calling into this
            // form once it is disposed.
            if (disposing && this.rootContext != null)
                this.rootContext.ContextsChanged -= this.events_ContextsChanged;
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView = new System.Windows.Forms.TreeView();
            this.listView = new System.Windows.Forms.ListView();
            this.cName = new System.Windows.Forms.ColumnHeader();
            this.cHash = new System.Windows.Forms.ColumnHeader();
            this.cImpl = new System.Windows.Forms.ColumnHeader();
            this.cFullImpl = new System.Windows.Forms.ColumnHeader();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.listView);
            this.splitContainer1.Size = new System.Drawing.Size(1018, 264);
            this.splitContainer1.SplitterDistance = 339;
            this.splitContainer1.TabIndex = 0;
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.FullRowSelect = true;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.ShowNodeToolTips = true;
            this.treeView.Size = new System.Drawing.Size(339, 264);
            this.treeView.TabIndex = 0;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeView_NodeMouseClick);
            // 
            // listView
            // 
            this.listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.listView.AllowColumnReorder = true;
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.cName,
            this.cHash,
            this.cImpl,
            this.cFullImpl});
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FullRowSelect = true;
            this.listView.HideSelection = false;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.Name = "listView";
            this.listView.ShowItemToolTips = true;
            this.listView.Size = new System.Drawing.Size(675, 264);
            this.listView.TabIndex = 0;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            // 
            // cName
            // 
            this.cName.Text = "Class";
            this.cName.Width = 123;
            // 
            // cHash
            // 
            this.cHash.Text = "Hash";
            this.cHash.Width = 76;
            // 
            // cImpl
            // 
            this.cImpl.Text = "Implementation";
            this.cImpl.Width = 108;
            // 
            // cFullImpl
            // 
            this.cFullImpl.Text = "Impl fullname";
            this.cFullImpl.Width = 356;
            // 
            // DebugContextForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1018, 264);
            this.Controls.Add(this.splitContainer1);
            this.Name = "DebugContextForm";
            this.Text = "DebugContextForm";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
