/*
 * Tests the creation rules that decide when a context builds a service. Every service in
 * ITestRulesContext derives from LoggedService, which appends its class name to the bootstrap's
 * CreationLog while it is constructed, so the log records which services were built and in what
 * order. Eager rules build while the context is created, with AssignLast after the rest; on-demand
 * rules build on first access and once per context; NewAlways builds on every access.
 * InstancePerApplicationContext shares one instance among the documents of one bootstrap and
 * disposes it with that bootstrap. Builder-aware services hear of build and teardown, and a
 * disposed child leaves its parent's list of children.
 */
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Container;
using Xunit;

namespace Daldarix.Tests.Panarchy
{
	public class CreationRulesTests
	{
		/// <summary>
		/// A new bootstrap per test; its CreationLog is the one instance the logged services
		/// receive through their constructors.
		/// </summary>
		private readonly ITestBootstrapContext boot = ContextManager.CreateStandaloneManager().PromoteDefault<ITestBootstrapContext>();

		[Fact]
		public void EagerRules_BuildWithTheContext_AndAssignLastComesAfterThem()
		{
			boot.CreateChildContext<ITestRulesContext>();

			// The order follows the members' declaration order in ITestRulesContext, except
			// AssignLastService, which is declared first and built last; a plain [Build] counts as
			// eager here, and no member from Explicit onwards appears.
			Assert.Equal(new[] { "AlwaysService", "EagerService", "CreateService", "AfterSiteCreationService", "TopMostService", "PlainBuildService", "AssignLastService" }, boot.CreationLog.Names);
		}

		[Fact]
		public void OnDemandRules_BuildOnFirstAccess_OncePerContext()
		{
			var rules = boot.CreateChildContext<ITestRulesContext>();
			// Clearing after creation leaves only the on-demand builds in the log.
			boot.CreationLog.Names.Clear();

			Assert.Same(rules.ExplicitService, rules.ExplicitService);
			Assert.Same(rules.IfRequiredService, rules.IfRequiredService);
			Assert.Same(rules.OnServiceResolveService, rules.OnServiceResolveService);
			Assert.Same(rules.ImmediateExecutionService, rules.ImmediateExecutionService);
			Assert.Same(rules.NeverService, rules.NeverService);
			Assert.Same(rules.SingletonService, rules.SingletonService);
			Assert.Same(rules.SingleService, rules.SingleService);
			Assert.Same(rules.SingleChildService, rules.SingleChildService);
			Assert.Same(rules.SingleInstancePerParentService, rules.SingleInstancePerParentService);

			// Each member is read twice but appears once: 18 reads give these nine names, in the
			// order first read.
			Assert.Equal(new[] { "ExplicitService", "IfRequiredService", "OnServiceResolveService", "ImmediateExecutionService", "NeverService", "SingletonService", "SingleService", "SingleChildService", "SingleInstancePerParentService" }, boot.CreationLog.Names);
		}

		[Fact]
		public void SingleInstancePerParent_GivesASubViewThatDeclaresItItsOwnInstance()
		{
			var view = boot.CreateChildContext<ITestRulesContext>();
			var subView = view.CreateChildContext<ITestSubRulesContext>();

			// The sub-view declares SingleInstancePerParentService itself and gets its own, but
			// SingletonService, which it does not declare, resolves by type to the view's
			// instance.
			Assert.NotSame(view.SingleInstancePerParentService, subView.SingleInstancePerParentService);
			Assert.Same(view.SingletonService, subView.Get<SingletonService>());
		}

		[Fact]
		public void NewAlways_GivesANewObjectOnEveryAccess()
		{
			var rules = boot.CreateChildContext<ITestRulesContext>();
			boot.CreationLog.Names.Clear();

			// Two reads of each NewAlways member give four builds and Get<INewAlwaysBuilder> a
			// fifth, hence 5.
			Assert.NotSame(rules.NewAlwaysService, rules.NewAlwaysService);
			Assert.NotSame(rules.NewAlwaysBuilder, rules.NewAlwaysBuilder);
			Assert.IsType<NewAlwaysBuilder>(rules.Get<INewAlwaysBuilder>());

			Assert.Equal(5, boot.CreationLog.Names.Count);
		}

		[Fact]
		public void InstancePerApplicationContext_IsSharedByEveryDocumentOfTheApplication()
		{
			var firstDocument = boot.CreateChildContext<ITestShellContext>().CreateChildContext<ITestDocumentContext>();
			var secondDocument = boot.CreateChildContext<ITestShellContext>().CreateChildContext<ITestDocumentContext>();
			// A second standalone manager, whose document is created straight under its bootstrap,
			// must get a transactor of its own.
			var otherApplication = ContextManager.CreateStandaloneManager().PromoteDefault<ITestBootstrapContext>();
			var otherDocument = otherApplication.CreateChildContext<ITestDocumentContext>();

			Transactor transactor = firstDocument.Transactor;

			Assert.Same(transactor, secondDocument.Transactor);
			Assert.Same(transactor, secondDocument.Get<ITransactor>());
			Assert.NotSame(transactor, otherDocument.Transactor);

			// Disposing one document leaves the shared transactor alive for the other; only
			// disposing the bootstrap disposes it.
			firstDocument.Dispose();
			Assert.False(transactor.Disposed);
			Assert.Same(transactor, secondDocument.Transactor);

			boot.Dispose();
			Assert.True(transactor.Disposed);
		}

		[Fact]
		public void BuilderAwareService_IsToldWhenBuiltAndWhenItsContextIsDisposed()
		{
			var document = boot.CreateChildContext<ITestDocumentContext>();
			BuildWatcher watcher = document.BuildWatcher;

			// The Always rule builds the watcher with the document, so OnBuiltUp has run once and
			// OnTearingDown not yet; disposing the document calls OnTearingDown and then Dispose.
			Assert.Equal(1, watcher.BuiltUpCalls);
			Assert.Equal(0, watcher.TearingDownCalls);

			document.Dispose();

			Assert.Equal(1, watcher.TearingDownCalls);
			Assert.True(watcher.Disposed);
		}

		[Fact]
		public void DisposedChildContext_IsNoLongerAChildOfItsParent()
		{
			var kept = boot.CreateChildContext<ITestDocumentContext>();
			boot.CreateChildContext<ITestDocumentContext>().Dispose();

			// Only the kept document remains among the bootstrap's children.
			Assert.Equal(new IContext[] { kept }, ((IHierarchicalContextDebugInterface)boot).Children());
		}
	}
}
