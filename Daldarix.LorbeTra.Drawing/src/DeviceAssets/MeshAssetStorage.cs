/*
 * Caches one DirectX mesh per mesh asset Guid, building it lazily in AcquireDirectXMeshWrapper and
 * rebuilding it after the source wrapper reports an update. Each entry subscribes to its current
 * wrapper's AssetUpdated and AssetDisposed events. An update only marks the entry invalidated,
 * while a dispose disposes the DirectX mesh and removes the entry. Device loss, device disposal
 * and a VRAM clean that asks for mesh data flush every entry. IsDirectXMeshWrapperValid checks for
 * a current cached mesh without building one.
 */
using System;
using System.Collections.Generic;

using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Base.Diagnostics;

using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.DeviceAssets
{
	public class MeshAssetStorage : IMeshAssetStorage
	{
		/// <summary>
		/// Cache record keyed by assetGuid; invalidated is true from creation and after
		/// AssetUpdated, and goes false once directXMesh is rebuilt.
		/// </summary>
		public class MeshEntry
		{
			public IMeshWrapper currentMeshWrapper { get; set; }
			public DirectXMeshWrapper directXMesh { get; set; }
			public Guid assetGuid { get; set; } = Guid.Empty;
			public bool invalidated { get; set; }
		};

		readonly IDeviceContext deviceContext;
		readonly IDictionary<Guid, MeshEntry> meshStorage = new Dictionary<Guid, MeshEntry>();

		/// <summary>
		/// The device events drive the bulk flushes below, so cached DirectX meshes are disposed
		/// when the device is lost, disposed or cleaned.
		/// </summary>
		public MeshAssetStorage( IDeviceContext deviceContext ) {
			this.deviceContext = deviceContext;

			deviceContext.DeviceDisposingEvent += new EventHandler( deviceContext_DeviceDisposing );
			deviceContext.DeviceLostEvent += new EventHandler( deviceContext_DeviceLost );
			deviceContext.CleaningVram += new EventHandler<CleaningVramEventArgs>( deviceContext_CleaningVram );
		}

		/// <summary>
		/// Returns true only when an entry exists for the Guid, its DirectX mesh is built and it is
		/// not invalidated; nothing is built here.
		/// </summary>
		public bool IsDirectXMeshWrapperValid( IMeshWrapper mesh ) {
			if( mesh == null )
				return false;

			Guid freshGuid = mesh.Guid;
			MeshEntry currentEntry;
			if( meshStorage.TryGetValue( freshGuid, out currentEntry ) ) {
				if( currentEntry.directXMesh == null )
					return false;

				if( currentEntry.invalidated )
					return false;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Lookup is by Guid, so a different wrapper object with the same Guid reuses the cached
		/// entry instead of creating a second one.
		/// </summary>
		public DirectXMeshWrapper AcquireDirectXMeshWrapper( IMeshWrapper mesh ) {
			if( mesh == null )
				return null;

			if( mesh.HasMesh() == false )
				return null;

			Guid freshGuid = mesh.Guid;

			MeshEntry currentEntry;
			// A new entry starts invalidated so the build branch below runs on its first
			// acquisition.
			if( meshStorage.TryGetValue( freshGuid, out currentEntry ) == false ) {
				currentEntry = new MeshEntry();
				currentEntry.currentMeshWrapper = mesh;
				currentEntry.assetGuid = freshGuid;
				currentEntry.invalidated = true;
				AttachToMesh( currentEntry );
				meshStorage.Add( freshGuid, currentEntry );
			}

			// Reference comparison: a new wrapper instance with the same Guid takes over the
			// entry, and the handlers move with it so the entry tracks the wrapper now in use.
			if( currentEntry.currentMeshWrapper != mesh ) {
				DetachFromMesh( currentEntry );
				currentEntry.currentMeshWrapper = mesh;
				AttachToMesh( currentEntry );
			}
			// Rebuilds when invalidated or never built; the old DirectX mesh is disposed first so
			// its device memory is released before the replacement is created.
			if( currentEntry.invalidated || currentEntry.directXMesh == null ) {
				if( currentEntry.directXMesh != null ) {
					currentEntry.directXMesh.Dispose();
					currentEntry.directXMesh = null;
				}

				currentEntry.directXMesh = new DirectXMeshWrapper();
				currentEntry.directXMesh.InitializeFrom( mesh.Mesh, deviceContext );
				ConsoleOutput.Print( "MAS: Built DX Mesh (" + mesh.Mesh.Vertices.Count + " verts)." );
				currentEntry.invalidated = false;
			}

			return currentEntry.directXMesh;
		}

		/// <summary>
		/// Removing with a fresh delegate instance works because delegate equality compares target
		/// and method.
		/// </summary>
		void DetachFromMesh( MeshEntry entry ) {
			entry.currentMeshWrapper.AssetUpdated -= new EventHandler( currentMeshWrapper_AssetUpdated );
			entry.currentMeshWrapper.AssetDisposed -= new EventHandler( currentMeshWrapper_AssetDisposed );
		}

		void AttachToMesh( MeshEntry entry ) {
			entry.currentMeshWrapper.AssetUpdated += new EventHandler( currentMeshWrapper_AssetUpdated );
			entry.currentMeshWrapper.AssetDisposed += new EventHandler( currentMeshWrapper_AssetDisposed );
		}

		/// <summary>
		/// Unsubscribes every wrapper, disposes every built DirectX mesh and empties the cache, so
		/// the next acquire starts from a new entry.
		/// </summary>
		void FlushAllMeshes() {
			foreach( MeshEntry me in meshStorage.Values ) {
				DetachFromMesh( me );
				if( me.directXMesh != null ) {
					me.directXMesh.Dispose();
					me.directXMesh = null;
				}
			}

			meshStorage.Clear();
		}

		/// <summary>
		/// Disposes and removes a single entry; an unknown Guid does nothing.
		/// </summary>
		void FlushMesh( Guid guid ) {

			MeshEntry entry;
			if( meshStorage.TryGetValue( guid, out entry ) ) {

				if( entry.directXMesh != null ) {
					entry.directXMesh.Dispose();
					entry.directXMesh = null;
				}

				meshStorage.Remove( guid );
			}
		}

		void currentMeshWrapper_AssetDisposed( object sender, EventArgs e ) {
			// The cast is to the concrete MeshWrapper, so a sender of any other type is ignored.
			IMeshWrapper mW = ( sender as MeshWrapper );
			if( mW == null )
				return;

			FlushMesh( mW.Guid );
		}

		/// <summary>
		/// Only flags the entry; the rebuild waits for the next AcquireDirectXMeshWrapper call.
		/// </summary>
		void currentMeshWrapper_AssetUpdated( object sender, EventArgs e ) {
			IMeshWrapper mW = ( sender as MeshWrapper );
			if( mW == null )
				return;

			MeshEntry currentEntry;
			if( meshStorage.TryGetValue( mW.Guid, out currentEntry ) ) {
				currentEntry.invalidated = true;
				ConsoleOutput.Print( "MAS: Invalidated DX Mesh (" + currentEntry.currentMeshWrapper.Mesh.Vertices.Count + " verts)." );
			}
		}

		void deviceContext_DeviceLost( object sender, EventArgs e ) {
			FlushAllMeshes();
		}

		void deviceContext_DeviceDisposing( object sender, EventArgs e ) {
			FlushAllMeshes();
		}

		void deviceContext_CleaningVram( object sender, CleaningVramEventArgs e ) {
			// Mesh data is flushed only when the clean request asks for it.
			if( e.CleanMeshData ) {
				FlushAllMeshes();
			}
		}
	}
}
