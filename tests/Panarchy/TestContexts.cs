/*
 * Declares the context interfaces the container tests build. Each property or method is a service
 * the context supplies: Implementation names the class built for an interface, Provides adds an
 * interface the instance also answers to, and Build chooses with a CreationRules value when it is
 * built. Parent names the context type a context is promoted beneath, which PromoteDefault follows
 * to build the chain from the root. Contexts without Parent are only created as children of
 * another context. CreationLog carries no attribute and is a concrete class; the services beneath
 * receive the bootstrap's one instance through their constructors.
 */
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.Tests.Panarchy
{
	/// <summary>
	/// Application-wide services, promoted first as the programs do with their bootstrap contexts.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[Parent(typeof(IRootContext))]
	public interface ITestBootstrapContext : IHierarchicalContext
	{
		/// <summary>
		/// One TestSettings per bootstrap, returned for ITestSettings by the property, Get and
		/// GetService.
		/// </summary>
		[Implementation(typeof(TestSettings))]
		ITestSettings Settings { get; }

		/// <summary>
		/// The same TestClock is returned for IClock.
		/// </summary>
		[Provides(typeof(IClock))]
		TestClock Clock { get; }

		CreationLog CreationLog { get; }
	}

	[Obfuscation(Exclude = true)]
	[Parent(typeof(ITestBootstrapContext))]
	public interface ITestShellContext : IHierarchicalContext
	{
		/// <summary>
		/// Building the reporter needs settings and clock from the bootstrap and the shell context
		/// itself.
		/// </summary>
		[Implementation(typeof(ProgressReporter))]
		IProgressReporter ProgressReporter { get; }

		/// <summary>
		/// Each call gives a new session.
		/// </summary>
		[Implementation(typeof(ImportSession))]
		IImportSession CreateSession();
	}

	[Obfuscation(Exclude = true)]
	public interface ITestDocumentContext : IHierarchicalContext
	{
		/// <summary>
		/// One Transactor per bootstrap, shared by every document below it and disposed with that
		/// bootstrap; it also answers to ITransactor.
		/// </summary>
		[Build(CreationRules.InstancePerApplicationContext)]
		[Provides(typeof(ITransactor))]
		Transactor Transactor { get; }

		/// <summary>
		/// Built with the document, so the watcher sees the whole life of its context.
		/// </summary>
		[Build(CreationRules.Always)]
		BuildWatcher BuildWatcher { get; }
	}

	/// <summary>
	/// One member for every creation rule the programs use.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface ITestRulesContext : IHierarchicalContext
	{
		/// <summary>
		/// Declared first, yet built after every other member built with the context.
		/// </summary>
		[Build(CreationRules.AssignLast)]
		[Implementation(typeof(AssignLastService))]
		IAssignLastService AssignLastService { get; }

		[Build(CreationRules.Always)]
		AlwaysService AlwaysService { get; }

		[Build(CreationRules.Eager)]
		EagerService EagerService { get; }

		[Build(CreationRules.Create)]
		CreateService CreateService { get; }

		[Build(CreationRules.AfterSiteCreation)]
		AfterSiteCreationService AfterSiteCreationService { get; }

		[Build(CreationRules.TopMost)]
		TopMostService TopMostService { get; }

		/// <summary>
		/// Without a rule, the member is built with the context, after TopMostService and before
		/// AssignLastService.
		/// </summary>
		[Build]
		PlainBuildService PlainBuildService { get; }

		[Build(CreationRules.Explicit)]
		ExplicitService ExplicitService { get; }

		[Build(CreationRules.IfRequired)]
		IfRequiredService IfRequiredService { get; }

		[Build(CreationRules.OnServiceResolve)]
		OnServiceResolveService OnServiceResolveService { get; }

		[Build(CreationRules.OnlyAccessedWithImmediateExecution)]
		ImmediateExecutionService ImmediateExecutionService { get; }

		/// <summary>
		/// The tests show this member is still built once, on first access.
		/// </summary>
		[Build(CreationRules.Never)]
		NeverService NeverService { get; }

		[Build(CreationRules.Singleton)]
		SingletonService SingletonService { get; }

		[Build(CreationRules.Single)]
		SingleService SingleService { get; }

		[Build(CreationRules.SingleChild)]
		SingleChildService SingleChildService { get; }

		[Build(CreationRules.SingleInstancePerParent)]
		SingleInstancePerParentService SingleInstancePerParentService { get; }

		[Build(CreationRules.NewAlways)]
		NewAlwaysService NewAlwaysService { get; }

		/// <summary>
		/// Create = NewAlways makes the Implementation binding build a new NewAlwaysBuilder for
		/// each read and for each Get&lt;INewAlwaysBuilder&gt;.
		/// </summary>
		[Implementation(typeof(NewAlwaysBuilder), Create = CreationRules.NewAlways)]
		INewAlwaysBuilder NewAlwaysBuilder { get; }
	}

	/// <summary>
	/// A sub-view below a rules context that declares one of its members again.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface ITestSubRulesContext : IHierarchicalContext
	{
		/// <summary>
		/// Declaring the member again gives the sub-view its own instance instead of the one in the
		/// view above it.
		/// </summary>
		[Build(CreationRules.SingleInstancePerParent)]
		SingleInstancePerParentService SingleInstancePerParentService { get; }
	}

	/// <summary>
	/// The service interface is declared without an implementation.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface ITestBrokenContext : IHierarchicalContext
	{
		/// <summary>
		/// No Implementation is given for the interface, so creating this context throws
		/// InvalidConfigurationException.
		/// </summary>
		IProgressReporter ProgressReporter { get; }
	}
}
