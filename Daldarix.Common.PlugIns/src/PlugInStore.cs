/*
 * Discovers plugin assemblies in a directory tree and loads each one, either in a separate host
 * process reached over WCF or through a wrapper created in a temporary AppDomain. Before loading,
 * it reads each assembly's attributes in a reflection-only load to decide whether to skip it, run
 * it remotely, or first set environment variables, a DLL directory, the working directory or run
 * prerequisite checks. Every loaded or failed assembly is added to one shared static list, which
 * GetLoadedPlugins filters by base type and GetFirst uses to create instances. FindPlugIns clears
 * that list and the path-to-wrapper cache and rescans only when the directory changes. A faulted
 * remote host is recovered by killing its process, loading the assembly remotely again and
 * returning the same type's new service address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Diagnostics;
using System.ServiceModel;
using Microsoft.Win32;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.PlugIns.Remote;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Util;

namespace Daldarix.Common.PlugIns
{
	public static class PlugInStore
	{
		private static readonly ILog Log = LogManager.GetLogger();

		/// <summary>
		/// Holds every assembly found, in discovery order, including failed loads that were added
		/// with no types, so those add nothing to lookups. Because GetFirst walks this list in
		/// order, the scan order decides which implementation wins.
		/// </summary>
		private static readonly List<PlugInAssemblyInfo> PlugInAssemblyInfoList = new List<PlugInAssemblyInfo>();

		/// <summary>
		/// Keyed by the exact path string, so CreateInstanceFromAssembly loads each assembly into
		/// the current domain only once; FindPlugIns clears it together with the list.
		/// </summary>
		private static readonly Dictionary<string, PlugInAssemblyWrapper> AssemblyPathToPlugInAssemblyWrapperDictionary = new Dictionary<string, PlugInAssemblyWrapper>();
		/// <summary>
		/// Directory of the last rebuild; FindPlugIns compares it to the requested directory
		/// without regard to case.
		/// </summary>
		private static string currentPluginsDirectory;
		/// <summary>
		/// When set, RegisterPlugInFile skips any assembly carrying
		/// IgnoreForOfflineRendererAttribute before any remote or local loading is attempted.
		/// </summary>
		public static bool IgnoreNonOfflineRendererPlugins { get; set; }
		
		public static IEnumerable<PlugInToken> FindPlugIns(Type baseType, string pluginsDirectory)
		{
			// A rebuild happens on the first call, or when a non-null directory differs ignoring
			// case. For example, a first call with C:\P rebuilds, a second with c:\p reuses the
			// list, and a third with null also reuses it.
			if (string.IsNullOrEmpty(currentPluginsDirectory) || (pluginsDirectory != null && currentPluginsDirectory.ToLowerInvariant() != pluginsDirectory.ToLowerInvariant()))
			{
				// When the first call passes null, the current directory is recorded, but
				// Rebuild(null) scans nothing, so the list stays empty until a call names a
				// different directory.
				currentPluginsDirectory = pluginsDirectory ?? Directory.GetCurrentDirectory();

				PlugInAssemblyInfoList.Clear();
				AssemblyPathToPlugInAssemblyWrapperDictionary.Clear();
				Rebuild(pluginsDirectory);
			}
			return GetLoadedPlugins(baseType);
		}

		/// <summary>
		/// Builds a new list on each call. IsAssignableFrom admits subclasses and implementers.
		/// Remote entries are typed as RemoteImporterProxy, so they match only base types that the
		/// proxy itself satisfies.
		/// </summary>
		public static IEnumerable<PlugInToken> GetLoadedPlugins(Type baseType)
		{
			var list = new List<PlugInToken>();
			foreach (PlugInAssemblyInfo assemblyInfo in PlugInAssemblyInfoList)
			{
				foreach (PlugInTypeInfo typeInfo in assemblyInfo.GetPluginTypeInfoList())
				{
					if (baseType.IsAssignableFrom(typeInfo.Type))
					{
						list.Add(new PlugInToken(assemblyInfo, typeInfo));
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Registers one file outside the directory scan and does not clear the list first, so
		/// loading the same path twice adds a second entry. The temporary domain is unloaded
		/// whether registration succeeds, fails or throws.
		/// </summary>
		public static bool LoadSinglePlugin(string path, bool forceLoadLocallly, Type lookupType = null)
		{
			AppDomain appDomain = BuildAppDomainForPlugInDiscovery();
			bool result;
			try
			{
				result = RegisterPlugInFile(appDomain, path, forceLoadLocallly, lookupType);
			}
			finally
			{
				AppDomain.Unload(appDomain);
			}
			return result;
		}
		
		/// <summary>
		/// Passes null as the directory, so it uses whatever list the last scan produced, or
		/// triggers a first scan of nothing. A token whose instance is null, or whose creation
		/// throws, is logged and the next token is tried.
		/// </summary>
		public static T GetFirst<T>()
		{
			Type requestedType = typeof(T);
			foreach (PlugInToken token in FindPlugIns(requestedType, null))
			{
				try
				{
					T t = token.CreateInstance<T>();
					if (!typeof(T).IsValueType && t != null)
					{
						Log.InfoFormat("Created type from plugin: {0}", token.Type.FullName);
						return t;
					}
				}
				catch (Exception e)
				{
					var tmpEx = e;
					// Walks inner exceptions when the caught exception is an invocation or
					// type-initializer wrapper, so the warning carries the underlying message
					// while the debug log keeps the full exception.
					while (tmpEx.InnerException != null && (e is TargetInvocationException || e is TypeInitializationException))
					{
						tmpEx = tmpEx.InnerException;
					}

					Log.WarnFormat("Couldn't initialize plugin type: {0}: {1}", token.Type.FullName, tmpEx.Message);
					Log.Debug("Trace: ", e);
				}
			}
			Log.WarnFormat("Couldn't create a pluggable type: {0}", requestedType.FullName);
			// Reached when no token produced a usable instance; for reference types this returns
			// null.
			return default;
		}

		public static bool Available<T>()
		{
			// Triggers the same lazy scan as FindPlugIns, and counts an assembly only if it has a
			// matching type.
			return FindPlugIns(typeof(T), null).Any<PlugInToken>();
		}
		
		/// <summary>
		/// Matches service addresses by Uri equality and takes the first matching assembly and
		/// type. The old entry is removed before the restart so that only the re-registered one
		/// remains. Every path that fails to find a restored type ends in the exception below,
		/// including the case where no assembly matches at all.
		/// </summary>
		public static Uri RecoverRemotePlugin(Uri faultedServiceAddr)
		{
			Log.Debug("Trying to recover Remote plugin type from " + faultedServiceAddr);
			
			var pluginAssembliesWithFaultedService = PlugInAssemblyInfoList.Where(ass => ass.GetPluginTypeInfoList().Any(typ => typ.RemoteServiceUri == faultedServiceAddr)).ToList();
			var pluginTypesWithFaultedService = pluginAssembliesWithFaultedService.SelectMany(ass => ass.GetPluginTypeInfoList()).Where(typ => typ.RemoteServiceUri == faultedServiceAddr).ToList();

			var pluginAssemblyToReload = pluginAssembliesWithFaultedService.FirstOrDefault();
			var typeToReload = pluginTypesWithFaultedService.FirstOrDefault();

			if (pluginAssemblyToReload != null && typeToReload != null)
			{
				Log.Debug("Recovering Plugin from path " + pluginAssemblyToReload.Path);
				PlugInAssemblyInfoList.Remove(pluginAssemblyToReload);
				try
				{
					// The PID was stored when the host was started. If the host has already
					// exited, the lookup throws and the catch only logs it.
					var pluginProc = Process.GetProcessById(pluginAssemblyToReload.PluginHostPID);
					Log.Debug("Killing PID=" + pluginProc.Id);
					pluginProc.Kill();
				}
				catch (Exception) // no biggie if this doesnt exist
				{
					Log.Debug("Process not found, apparently it terminated abnormally.");
				}
				
				// reload plugin
				if (LoadRemotePlugin(pluginAssemblyToReload.Path, pluginAssemblyToReload.RemoteStartupInfo))
				{
					// see if we can restore the same type
					var restoredType = PlugInAssemblyInfoList.SelectMany(asse => asse.GetPluginTypeInfoList()).Where(typ => typ.Type == typeToReload.Type && typ.FriendlyName == typeToReload.FriendlyName).ToList().FirstOrDefault();
					if (restoredType != null)
					{
						return restoredType.RemoteServiceUri; 
					}
				}
			}
			
			Log.Error("Remote Plugin could not be recovered! If this error happens repeatedly, consider disabling the Remote Plugin System.");
			throw new Exception("Could not recover from remote Plugin failure. Try restarting Daldarix.");
		}

		public static void DeletePluginHostLogfiles()
		{
			// Passes LogManager a name pattern built from the entry executable's file name without
			// extension, followed by the plugin-host suffix.
			LogManager.DeleteLogfilesForApp(Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + " - PluginHost(.*)");
		}
		
		internal static TInterface CreateInstanceFromAssembly<TInterface>(string assemblyPath, Type type)
		{
			// Loads into the current AppDomain through the path cache, not into a discovery
			// domain, and looks up the type name with ignoreCase set to true.
			return (TInterface)ResolveAssembly(assemblyPath).CreateInstance(type.FullName, true, BindingFlags.CreateInstance, null, null, null, null);
		}
	
		internal static TInterface CreateProxyInstance<TInterface>(PlugInTypeInfo typeInfo)
		{
			// Only remote importer entries can be proxied; any other type stored with a service
			// address ends in NotSupportedException.
			if (typeof(RemoteImporterProxy).IsAssignableFrom(typeInfo.Type))
			{
				return (TInterface)(object)new RemoteImporterProxy(typeInfo.RemoteServiceUri); 
			}
			
			throw new NotSupportedException("No known Remote Proxy exists for Type " + typeInfo.Type);
		}
		
		#region Rebuild

		/// <summary>
		/// Two passes over the whole tree. The first registers every .bplugin file. The second
		/// registers, only in folders without any .bplugin file, a DLL named after the folder. For
		/// example, a folder Foo.plugin gives GetFileNameWithoutExtension "Foo", so
		/// Foo.plugin\Foo.dll is loaded.
		/// </summary>
		private static void Rebuild(string pluginsDirectory)
		{
			RebuildTwoStages(pluginsDirectory, false);
			RebuildTwoStages(pluginsDirectory, true);
		}

		private static void RebuildTwoStages(string pluginsDirectory, bool isSecondStage)
		{
			// A null or empty path ends the recursion, which is why a null directory from
			// FindPlugIns scans nothing.
			if (string.IsNullOrEmpty(pluginsDirectory))
			{
				return;
			}

			pluginsDirectory = Path.GetFullPath(pluginsDirectory);
			AppDomain appDomain = BuildAppDomainForPlugInDiscovery();
			// The working directory is switched to the plugin folder while its files load, and
			// restored in the finally block even when loading throws.
			string previousDirectory = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(pluginsDirectory);

			var dir = new DirectoryInfo(pluginsDirectory);
			try
			{
				// Each directory, in each pass, gets its own temporary domain, which is unloaded
				// before the subfolders are visited.
				FileSystemInfo[] files = dir.GetFiles("*.bplugin");
				int bpluginCount = 0;
				for (int i = 0; i < files.Length; i++)
				{
					FileInfo fileInfo = (FileInfo)files[i];
					// The first pass registers and counts; the second pass only counts, so its
					// fallback DLL runs only in folders that have no .bplugin files.
					if (!isSecondStage)
					{
						RegisterPlugInFile(appDomain, fileInfo.FullName, false);
					}
					bpluginCount++;
				}
				if (isSecondStage && bpluginCount == 0)
				{
					var dllName = Path.GetFileNameWithoutExtension(pluginsDirectory);
					dllName = Path.Combine(pluginsDirectory, dllName + ".dll");
					if (File.Exists(dllName))
					{
						RegisterPlugInFile(appDomain,dllName,false);
					}
				}
			}
			finally
			{
				AppDomain.Unload(appDomain);
				Directory.SetCurrentDirectory(previousDirectory);
			}
			// Recursion runs after the finally block, so each subfolder scan starts with the
			// working directory restored. Only child folders whose names end in ".plugin" or ".x"
			// are visited, matched case-sensitively.
			DirectoryInfo[] dirs = dir.GetDirectories("*.*");
			DirectoryInfo[] pluginDirs = dirs.Where(d => d.Name.EndsWith(".plugin") || d.Name.EndsWith(".x")).ToArray();
			for (int j = 0; j < pluginDirs.Length; j++)
			{
				DirectoryInfo pluginDir = pluginDirs[j];
				RebuildTwoStages(pluginDir.FullName, isSecondStage);
			}
		}
		#endregion

		#region Misc
		
		/// <summary>
		/// Loads a path once and returns the cached wrapper's assembly on later calls.
		/// </summary>
		private static Assembly ResolveAssembly(string assemblyPath)
		{
			if (AssemblyPathToPlugInAssemblyWrapperDictionary.ContainsKey(assemblyPath))
			{
				return AssemblyPathToPlugInAssemblyWrapperDictionary[assemblyPath].Assembly;
			}
			var plugInAssemblyWrapper = new PlugInAssemblyWrapper();
			plugInAssemblyWrapper.LoadAssembly(assemblyPath, null);
			AssemblyPathToPlugInAssemblyWrapperDictionary.Add(assemblyPath, plugInAssemblyWrapper);
			return plugInAssemblyWrapper.Assembly;
		}

		/// <summary>
		/// First tries a domain rooted at the application base. If loading this assembly there
		/// throws FileNotFoundException, it retries with this assembly's own folder as the base, so
		/// the wrapper type can be created inside the domain.
		/// </summary>
		private static AppDomain BuildAppDomainForPlugInDiscovery()
		{
			var evidence = new Evidence(AppDomain.CurrentDomain.Evidence);
			string fullName = Assembly.GetExecutingAssembly().FullName;
			if (string.IsNullOrEmpty(fullName))
			{
				throw new ApplicationException("Unexpected null assembly name");
			}
			if (BuildAppDomainAndLoadAssembly(evidence, new AppDomainSetup
			{
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory
			}, fullName, out AppDomain domain))
			{
				return domain;
			}
			var applicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			BuildAppDomainAndLoadAssembly(evidence, new AppDomainSetup
			{
				ApplicationBase = applicationBase
			}, fullName, out domain);
			return domain;
		}

		/// <summary>
		/// Returns true with a domain that already holds the named assembly. On
		/// FileNotFoundException it unloads the partly built domain and reports false.
		/// </summary>
		private static bool BuildAppDomainAndLoadAssembly(Evidence evidence, AppDomainSetup ads, string assemblyName, out AppDomain domain)
		{
			AppDomain created = null;
			try
			{
				// The GUID suffix keeps the names of several temporary domains distinct.
				created = AppDomain.CreateDomain("TempDom" + Guid.NewGuid(), evidence, ads);
				created.Load(assemblyName);
				domain = created;
				return true;
			}
			catch (FileNotFoundException)
			{
				if (created != null)
				{
					AppDomain.Unload(created);
				}
			}
			domain = null;
			return false;
		}
		
		/// <summary>
		/// Steps run in this order: the offline-renderer skip check, a remote attempt unless forced
		/// local, the attribute-driven environment setup, then local loading through a wrapper in
		/// the given domain. It returns true for a remote or local success and false for a skip or
		/// a failure.
		/// </summary>
		private static bool RegisterPlugInFile(AppDomain domain, string pluginPath, bool forceLoadLocally, Type lookupType = null) // lookupType can be used to look for a particular plugin type
		{
			Log.DebugFormat("Found Plugin: {0}...", pluginPath);
			string fullName = Assembly.GetExecutingAssembly().FullName;
			if (string.IsNullOrEmpty(fullName))
			{
				throw new ApplicationException("Unexpected null assembly name");
			}
			if (IgnoreNonOfflineRendererPlugins)
			{
				if (CheckShouldPluginBeIgnoredForOfflineRenderer(AppDomain.CurrentDomain, pluginPath))
				{
					Log.Debug("Skipping plugin as it's not considered relevant for offline rendering.");
					return false;
				}
			}
			
			// Stays a placeholder in the failure log when loading throws before the wrapper
			// reports a version.
			var version = "?????";
			bool hasSucceeded = false;
			string currentDirectory = Directory.GetCurrentDirectory();
			try
			{
				// A remote load that returns false falls through to local loading of the same
				// file.
				if (!forceLoadLocally)
				{
					// first,  scan plugin for rempote definition and stuff. If it is remote, load remote plugin proxy instead.
					var remoteStartupInfo = CheckIsRemotePlugin(AppDomain.CurrentDomain, pluginPath);
					if (remoteStartupInfo != null)
					{
						Log.Debug("Is remote Plugin.");
						var loadedPlugin = LoadRemotePlugin(pluginPath, remoteStartupInfo);
						if (loadedPlugin)
						{
							return true; // no need for local loading of the plugin
						}
					}
				}
				Log.Debug("Loading Plugin locally.");
				
				// if locally, set default env var prerequisites
				SetPrerequisitesFromPluginAttributes(AppDomain.CurrentDomain, pluginPath);
				
				// The wrapper is created inside the temporary domain from the executing assembly's
				// full name. Its Type objects are stored in PlugInTypeInfo, which GetLoadedPlugins
				// later tests.
				var proxy = (PlugInAssemblyWrapper)domain.CreateInstance(fullName, typeof(PlugInAssemblyWrapper).ToString(), false, BindingFlags.CreateInstance, null, new object[0], null, null).Unwrap();
				proxy.LoadAssembly(pluginPath, lookupType);
				version = proxy.Version.ToString();
				Log.InfoFormat("Loaded Plugin: {0} (version {1})", Path.GetFileName(pluginPath), version);
				// Local entries carry no startup info and PID -1, so RecoverRemotePlugin never
				// matches them by service address.
				var pluginInfo = new PlugInAssemblyInfo(pluginPath, version, true, null, -1); // PID=-1, we didnt spawn a process
				
				foreach (Type plugInType in proxy.GetPlugInTypes())
				{
					Log.InfoFormat("\t{0}: \"{1}\"", plugInType.FullName, proxy.GetPlugInTypeFriendlyName(plugInType));
					pluginInfo.AddPluginTypeInfo(new PlugInTypeInfo(plugInType, proxy.GetPlugInTypeFriendlyName(plugInType), proxy.GetPlugInTypeVersion(plugInType), null));
				}
				PlugInAssemblyInfoList.Add(pluginInfo);
				hasSucceeded = true;
				return true;
			}
			catch (Exception ex)
			{
				Log.Warn(ex.Message);
				Log.WarnFormat("Plugin failed: {0} (version {1})", Path.GetFileName(pluginPath), version);
				// Failed files are still recorded, with the success flag false. hasSucceeded is
				// set only just before the successful return, so this returns false.
				PlugInAssemblyInfoList.Add(new PlugInAssemblyInfo(pluginPath, version, false, null, -1));
				return hasSucceeded;
			}
			finally
			{
				// Also undoes any working-directory change made by a DllResolve attribute during
				// setup.
				Directory.SetCurrentDirectory(currentDirectory);
			}
		}
		
		/// <summary>
		/// Probes install folders under Program Files for each listed version, newest first, then
		/// registry install paths in the same order. The out value is always the first, newest
		/// entry, used only in an error message. The result is null when neither probe finds
		/// anything.
		/// </summary>
		private static string GuessMayaBinPath(out string latestVersion)
		{
			string[] knownVersions = {"2024", "2023", "2022", "2021", "2020", "2019", "2018", "2017", "2016", "2015", "2014", "2013", "2012", "2011", "2010", "2009", "2008"};
			latestVersion = knownVersions[0];

			var programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

			var knownMayaBinDirs = knownVersions
				.Select(version => Path.Combine(programFilesDir, @"Autodesk\Maya" + version + @"\bin"));

			// FirstOrDefault with Directory.Exists returns the newest version folder that exists.
			var mayaDirExists = knownMayaBinDirs.FirstOrDefault(Directory.Exists);
			if (!string.IsNullOrEmpty(mayaDirExists))
				return mayaDirExists;
			
			// dirty hack
			var knownMayaBinDirsReg = knownVersions
				.Select(version => string.Format(@"SOFTWARE\Autodesk\Maya\{0}\Setup\InstallPath", version));

			RegistryKey localMachine = Registry.LocalMachine;
			foreach (string regPath in knownMayaBinDirsReg)
			{
				RegistryKey rk = localMachine.OpenSubKey(regPath);
				if (rk != null)
				{
					try
					{
						// A missing value moves on to the next version, and the loop stops at the
						// first value found.
						var val = rk.GetValue("MAYA_INSTALL_LOCATION");

						if (val ==  null)
							continue;

						// "bin" is appended with no separator, so a value of C:\X\ gives C:\X\bin.
						mayaDirExists = val + @"bin";
						break;
					}
					catch (Exception)
					{

					}
				}
			}

			return mayaDirExists;
		}

		/// <summary>
		/// Reads the plugin's assembly attributes without executing it, then applies them in order:
		/// environment variables, DLL directory, working directory, prerequisite check. Errors
		/// while reading or applying attributes are only logged. The prerequisite check runs
		/// outside the try, so its exceptions reach RegisterPlugInFile and mark the plugin as
		/// failed.
		/// </summary>
		private static void SetPrerequisitesFromPluginAttributes(AppDomain domain,string pluginPath)
		{
			IList<CustomAttributeData> customAttributes = new List<CustomAttributeData>();
			try
			{
				// The resolver lets dependencies of the plugin be found during the reflection-only
				// load; the finally block detaches it.
				domain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);
				
				var newAssemb = Assembly.ReflectionOnlyLoadFrom(pluginPath);
				customAttributes = CustomAttributeData.GetCustomAttributes(newAssemb);

				
				// The first two constructor arguments are taken as name and value. Pairs where
				// either is not a string are skipped, and the value has %THISPLUGINDIR% and
				// environment variables expanded.
				foreach (CustomAttributeData attribute in GetCustomAttributes<SetEnvBeforeLoadingAttribute>(customAttributes))
				{
					var envName = attribute.ConstructorArguments[0].Value as string;
					var envValue = attribute.ConstructorArguments[1].Value as string;
					
					if (envName != null && envValue != null)
					{
						Environment.SetEnvironmentVariable(envName, ExpandPluginPath(pluginPath, envValue));
					}
				}

				var dllDirAttrib = GetFirstAttributeConstructor<SetDllDirectoryAttribute>(customAttributes);
				if (dllDirAttrib != null)
				{
					NativeMethods.SetDllDir(null);
					NativeMethods.SetDllDir(ExpandPluginPath(pluginPath, dllDirAttrib.Directory));
				}

				var dllResAttrib = GetFirstAttributeConstructor<DllResolveAttribute>(customAttributes);
				if (dllResAttrib != null)
				{
					var newDir = OnDoDllResolve(dllResAttrib.PluginIdentifier);
					// RegisterPlugInFile restores the previous working directory when loading
					// ends.
					Directory.SetCurrentDirectory(newDir);
				}
	
			}
			catch (Exception e)
			{
				Log.Warn("Could not scan plugin for PATH attributes!");
				Log.Debug("Stack trace:", e);
			}
			finally
			{
				domain.ReflectionOnlyAssemblyResolve -= CurrentDomain_ReflectionOnlyAssemblyResolve;
			}
			
			// Attributes are compared by type full name. If reading failed before
			// CustomAttributeData was filled, the list is empty and no check runs.
			var stuffthatneedstobeChecked = customAttributes.Where(a => a.Constructor.ReflectedType != null).FirstOrDefault(a =>
				a.Constructor.ReflectedType.FullName == typeof(OnAssemblyLoadPrerequisitesAttribute).FullName);
			
			if (stuffthatneedstobeChecked != null)
			{
				var customAttributeTypedArguments = stuffthatneedstobeChecked.ConstructorArguments;
				
				List<object> argValueList = new List<object>();
				
				// Argument values are unpacked by the attribute's own helper, then the real
				// attribute is built through the constructor whose parameter types match the
				// recorded argument types.
				OnAssemblyLoadPrerequisitesAttribute.PrepareAttributes( customAttributeTypedArguments, ref argValueList);
				
				var onAssemblyLoadPrerequisitesAttr = (OnAssemblyLoadPrerequisitesAttribute)typeof(OnAssemblyLoadPrerequisitesAttribute)
					.GetConstructor(customAttributeTypedArguments.Select(attr => attr.ArgumentType).ToArray()).Invoke(argValueList.ToArray());

				CheckAssemblyLoadPrerequisites(onAssemblyLoadPrerequisitesAttr.PluginIdentifier,
					onAssemblyLoadPrerequisitesAttr.Args);
			}
		}

		/// <summary>
		/// Splits PATH on semicolons and picks the first entry that contains the identifier's
		/// product word and ends in "bin". The first case falls back to the folder-guessing helper;
		/// the other case throws when nothing matches. Unknown identifiers throw
		/// NotImplementedException, which is logged by the caller.
		/// </summary>
		private static string OnDoDllResolve(string pluginIdentifier)
		{
			var paths = (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(new char[]
			{
				';'
			}, StringSplitOptions.RemoveEmptyEntries);

			switch (pluginIdentifier)
			{
				case "Maya":
					// EndsWith is case-sensitive, so an entry ending in "\Bin" or "bin\" is not
					// matched.
					string mayaDir = paths.FirstOrDefault(x => x.Contains("Maya") && x.EndsWith("bin"));
					if (mayaDir == null)
					{
						//good old maya try filessytem
						mayaDir = GuessMayaBinPath(out var mayaLatestVersion);
						if (mayaDir == null)
						{
							throw new ApplicationException("Couldn't find Maya. A valid installation of Maya " + mayaLatestVersion + " or lower is required.");
						}
					}
					return mayaDir;
				case "Alias":
					var aliasDir = paths.FirstOrDefault(x => x.Contains("Alias") && x.EndsWith("bin"));

					if (aliasDir == null)
					{
						throw new ApplicationException("Couldn't find Alias. A valid installation of Alias 2023.0 or lower is required.");
					}
					return aliasDir;
				default:
					throw new NotImplementedException("Couldn't find dependent files to load the plugin");
			}
		}

		/// <summary>
		/// Any identifier without a case throws, so an unlisted identifier fails the plugin load.
		/// The COM case instantiates the class from the CLSID in the first argument, and creation
		/// throws when that class can't be created.
		/// </summary>
		private static void CheckAssemblyLoadPrerequisites(string pluginIdentifier, object[] args)
		{
			// we can check stuff here and throw if its not installed/configured correctly
			switch (pluginIdentifier)
			{
				default:
					throw new NotImplementedException("Couldn't run assembly load checks.");
				case "PelbeTecWrapper":
					Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid((string)args[0]), true));
					break;
				case "HDRLightStudio":
					if (!HDRLightStudioUtils.IsInstalled)
					{
						throw new ApplicationException("Couldn't find HDRLightStudio. A valid installation of HDRLightStudio is required.");
					}
					break;
			}
		}

		/// <summary>
		/// Returns true only if the ignore attribute is present. When scanning fails it returns
		/// false, so the plugin is still loaded.
		/// </summary>
		private static bool CheckShouldPluginBeIgnoredForOfflineRenderer(AppDomain domain, string pluginPath) // CAUTION: This should not run in the AppDomain whe plugin type (and plugin) is loaded
		{
			IList<CustomAttributeData> customAttributes = new List<CustomAttributeData>();
			try
			{
				domain.ReflectionOnlyAssemblyResolve +=  new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);
				
				var newAssemb = Assembly.ReflectionOnlyLoadFrom(pluginPath);

				customAttributes = CustomAttributeData.GetCustomAttributes(newAssemb);

				// Types are compared by full name because reflection-only attribute data refers to
				// reflection-only types, which never equal the runtime typeof values.
				bool hasShouldIgnoreAttrib = customAttributes
					.Where(a => a.Constructor.ReflectedType != null)
					.Any(a => a.Constructor.ReflectedType.FullName == typeof(IgnoreForOfflineRendererAttribute).FullName);

				return hasShouldIgnoreAttrib;
			}
			catch (Exception e)
			{
				Log.Debug("Could not scan plugin before loading.", e);
				return false;
			}
			finally
			{
				domain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);
			}
		}
		
		/// <summary>
		/// Returns null when the remote attribute is absent or the scan throws, and the caller then
		/// loads locally. ResetEnvironmentVars stays false unless the named argument holds a bool.
		/// </summary>
		private static RemotePluginStartupInfo CheckIsRemotePlugin(AppDomain domain, string pluginPath) // CAUTION: This should not run in the AppDomain whe plugin type (and plugin) is loaded
		{
			try
			{
				domain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);
				
				var newAssemb = Assembly.ReflectionOnlyLoadFrom(pluginPath);
				
				var customAttributes = CustomAttributeData.GetCustomAttributes(newAssemb);

				var remoteAttrib = customAttributes
					.Where(a => a.Constructor.ReflectedType != null)
					.FirstOrDefault(a => a.Constructor.ReflectedType.FullName == typeof(RemotePluginAttribute).FullName);

				if (remoteAttrib == null)
				{
					return null;
				}

				var retval = new RemotePluginStartupInfo();
				// The version is read from the assembly name here and later becomes the remote
				// entry's version string.
				retval.AssemblyNameVersion = newAssemb.GetName().Version;
				retval.ResetEnvironmentVars = false; // can be overridden

				if (remoteAttrib.NamedArguments != null)
				{
					var resetEnvVarsArg = remoteAttrib.NamedArguments
						.Where(arg => arg.MemberInfo.Name == RemotePluginAttribute.RESET_ENVIRONMENT_VARS_ARG)
						.Select(arg => arg.TypedValue.Value).FirstOrDefault();
					
					if (resetEnvVarsArg is bool)
						retval.ResetEnvironmentVars = (bool)resetEnvVarsArg;
				}
				
				return retval;
			}
			catch (Exception e)
			{
				Log.Debug("Could not scan plugin before loading.", e);
			}
			finally
			{
				domain.ReflectionOnlyAssemblyResolve -= new ResolveEventHandler(CurrentDomain_ReflectionOnlyAssemblyResolve);
			}
			
			return null;
		}
		
		/// <summary>
		/// First resolves by display name. On an IOException it looks for the name with a .dll and
		/// then a .bplugin extension, first beside the requesting assembly and then beside the
		/// entry assembly. If no candidate exists, the last path is still loaded and its error
		/// reaches the scanning method's catch.
		/// </summary>
		private static Assembly CurrentDomain_ReflectionOnlyAssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				return Assembly.ReflectionOnlyLoad(args.Name);
			}
			catch (IOException)
			{
				var uri = new UriBuilder(args.RequestingAssembly.CodeBase); // first look in requesting dir
				var dir = (Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)) ?? String.Empty);
				
				var dll = Path.Combine(dir, new AssemblyName(args.Name).Name + ".dll");
				if(!File.Exists(dll)) dll = Path.Combine(dir, new AssemblyName(args.Name).Name + ".bplugin");
				
				if (!File.Exists(dll))
				{
					var entryUri = new UriBuilder(Assembly.GetEntryAssembly().CodeBase); // next, CWD
					dir = (Path.GetDirectoryName(Uri.UnescapeDataString(entryUri.Path)) ?? String.Empty);
				
					dll = Path.Combine(dir, new AssemblyName(args.Name).Name + ".dll");
					if(!File.Exists(dll)) dll = Path.Combine(dir, new AssemblyName(args.Name).Name + ".bplugin");
				}
				
				return Assembly.ReflectionOnlyLoadFrom(dll);
			}
		}
		
		/// <summary>
		/// For example, plugin C:\P\a.plugin\a.bplugin with input %THISPLUGINDIR%\lib gives
		/// C:\P\a.plugin\lib, after which any other %VAR% is expanded.
		/// </summary>
		private static string ExpandPluginPath(string pluginPath, string input)
		{
			var pluginDir = Path.GetDirectoryName(pluginPath) ?? string.Empty;

			return Environment.ExpandEnvironmentVariables(input.Replace("%THISPLUGINDIR%", pluginDir));
		}

		/// <summary>
		/// Matches by full name for the same reason as the ignore check: reflection-only types are
		/// never equal to typeof(T).
		/// </summary>
		private static IEnumerable<CustomAttributeData> GetCustomAttributes<T>(IList<CustomAttributeData> customAttributes)
		{
			return customAttributes
				.Where(a => a.Constructor.ReflectedType != null)
				.Where(a => a.Constructor.ReflectedType.FullName == typeof(T).FullName);
		}
		
		/// <summary>
		/// Builds a live attribute instance by finding the constructor whose parameter types equal
		/// the runtime types of the recorded argument values. It returns default when the attribute
		/// is absent.
		/// </summary>
		private static T GetFirstAttributeConstructor<T>(IList<CustomAttributeData> customAttributes)
		{
			CustomAttributeData first = GetCustomAttributes<T>(customAttributes)
				.FirstOrDefault(a => a?.Constructor?.ReflectedType?.FullName == typeof(T).FullName);
			
			if (first == null)
				return default(T);

			var argValueList = first.ConstructorArguments.Select(arg => arg.Value);

			return (T)typeof(T)
				.GetConstructor(argValueList.Select(attr => attr.GetType()).ToArray())
				.Invoke(argValueList.ToArray());
		}
		
		/// <summary>
		/// Starts the host executable with this process's id and an optional reset flag, then asks
		/// its admin service to load the file. If the load is refused or the host offers no
		/// services, the host is told to shut down and false is returned, so the caller loads
		/// locally.
		/// </summary>
		private static bool LoadRemotePlugin(string pluginPath, RemotePluginStartupInfo startupInfo)
		{
			try
			{
				//
				// run as separate process and establish remote connection
				//
				string startArgs = "--parentPID " + Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture);
				if (startupInfo.ResetEnvironmentVars)
					startArgs += " --resetEnvironmentVars";
				
				var pluginHostProc = new Process {StartInfo = new ProcessStartInfo("VelroRo.Exchange.PluginHost.exe", startArgs)};
				pluginHostProc.StartInfo.RedirectStandardOutput = false;
				pluginHostProc.StartInfo.RedirectStandardError = false;		// apprently this prohibits the plugin host from writing to log-file, dont know why
				pluginHostProc.StartInfo.UseShellExecute = false;
				pluginHostProc.StartInfo.CreateNoWindow = true;
				pluginHostProc.Start();

				
				Log.Info("Started VelroRo.Exchange.PluginHost.exe, PID=" + pluginHostProc.Id);

				// The endpoint address includes the host's PID, so each restarted host serves at a
				// different address.
				var addrAdmin = new EndpointAddress(RemotePluginConsts.ADDRESS_PREFIX + pluginHostProc.Id + "/AdminService");
				using (var factoryAdmin = new SafeStartupChannelFactory<IAdminService>(RemotePluginConsts.BINDING_ADMIN, addrAdmin))
				{
					var clientAdmin = factoryAdmin.CreateChannel();
					Log.Debug("Requesting Remote Plugin load...");
					
					var isSuccess = clientAdmin.LoadPlugin(pluginPath);
					if (!isSuccess)
					{
						Log.Warn("PluginHost could not load Plugin! Trying to load Plugin locally.");
						Log.Debug("Sending shutdown signal to PluginHost...");
						clientAdmin.ShutdownHost(); // shit happened and we cant just keep the process alive
						return false;
					}
					
					Log.Debug("Remote Plugin load succeeded.");
					var discoveredPlugins = clientAdmin.GetAvailablePlugins();
					if (discoveredPlugins == null || discoveredPlugins.Count == 0)
					{
						Log.Warn("PluginHost does not provide any plugins! Trying to load Plugin locally.");
						Log.Debug("Sending shutdown signal to PluginHost...");
						clientAdmin.ShutdownHost(); // shit happened and we cant just keep the process alive
						return false;
					}
					
					// The version comes from the reflection-only scan, not from the host. The
					// stored PID is what RecoverRemotePlugin uses to kill the host.
					var pluginInfo = new PlugInAssemblyInfo(pluginPath, startupInfo.AssemblyNameVersion.ToString(), true, startupInfo, pluginHostProc.Id); 
					foreach (var svcUri in discoveredPlugins)
					{
						Log.Info("Remote " + svcUri.Value + " available at " + svcUri.Key);
						// mind the counterintuitive coding here: We dont actually load the plugin, but store a RemoteProxy instead, AND its type is the Proxy, not the actual plugin type,
						// as its faking to be the plugin arriving over a remote interface
						pluginInfo.AddPluginTypeInfo(new PlugInTypeInfo(typeof(RemoteImporterProxy), svcUri.Value, "(remote)", svcUri.Key));
					}
					PlugInAssemblyInfoList.Add(pluginInfo);
				}
				
				return true;
			}
			catch (Exception e)
			{
				// Any failure, including one while starting the process or connecting to it,
				// returns false and sends the caller to local loading.
				Log.Error("Remote loading failed! Trying to load Plugin locally.", e);
				return false;
			}
		}

		#endregion
	}
}
