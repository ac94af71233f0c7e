/*
 * Plain service classes that the container tests build. Their constructor parameters are what the
 * container fills by type: ProgressReporter asks for settings, clock and shell context,
 * ImportSession for the reporter, Transactor for the clock, and every LoggedService subclass for
 * the bootstrap's CreationLog. Public fields such as Disposed and the call counters let the tests
 * read afterwards what the container did to an instance. BuildWatcher implements IBuilderAware and
 * IDisposable so the container's build and teardown notifications can be counted. Each
 * LoggedService subclass is named after the member and creation rule that builds it, so the names
 * in the log identify which rules fired and in what order.
 */
using System;
using System.Collections.Generic;
using Daldarix.ObjectPanarchy.Panarchy;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Tests.Panarchy
{
	public interface ITestSettings
	{
		string Name { get; }
	}

	public class TestSettings : ITestSettings
	{
		public string Name
		{
			// Always the constant "test".
			get { return "test"; }
		}
	}

	public interface IClock
	{
	}

	public class TestClock : IClock
	{
	}

	/// <summary>
	/// Records the order in which logged services are constructed.
	/// </summary>
	public class CreationLog
	{
		/// <summary>
		/// Appended in order of construction; tests clear it to look only at later builds.
		/// </summary>
		public readonly List<string> Names = new List<string>();
	}

	public interface IProgressReporter
	{
		ITestSettings Settings { get; }
		IClock Clock { get; }
		ITestShellContext Context { get; }
	}

	public class ProgressReporter : IProgressReporter
	{
		/// <summary>
		/// All three arguments come from the context chain; context is the shell that built the
		/// reporter.
		/// </summary>
		public ProgressReporter(ITestSettings settings, IClock clock, ITestShellContext context)
		{
			Settings = settings;
			Clock = clock;
			Context = context;
		}

		public ITestSettings Settings { get; private set; }
		public IClock Clock { get; private set; }
		public ITestShellContext Context { get; private set; }
	}

	public interface IImportSession
	{
		IProgressReporter Progress { get; }
	}

	public class ImportSession : IImportSession
	{
		public ImportSession(IProgressReporter progress)
		{
			Progress = progress;
		}

		public IProgressReporter Progress { get; private set; }
	}

	public interface ITransactor
	{
	}

	public class Transactor : ITransactor, IDisposable
	{
		/// <summary>
		/// Set by Dispose; the tests read it to see when the bootstrap disposes the shared
		/// instance.
		/// </summary>
		public bool Disposed;

		/// <summary>
		/// Building it needs an IClock, which the container resolves from the bootstrap's
		/// TestClock.
		/// </summary>
		public Transactor(IClock clock)
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	/// <summary>
	/// Watches its context from the moment it is built, as the programs' watchers do.
	/// </summary>
	public class BuildWatcher : IBuilderAware, IDisposable
	{
		/// <summary>
		/// Counters the tests read after building and disposing the document.
		/// </summary>
		public int BuiltUpCalls;
		public int TearingDownCalls;
		public bool Disposed;

		/// <summary>
		/// The id argument is not used; only the call is counted.
		/// </summary>
		public void OnBuiltUp(string id)
		{
			BuiltUpCalls++;
		}

		public void OnTearingDown()
		{
			TearingDownCalls++;
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	/// <summary>
	/// GetType gives the concrete subclass, so new EagerService(log) appends "EagerService"; the
	/// name is added in the base constructor, as construction starts.
	/// </summary>
	public abstract class LoggedService
	{
		protected LoggedService(CreationLog log)
		{
			log.Names.Add(GetType().Name);
		}
	}

	public interface IAssignLastService
	{
	}

	/// <summary>
	/// One class per creation rule, named like the member that uses the rule.
	/// </summary>
	public class AssignLastService : LoggedService, IAssignLastService { public AssignLastService(CreationLog log) : base(log) { } }
	public class AlwaysService : LoggedService { public AlwaysService(CreationLog log) : base(log) { } }
	public class EagerService : LoggedService { public EagerService(CreationLog log) : base(log) { } }
	public class CreateService : LoggedService { public CreateService(CreationLog log) : base(log) { } }
	public class AfterSiteCreationService : LoggedService { public AfterSiteCreationService(CreationLog log) : base(log) { } }
	public class TopMostService : LoggedService { public TopMostService(CreationLog log) : base(log) { } }
	public class PlainBuildService : LoggedService { public PlainBuildService(CreationLog log) : base(log) { } }
	public class ExplicitService : LoggedService { public ExplicitService(CreationLog log) : base(log) { } }
	public class IfRequiredService : LoggedService { public IfRequiredService(CreationLog log) : base(log) { } }
	public class OnServiceResolveService : LoggedService { public OnServiceResolveService(CreationLog log) : base(log) { } }
	public class ImmediateExecutionService : LoggedService { public ImmediateExecutionService(CreationLog log) : base(log) { } }
	public class NeverService : LoggedService { public NeverService(CreationLog log) : base(log) { } }
	public class SingletonService : LoggedService { public SingletonService(CreationLog log) : base(log) { } }
	public class SingleService : LoggedService { public SingleService(CreationLog log) : base(log) { } }
	public class SingleChildService : LoggedService { public SingleChildService(CreationLog log) : base(log) { } }
	public class SingleInstancePerParentService : LoggedService { public SingleInstancePerParentService(CreationLog log) : base(log) { } }
	public class NewAlwaysService : LoggedService { public NewAlwaysService(CreationLog log) : base(log) { } }

	public interface INewAlwaysBuilder
	{
	}

	public class NewAlwaysBuilder : LoggedService, INewAlwaysBuilder { public NewAlwaysBuilder(CreationLog log) : base(log) { } }
}
