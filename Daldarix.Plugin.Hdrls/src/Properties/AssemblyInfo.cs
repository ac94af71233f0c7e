using Daldarix.Exchange.Common.PlugIn;

// PlugInStore loads this plug-in only where HDR Light Studio is installed (HDRLightStudioUtils.IsInstalled).
[assembly: OnAssemblyLoadPrerequisites("HDRLightStudio")]
