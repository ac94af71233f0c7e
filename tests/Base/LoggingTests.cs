/*
 * Checks the logging wrapper over log4net. Loggers are named after the calling class and reach
 * appenders on the root of the repository for the wrapper's assembly. An application name override
 * sends output to a file that DeleteLogfilesForApp removes by pattern.
 */
using System;
using System.IO;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Daldarix.Common.Base.Diagnostics;
using Xunit;
using LogManager = Daldarix.Common.Base.Diagnostics.LogManager;

namespace Daldarix.Tests.Base
{
	public class LoggingTests
	{
		[Fact]
		public void LoggerNamedAfterItsCallerWritesToTheLog4NetAppenders()
		{
			ILog log = LogManager.GetLogger();
			Hierarchy repository = (Hierarchy)log4net.LogManager.GetRepository(typeof(LogManager).Assembly);
			MemoryAppender memory = new MemoryAppender();
			memory.ActivateOptions();
			// The memory appender sits on the root, so it sees every logger; it is removed in
			// finally so later tests keep their own appenders.
			repository.Root.AddAppender(memory);
			try
			{
				log.InfoFormat("Frame {0} of {1} rendered", 3, 7);
				log.Error("Upload failed", new IOException("disk full"));

				// Filtering by this class's full name drops events logged by other tests in the
				// same run.
				LoggingEvent[] events = memory.GetEvents().Where(x => x.LoggerName == typeof(LoggingTests).FullName).ToArray();
				Assert.Equal(2, events.Length);
				Assert.Equal(Level.Info, events[0].Level);
				Assert.Equal("Frame 3 of 7 rendered", events[0].RenderedMessage);
				Assert.Equal(Level.Error, events[1].Level);
				Assert.IsType<IOException>(events[1].ExceptionObject);
			}
			finally
			{
				repository.Root.RemoveAppender(memory);
			}
		}

		[Fact]
		public void AppNameOverrideNamesTheLogFileAndDeleteLogfilesForAppRemovesIt()
		{
			// The first logger sets up the rolling file; the override then moves it to a file named
			// after the given application.
			ILog log = LogManager.GetLogger();
			string previous = LogManager.AppNameOverride;
			string appName = "LoggingTests - PluginHost." + Guid.NewGuid().ToString("N");
			// The GUID makes the log file name unique to this run.
			string logFile = Path.Combine(LogManager.LogDirectory, appName + ".log");
			try
			{
				LogManager.AppNameOverride = appName;
				log.Warn("written to the overridden file");
			}
			finally
			{
				// The previous override is restored even if the write throws.
				LogManager.AppNameOverride = previous;
			}

			Assert.Contains("written to the overridden file", File.ReadAllText(logFile));

			// The regular expression matches the unique name's prefix, so the file just written is
			// deleted.
			LogManager.DeleteLogfilesForApp("LoggingTests - PluginHost(.*)");
			Assert.False(File.Exists(logFile));
		}
	}
}
