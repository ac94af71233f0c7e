/*
 * Lets one process of the application pass a file-open request to another over a .NET Remoting IPC
 * channel. One process calls StartServer, which registers a named pipe channel and publishes
 * InstanceRemotingServerProxy as a singleton. Another process calls StartClient with the same
 * channel name to get a remote proxy, and the OpenFile methods forward requests through it. On the
 * serving side, the proxy reads the window stored in SingleInstanceContextHolder and runs the
 * request on that window's dispatcher.
 */
using System;
using System.Collections;
using System.Security.Principal;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Daldarix.Common.AppFramework;
using Daldarix.Common.Base;

namespace Daldarix.Rendering.ApplicationLayer
{
	/// <summary>
	/// singletone class to get current MainWindowController instance
	/// </summary>
	class SingleInstanceContextHolder
	{
		static IMainWindowController _mainWindow = null;
		public static IMainWindowController MainWindow
		{
			get
			{
				return _mainWindow;
			}

			set
			{
				// Once a non-null window is stored, later assignments are ignored, so the first
				// registered window stays in place.
				if (_mainWindow == null)
				{
					_mainWindow = value;
				}
			}
		}
	}

	class InstanceRemotingServerProxy : MarshalByRefObject
	{
		/// <summary>
		/// A null lease means remoting never disconnects the published singleton while the process
		/// runs.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			// obj never expired
			return null;
		}

		public void OpenCmdLineFileFromPlatform(string phId)
		{
			// The work runs on a new STA thread so the remote call returns at once.
			// Dispatcher.Invoke then blocks only this worker until the UI thread has done the
			// open. Every exception is swallowed, so the caller never learns of a failure.
			Thread thread = new Thread(
				delegate ()
				{
					try
					{
						// bring gui to front and process command line
						var mainWindow = SingleInstanceContextHolder.MainWindow as MainWindowController;
						// The `as` cast yields null if no window was stored or if it is another
						// IMainWindowController type; in either case the request is silently
						// dropped.
						if (mainWindow is object)
						{
							mainWindow.Dispatcher.Invoke(
								delegate ()
								{
									mainWindow.ProcessFileOpenFromPlatformPipe(phId);
								});
						}
					}
					catch (Exception)
					{
					}
				});

			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}

		public void OpenCmdLineFile(string filePath, bool showImportSettingsDialog, Uri customImportSettingsXml = null)
		{
            System.Threading.Thread thread = new System.Threading.Thread(
            delegate ()
            {
				try
				{
					// bring gui to front and process command line
					var mainWindow = SingleInstanceContextHolder.MainWindow as MainWindowController;
					if (mainWindow is object)
					{
						mainWindow.Dispatcher.Invoke(
							delegate ()
							{
								mainWindow.OpenFileFromNamedPipe(filePath, showImportSettingsDialog, customImportSettingsXml);
							});
						}				
				}
				catch (Exception)
				{
				}
            });

			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
		}
	}


	public class InstanceRemotingServer
	{
		IChannel ipcChannel;
		InstanceRemotingServerProxy proxy;

		public void StartServer(string channelName)
		{
			// Once a channel is assigned, repeated calls do nothing.
			if (ipcChannel == null)
			{
				try
				{
					const string URI = "InstanceRemotingServerProxy";

					// use IpcChannel to for inter-process communication
					// the pipe is only accessible to the user running this instance
					IDictionary properties = new Hashtable();
					properties["portName"] = channelName;
					properties["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;

					BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
					// The Low filter level limits which types the binary formatter will
					// deserialize from incoming calls.
					serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

					ipcChannel = new IpcServerChannel(properties, serverProvider);

					ChannelServices.RegisterChannel(ipcChannel, false);
					// Remoting creates and serves its own singleton for this URI on the first
					// call; the proxy field assigned below is not the object that clients reach.
					RemotingConfiguration.RegisterWellKnownServiceType(typeof(InstanceRemotingServerProxy), URI, WellKnownObjectMode.Singleton);

					// create proxy
					proxy = new InstanceRemotingServerProxy();
				}
				catch (Exception)
				{
				}
			}
		}

		public void StartClient(string channelName)
		{
			// check if channel is already open
			if (ipcChannel == null)
			{
				const string URI = "InstanceRemotingServerProxy";
				string remoteUri = "ipc://" + channelName + "/" + URI;

				// use IpcChannel to for inter-process communication
				ipcChannel = new IpcClientChannel();
				ChannelServices.RegisterChannel(ipcChannel, false);

				// get proxy
				proxy = (InstanceRemotingServerProxy)Activator.GetObject(typeof(InstanceRemotingServerProxy), remoteUri);
			}
		}

		public void OpenFileWithFirstInstance(string filePath, bool showImportSettingsDialog, Uri customImportSettingsXml = null)
		{
			// StartServer or StartClient must run first; after Stop this check throws again.
			if (ipcChannel == null)
			{
				throw new ApplicationException("Remoting Channel not initialized");
			}

			try
			{
				proxy.OpenCmdLineFile(filePath, showImportSettingsDialog, customImportSettingsXml);
			}
			catch (Exception exception)
			{
				throw new ApplicationException("Failed to send message to the first instance of the application. The first instance might have terminated.", exception);
			}
		}

		public void OpenFileFromPlatformWithFirstInstance(string phId)
		{
			if (ipcChannel == null)
			{
				throw new ApplicationException("Remoting Channel not initialized");
			}

			try
			{
				proxy.OpenCmdLineFileFromPlatform(phId);
			}
			catch (Exception exception)
			{
				throw new ApplicationException("Failed to send message to the first instance of the application. The first instance might have terminated.", exception);
			}
		}

		public void Stop()
		{
			if (ipcChannel != null)
			{
				// close channel
				ChannelServices.UnregisterChannel(ipcChannel);
				// Clearing the field lets a later Start call register a fresh channel; the proxy
				// field keeps its old value.
				ipcChannel = null;
			}
		}
	}
}
