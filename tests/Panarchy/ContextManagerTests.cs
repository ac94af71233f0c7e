/*
 * Exercises a context manager across five separate tests. A standalone manager starts with a root
 * default that can be promoted to a shell context, with a bootstrap context between them, and
 * promoting to a branch beside the current default throws. A temporary unit-test manager is the
 * thread default only until disposed. A bootstrap context raises ContextsChanged when a child is
 * created, and its thread coordinator returns an unstarted thread.
 */
using System;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Threads;
using Xunit;

namespace Daldarix.Tests.Panarchy
{
	public class ContextManagerTests
	{
		/// <summary>
		/// Counts ContextsChanged raises; xUnit builds a fresh class instance for each test, so
		/// this starts at zero every time.
		/// </summary>
		private int contextsChangedCalls;

		[Fact]
		public void StandaloneManager_PromotesItsDefaultDownTheParentChain()
		{
			IContextManager manager = ContextManager.CreateStandaloneManager();
			Assert.IsAssignableFrom<IRootContext>(manager.Default);

			var shell = manager.PromoteDefault<ITestShellContext>();

			Assert.Same(shell, manager.Default);
			var boot = Assert.IsAssignableFrom<ITestBootstrapContext>(shell.Parent);
			Assert.IsAssignableFrom<IRootContext>(boot.Parent);
		}

		[Fact]
		public void PromoteDefault_RefusesABranchBesideTheDefault()
		{
			IContextManager manager = ContextManager.CreateStandaloneManager();
			manager.PromoteDefault<ITestBootstrapContext>();

			// The default is already the bootstrap context here, so promoting to the rules context
			// must throw.
			Assert.Throws<InvalidOperationException>(() => manager.PromoteDefault<ITestRulesContext>());
		}

		[Fact]
		public void TemporaryManager_IsTheThreadDefaultUntilDisposed()
		{
			ITemporaryContextManager temporary = ContextManager.CreateTemporaryUnitTestDefaultManager();
			Assert.Same(temporary, ContextManager.ValidThreadDefaultManager);

			temporary.Dispose();

			// This only checks that the disposed manager is no longer the thread default, not what
			// replaces it.
			Assert.NotSame(temporary, ContextManager.ValidThreadDefaultManager);
		}

		[Fact]
		public void ContextsChanged_IsRaisedWhenAChildContextIsCreated()
		{
			var boot = ContextManager.CreateStandaloneManager().PromoteDefault<ITestBootstrapContext>();
			boot.ContextsChanged += OnContextsChanged;

			boot.CreateChildContext<ITestShellContext>();

			// Exactly one raise is expected for the single child created.
			Assert.Equal(1, contextsChangedCalls);
		}

		[Fact]
		public void ThreadCoordinator_ReturnsAThreadThatTheCallerStarts()
		{
			var boot = ContextManager.CreateStandaloneManager().PromoteDefault<ITestBootstrapContext>();
			IHierarchicalContext workerContext = null;

			var thread = boot.GetService<IThreadCoordinator>().CreateThread<ITestBootstrapContext>(new ThreadStartParameters(context => workerContext = context));
			thread.Start();
			// Join before asserting, because workerContext is written on the new thread and could
			// still be null otherwise.
			thread.Join();

			Assert.IsAssignableFrom<ITestBootstrapContext>(workerContext);
		}

		private void OnContextsChanged(object sender, EventArgs e)
		{
			contextsChangedCalls++;
		}
	}
}
