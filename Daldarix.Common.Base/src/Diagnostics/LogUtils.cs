/*
 * Returns the path of the Stellar logging config in the ProgramDataViz folder, and writes a
 * default config there first if none exists. The default logs at INFO level to the given file name
 * in the log directory. If the write fails, the error is only logged and the path is still
 * returned.
 */
using System;
using System.IO;

namespace Daldarix.Common.Base.Diagnostics
{
	public static class LogUtils
	{
		public static string GetLogConfigPathForStellar(string logConfigFilename, string logFilename)
		{			
			var stellarLogConfigPath = Path.Combine(PathSettings.FolderPaths.ProgramDataViz, logConfigFilename);
			// An existing file is never overwritten, so changes to the text below reach only
			// machines that lack the file.
			if (!File.Exists(stellarLogConfigPath))
			{
				try
				{
					var escapedLogFile = Path.Combine(LogManager.LogDirectory, logFilename);
					var stellarNvwlConfig = "" +
					                        "logFile=" + escapedLogFile + "\r\n" +
					                        "fileMode=truncate\r\n" +
					                        "verbosity=INFO\r\n" +
					                        "threadName=remote\r\n" +
					                        "console=off\r\n" +
					                        "maxFileSize=1MiB\r\n" +
					                        "maxNumFiles=10\r\n";

					File.WriteAllText(stellarLogConfigPath, stellarNvwlConfig);
				}
				catch (Exception exc)
				{
					Log.Error("Failed to create logging configuration for Stellar: " + exc.Message);
				}
			}

			return stellarLogConfigPath;
		}
	}
}
