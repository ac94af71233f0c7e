/*
 * Wraps one data-model node as a bindable tree item whose own child items live in an observable
 * collection. The node is attached once through DataModel; its property-change notifications are
 * then re-raised under the same names, and renames go through the name manager of the visible
 * viewport before being applied by the changer. Thumbnails are built asynchronously by a queue
 * shared with other items, so this item subscribes to the queue's completion and failure events
 * only while its own build is pending and matches results by Guid. NodeDeleted detaches the
 * settings handler and cascades down the child items.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Media;

	using Daldarix.Common.Base.Events;
	using Daldarix.Common.Base.Types;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.DataModel.DataModels.Interfaces;
	using Daldarix.Common.DataModel.Interfaces;
	using Daldarix.Common.DataModel.Manage;
	using Daldarix.Common.DataModel.ViewModels;
	using Daldarix.Common.Import.Utility;
	using Daldarix.Common.Interfaces;
	using Daldarix.Common.Interfaces.DataStore;
	using Daldarix.Common.Interfaces.Manipulate;
	using Daldarix.Common.Interfaces.System;
	using Daldarix.Common.Interfaces.Thumbnail;
	using Daldarix.ObjectPanarchy.Panarchy;
	using Daldarix.LorbeTra.Manipulate.Interfaces;

	[System.Reflection.Obfuscation(Exclude = true)]
	public class BaseDataModelViewModel<TNode> : DispatcherViewModel, IBaseDataModelViewModel where TNode : class, IBaseDataModel
	{
		protected readonly IUiChanger changer;
		protected readonly IUiPositionChanger positionChanger;
		protected readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
		protected readonly IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue;
		protected readonly IUserSettings userSettings;
		protected readonly IAnimationAssetAccessor animationAssetAccessor;
		protected readonly IDeveloperSettings developerSettings;
		protected readonly IComposerProductSettings composerProductSettings;
		private IBaseDataModel baseDataModel;

		/// <summary>
		/// Tracks whether the two queue handlers are attached, so that repeated rebuild requests
		/// never add duplicate handlers.
		/// </summary>
		private bool _isSubscribedForThumbnailEvent = false;

		protected readonly ObservableCollection<IBaseDataModelViewModel> children = new ObservableCollection<IBaseDataModelViewModel>();

		protected readonly ICurrentViewportContextProvider currentViewportContextProvider;

		/// <summary>
		/// Starts as a single space while AdditionalInfo2 starts empty.
		/// </summary>
		private string additionalInfo1 = " ";

		private string additionalInfo2 = "";

		private ImageSource thumbnail;

		private ModelTreeType modelTreeType;

		private bool isCurrent;

		public BaseDataModelViewModel(IUiChanger changer
			, IProjectPackageDataStoreProvider projectPackageDataStoreProvider
			, ICurrentViewportContextProvider currentViewportContextProvider
			, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue
			, IUserSettings userSettings
			, IUiPositionChanger positionChanger
			, IAnimationAssetAccessor animationAssetAccessor
			, IDeveloperSettings developerSettings
			, IComposerProductSettings composerProductSettings)
		{
			this.changer = changer;
			this.composerProductSettings = composerProductSettings;
			this.animationAssetAccessor = animationAssetAccessor;
			this.positionChanger = positionChanger;
			this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
			this.userSettings = userSettings;
			this.nodeThumbnailQueue = nodeThumbnailQueue;
			this.developerSettings = developerSettings;

			this.currentViewportContextProvider = currentViewportContextProvider;

			// Any settings change, whatever its name, makes bindings re-read ModelTreeType.
			this.userSettings.PropertyChanged += this.UserSettings_PropertyChanged;
			this.children.CollectionChanged += this.ChildrenChanged;
		}

		/// <summary>
		/// Empty hook that derived items override to react when child items are added or removed.
		/// </summary>
		protected virtual void ChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
		{

		}

		private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.RaisePropertyChanged(nameof(this.ModelTreeType));
		}

		/// <summary>
		/// Detaches only the settings handler here, then asks every child item to do the same, so a
		/// whole subtree is released in one call.
		/// </summary>
		public virtual void NodeDeleted()
		{
			this.userSettings.PropertyChanged -= this.UserSettings_PropertyChanged;
			if (this.Children != null)
			{
				foreach (var child in this.Children)
				{
					child.NodeDeleted();
				}
			}
		}

		private void NodeBaseNodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.RaisePropertyChanged(e.PropertyName);
		}

		public ICollection<IBaseDataModelViewModel> Children
		{
			get
			{
				return this.children;
			}
		}

		public IBaseDataModel BaseDataModel
		{
			get { return this.baseDataModel; }
		}

		/// <summary>
		/// Set-once: the first assignment stores the node and forwards its PropertyChanged events,
		/// while any later assignment throws, so the forwarding handler is attached at most once.
		/// </summary>
		public virtual TNode DataModel
		{
			get
			{
				return (TNode) this.baseDataModel;
			}
			set
			{
				this.VerifyAccess();
				if (this.baseDataModel != null)
				{
					throw new Exception("Can't change this");
				}
				this.baseDataModel = value;
				this.baseDataModel.PropertyChanged += this.NodeBaseNodePropertyChanged;
			}
		}

		public virtual string Name
		{
			get
			{
				this.VerifyAccess();
				return this.baseDataModel.Name;
			}
			// A name that fails the uniqueness check throws with a localized message instead of
			// silently keeping the old name.
			set
			{
				this.VerifyAccess();

				if (this.CheckName(value))
				{
					this.changer.ChangeProperty(this.BaseDataModel, "Name", value);
				}
				else
				{
					throw new Exception(Daldarix.LocalizationResources.NodePropertiesResources.NodePropertiesResource.CN_Already_Exists);
				}
			}
		}

		public string AdditionalInfo1
		{
			get
			{
				this.VerifyAccess();
				return this.additionalInfo1;
			}
			set
			{
				this.VerifyAccess();
				// Equal values return early, so no change notification is raised for them.
				if (this.additionalInfo1 == value)
				{
					return;
				}
				this.additionalInfo1 = value;
				this.RaiseThisPropertyChanged(nameof(this.AdditionalInfo1));
			}
		}

		public string AdditionalInfo2
		{
			get
			{
				this.VerifyAccess();
				return this.additionalInfo2;
			}
			set
			{
				this.VerifyAccess();
				if (this.additionalInfo2 == value)
				{
					return;
				}
				this.additionalInfo2 = value;
				this.RaiseThisPropertyChanged(nameof(this.AdditionalInfo2));
			}
		}

		/// <summary>
		/// These four flags are fixed defaults here: getters return constants and setters discard
		/// the value after the access check, leaving real behaviour to overrides.
		/// </summary>
		public virtual bool IsLocked
		{
			get
			{
				this.VerifyAccess();
				return false;
			}
			set
			{
				this.VerifyAccess();
			}
		}

		public virtual bool IsVisible
		{
			get
			{
				this.VerifyAccess();
				return true;
			}
			set
			{
				this.VerifyAccess();
			}
		}

		public virtual bool IsEnabled
		{
			get
			{
				this.VerifyAccess();
				return true;
			}
			set
			{
				this.VerifyAccess();
			}

		}

		public virtual bool IsAnimated
		{
			get
			{
				this.VerifyAccess();
				return false;
			}
			set
			{
				this.VerifyAccess();
			}
		}

		public bool ShowDeveloperItems => this.developerSettings.IsDeveloper;

		public ModelTreeType ModelTreeType
		{
			get
			{
				this.VerifyAccess();
				return this.modelTreeType;
			}
			// Unlike the text properties, this raises a notification even when the value is
			// unchanged.
			set
			{
				this.VerifyAccess();
				this.modelTreeType = value;
				this.RaiseThisPropertyChanged(nameof(this.ModelTreeType));
			}
		}

		public virtual ImageSource Thumbnail
		{
			get
			{
				this.VerifyAccess();
				// With live thumbnail updates switched off, the getter reports null even when an
				// image is stored.
				if (!this.userSettings.EnableLiveThumbnailUpdate)
				{
					return null;
				}
				return this.thumbnail;
			}
			set
			{
				this.VerifyAccess();
				this.thumbnail = value;
				this.RaiseThisPropertyChanged(nameof(this.Thumbnail));
			}
		}

		public bool IsCurrent
		{
			get
			{
				this.VerifyAccess();
				return this.isCurrent;
			}
			set
			{
				this.VerifyAccess();
				this.isCurrent = value;
				this.RaiseThisPropertyChanged(nameof(this.IsCurrent));
			}
		}

		/// <summary>
		/// Returns false when no visible viewport context exists, so renaming is refused without
		/// one; otherwise the name manager judges uniqueness for this node's runtime type, passing
		/// the node itself.
		/// </summary>
		private bool CheckName(string proposedName)
		{
			var context = this.currentViewportContextProvider.FindVisibleViewportViewContext();
			return context != null && context.Get<IObjectNameManager>().IsNamedObjectProjectUnique(this.DataModel.GetType(), proposedName, this.DataModel as BaseDataModel);
		}

		public void QueueRebuildThumbnail(bool force)
		{
			this.VerifyAccess();

			// Without force, an existing thumbnail is kept; because the getter returns null while
			// live updates are off, such calls still go on to queue a build.
			if (!force && this.Thumbnail != null)
			{
				return;
			}

			// Not yet queued: the old image is cleared, handlers are attached, then the node is
			// queued, so a completion raised for this node is already handled.
			if (!this.nodeThumbnailQueue.IsQueued(this.DataModel))
			{
				this.Thumbnail = null;
				try
				{
					this.nodeThumbnailQueue.ThumbnailBuildComplete += this.NodeThumbnailQueueThumbnailBuildComplete;
					this.nodeThumbnailQueue.ThumbnailBuildFailed += this.NodeThumbnailQueueThumbnailBuildFailed;
				}
				finally
				{
					this._isSubscribedForThumbnailEvent = true;
				}
				this.nodeThumbnailQueue.QueueThumbnail(this.DataModel);
			}
			else
			{
				// Already queued by another caller: only attach handlers if this item has none, so
				// it still receives the pending result.
				if (!this._isSubscribedForThumbnailEvent)
				{
					try
					{
						this.nodeThumbnailQueue.ThumbnailBuildComplete += this.NodeThumbnailQueueThumbnailBuildComplete;
						this.nodeThumbnailQueue.ThumbnailBuildFailed += this.NodeThumbnailQueueThumbnailBuildFailed;
					}
					finally
					{
						this._isSubscribedForThumbnailEvent = true;
					}
				}
			}
		}

		/// <summary>
		/// The queue is shared, so events for other nodes are ignored by comparing Guids; on
		/// failure the thumbnail stays null and both handlers are removed.
		/// </summary>
		private void NodeThumbnailQueueThumbnailBuildFailed(object sender, ItemEventArgs<IBaseDataModel> e)
		{
			if (e.Item.Guid == this.BaseDataModel.Guid)
			{
				try
				{
					this.nodeThumbnailQueue.ThumbnailBuildComplete -= this.NodeThumbnailQueueThumbnailBuildComplete;
					this.nodeThumbnailQueue.ThumbnailBuildFailed -= this.NodeThumbnailQueueThumbnailBuildFailed;
				}
				finally
				{
					this._isSubscribedForThumbnailEvent = false;
				}
			}
		}

		/// <summary>
		/// On completion for this node, the finished image is read from the project's thumbnail
		/// store and assigned, then both handlers are detached so the next rebuild request can
		/// subscribe again.
		/// </summary>
		private void NodeThumbnailQueueThumbnailBuildComplete(object sender, ItemEventArgs<IBaseDataModel> e)
		{
			if (e.Item.Guid == this.BaseDataModel.Guid)
			{
				var thumb = this.projectPackageDataStoreProvider.ProjectDataStore.ThumbnailStore.GetValue(e.Item);
				this.Thumbnail = thumb;
				try
				{
					this.nodeThumbnailQueue.ThumbnailBuildComplete -= this.NodeThumbnailQueueThumbnailBuildComplete;
					this.nodeThumbnailQueue.ThumbnailBuildFailed -= this.NodeThumbnailQueueThumbnailBuildFailed;
				}
				finally
				{
					this._isSubscribedForThumbnailEvent = false;
				}
			}
		}
	}
}
