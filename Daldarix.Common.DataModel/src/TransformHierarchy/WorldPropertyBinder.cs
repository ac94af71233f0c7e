/*
 * Two watchers turn property changes on a data model and the models it inherits from into a few
 * coarse events. Each constructor walks upward from a leaf model, adds every model it reaches to a
 * list with the leaf first, and subscribes one handler to each model's PropertyChanged. The
 * handlers map property names to events such as VisibilityResolvedChanged, OpacityResolvedChanged
 * or PositionChanged. When a parent link changes anywhere in the chain, the whole chain is
 * unsubscribed and rebuilt from the stored leaf, so the watched models follow the new hierarchy.
 * Dispose removes every subscription.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Daldarix.Common.DataModel.TransformHierarchy
{
    /// <summary>
    /// Watches a part instance, its part-instance ancestors, the leaf's Model and the leaf's
    /// Material, and raises events when any of them changes visibility or opacity.
    /// </summary>
    public class PartVisibilityWatcher:
        IDisposable
    {
        public event EventHandler VisibilityResolvedChanged;
        /// <summary>
        /// Public so other code can also raise the event on this watcher's behalf; the sender is
        /// always this watcher, not the model that changed.
        /// </summary>
        public void InvokeVisibilityResolvedChanged()
        {
            this.VisibilityResolvedChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler OpacityResolvedChanged;
        public void InvokeOpacityResolvedChanged()
        {
            this.OpacityResolvedChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Holds the leaf at index 0 and then each ancestor in Parent order; the handlers read
        /// index 0 to rebuild the chain.
        /// </summary>
        private List<IBaseDataModel> watchStack = new List<IBaseDataModel>();
        /// <summary>
        /// Only the leaf's Model and Material are watched; ancestors' models and materials are not
        /// subscribed.
        /// </summary>
        private IModelInstanceDataModel watchModel = null;
        private IInventoryMaterialDataModel watchMaterial = null;

        public PartVisibilityWatcher(IPartInstanceDataModel positionableDataModel)
        {
            this.HookTransformChain(positionableDataModel);
        }

        private void HookMaterial(IPartInstanceDataModel leaf)
        {
            // A null leaf or Material leaves watchMaterial as it was, so any earlier subscription
            // must be removed before this is called.
            var material = leaf?.Material;
            if (material != null)
            {
                this.watchMaterial = material;
                this.watchMaterial.PropertyChanged += MaterialOnPropertyChanged;
            }
        }

        private void HookTransformChain(IPartInstanceDataModel leaf)        
        {
            // The leaf must not be null, because its Model is read before the null-checked loop
            // below.
            this.watchModel = leaf.Model;
            if (this.watchModel != null)
            {
                this.watchModel.PropertyChanged += WatchModelOnPropertyChanged;
            }
            this.HookMaterial(leaf);
            var cur = leaf;
            while (cur != null)
            {
                this.watchStack.Add(cur);
                cur.PropertyChanged += this.DataModel_PropertyChanged;
                // The walk stops at the first Parent that is not a part instance, so such a parent
                // is neither listed nor subscribed.
                cur = cur.Parent as IPartInstanceDataModel;
            }
        }

        private void WatchModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are compared as plain strings from nameof, so the model's own "Active" and
            // "Opacity" properties match here.
            if (e.PropertyName == nameof(IPartInstanceDataModel.Active))
            {
                this.InvokeVisibilityResolvedChanged();
            }
            else if (e.PropertyName == nameof(IPartInstanceDataModel.Opacity))
            {
                this.InvokeOpacityResolvedChanged();
            }
        }

        private void MaterialOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A "Material" change on the material object itself is also treated as an opacity
            // change.
            if (e.PropertyName == nameof(IPartInstanceDataModel.Material)
                || e.PropertyName == nameof(IInventoryMaterialDataModel.Textures)
                || e.PropertyName == nameof(IInventoryMaterialDataModel.TextureOperationsList)
                )
            {
                this.InvokeOpacityResolvedChanged();
            }
        }

        private void UnhookMaterial()
        {
            if (this.watchMaterial != null)
            {
                this.watchMaterial.PropertyChanged -= MaterialOnPropertyChanged;
                this.watchMaterial = null;
            }
        }

        private void UnhookTransformChain()
        {
            if (this.watchModel != null)
            {
                this.watchModel.PropertyChanged -= WatchModelOnPropertyChanged;
                this.watchModel = null;
            }
            this.UnhookMaterial();

            foreach (var i in this.watchStack)
            {
                i.PropertyChanged -= this.DataModel_PropertyChanged;
            }
            this.watchStack.Clear();
        }

        /// <summary>
        /// Every model in the chain shares this handler, so a change on any ancestor lands here
        /// just as one on the leaf does.
        /// </summary>
        private void DataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is IPartInstanceDataModel model)
            {
                if (e.PropertyName == nameof(IPartInstanceDataModel.Visible)
                    || e.PropertyName == nameof(IPartInstanceDataModel.Enabled)
                    || e.PropertyName == nameof(IPartInstanceDataModel.ShowInEnvironmentPassesOnly)
                    )
                {
                    this.InvokeVisibilityResolvedChanged();
                }
                else if (e.PropertyName == nameof(IPartInstanceDataModel.Opacity))
                {
                    this.InvokeOpacityResolvedChanged();
                }
                else if (e.PropertyName == nameof(IPartInstanceDataModel.Material))
                {
                    // Even when an ancestor's Material changes, the material that gets re-hooked
                    // is always the leaf's.
                    var leaf = this.watchStack[0] as IPartInstanceDataModel;
                    this.UnhookMaterial();
                    this.HookMaterial(leaf);
                    this.InvokeOpacityResolvedChanged();
                }
                else if (e.PropertyName == nameof(IPositionableDataModel.Parent))
                {
                    // The leaf is read before unhooking because UnhookTransformChain clears
                    // watchStack.
                    var leaf = this.watchStack[0] as IPartInstanceDataModel;
                    // Unhooking first stops the rebuilt chain from subscribing models twice; the
                    // rebuild also re-subscribes the leaf's Model and Material.
                    this.UnhookTransformChain();
                    this.HookTransformChain(leaf);
                    this.InvokeVisibilityResolvedChanged();
                    this.InvokeOpacityResolvedChanged();
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Set once on the first Dispose, so later calls do nothing.
        /// </summary>
        private bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    this.UnhookTransformChain();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }

    /// <summary>
    /// Watches a world-positionable model and every model its world transform depends on, and
    /// raises PositionChanged when any of them moves or is re-parented.
    /// </summary>
    public class PositionWatcher:
        IDisposable
    {
        /// <summary>
        /// Returns the leaf the watcher was built for, or null once Dispose has cleared the list.
        /// </summary>
        public IWorldPositionableDataModel WatchedModel => this.watchStack.FirstOrDefault();

        public event EventHandler PositionChanged;
        public void InvokePositionChanged()
        {
            this.PositionChanged?.Invoke(this, EventArgs.Empty);
        }

        private List<IWorldPositionableDataModel> watchStack = new List<IWorldPositionableDataModel>();

        public PositionWatcher(IWorldPositionableDataModel positionableDataModel)
        {
            this.HookTransformChain(positionableDataModel);
        }

        private void HookTransformChain(IWorldPositionableDataModel leaf)        
        {
            var cur = leaf;
            while(cur != null)
            {
                this.watchStack.Add(cur);
                cur.PropertyChanged += this.positionable_PropertyChanged;
                // For example, a root part P whose Model is M gives the chain P, M, followed by
                // whatever FindTransformParentOf returns for M.
                cur = this.FindTransformParentOf(cur);
            }
        }

        private void UnhookTransformChain()
        {
            foreach (var i in this.watchStack)
            {
                i.PropertyChanged -= this.positionable_PropertyChanged;
            }
            this.watchStack.Clear();
        }

        /// <summary>
        /// The checks run in this order: a part instance with no Parent continues to its Model, a
        /// decal with a Part continues to that Part, any other positionable continues to its
        /// Parent, and anything else ends the walk with null.
        /// </summary>
        private IWorldPositionableDataModel FindTransformParentOf(IWorldPositionableDataModel cur)
        {
            if (cur is IPartInstanceDataModel &&
                (cur as IPartInstanceDataModel).Parent == null)
            {
                return (cur as IPartInstanceDataModel).Model;
            }
            else if (cur is IDecalDataModel &&
                (cur as IDecalDataModel).Part != null)
            {
                return (cur as IDecalDataModel).Part;
            }
            else if (cur is IPositionableDataModel)
            {
                return (cur as IPositionableDataModel).Parent;
            }
            return null;
        }

        private void positionable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // MeshOffset counts as a move because it is part of the world matrices of parts and
            // models.
            if (e.PropertyName == nameof(IPositionableDataModel.Position)
                || e.PropertyName == nameof(IPositionableDataModel.MeshOffset))
            {
                this.InvokePositionChanged();
            }
            else if (e.PropertyName == nameof(IPositionableDataModel.Parent)
                || e.PropertyName == nameof(IDecalDataModel.Part))
            {
                // The leaf is taken before the list is cleared, and the chain is rebuilt from it
                // because a Parent or Part change on any link can change every link above it.
                var leaf = this.watchStack[0];
                this.UnhookTransformChain();
                this.HookTransformChain(leaf);
                this.InvokePositionChanged();
            }
        }

        #region IDisposable Support
        private bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Only explicit disposal unsubscribes; with disposing false, only the flag is
                    // set.
                    this.UnhookTransformChain();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }

}
