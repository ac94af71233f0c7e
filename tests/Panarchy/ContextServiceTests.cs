/*
 * Tests how a context resolves the services it declares. An Implementation member gives one
 * instance per context, the same through the property, Get and GetService; a Provides member also
 * answers for the aliased interface; a method member builds a new object on every call. A child
 * context finds its parent's services, constructor parameters are filled by type from the context
 * and its parents, including the context itself, and a service interface with no implementation
 * makes the context fail as it is created.
 */
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Container.Strategies;
using Xunit;

namespace Daldarix.Tests.Panarchy
{
	public class ContextServiceTests
	{
		/// <summary>
		/// Each call uses a new standalone manager, so tests share no contexts.
		/// </summary>
		private static ITestBootstrapContext CreateBootstrap()
		{
			return ContextManager.CreateStandaloneManager().PromoteDefault<ITestBootstrapContext>();
		}

		[Fact]
		public void ImplementationService_IsOnePerContext()
		{
			var boot = CreateBootstrap();
			var shell = boot.CreateChildContext<ITestShellContext>();
			var otherShell = boot.CreateChildContext<ITestShellContext>();

			Assert.IsType<TestSettings>(boot.Settings);
			Assert.Same(boot.Settings, boot.Get<ITestSettings>());
			Assert.Same(boot.Settings, boot.GetService<ITestSettings>());
			Assert.Same(shell.ProgressReporter, shell.Get<IProgressReporter>());
			// Two shells under one bootstrap each build their own reporter.
			Assert.NotSame(shell.ProgressReporter, otherShell.ProgressReporter);
		}

		[Fact]
		public void ProvidesAlias_ResolvesToThePropertysInstance()
		{
			var boot = CreateBootstrap();

			Assert.Same(boot.Clock, boot.Get<IClock>());
			Assert.Same(boot.Clock, boot.GetService<IClock>());
		}

		[Fact]
		public void CreateMethod_GivesANewObjectPerCall()
		{
			var shell = CreateBootstrap().CreateChildContext<ITestShellContext>();

			IImportSession first = shell.CreateSession();
			IImportSession second = shell.CreateSession();

			Assert.IsType<ImportSession>(first);
			Assert.NotSame(first, second);
			// The session's constructor parameter is filled with the shell's existing reporter,
			// not a new one.
			Assert.Same(shell.ProgressReporter, first.Progress);
		}

		[Fact]
		public void ChildContext_FindsItsParentsServices()
		{
			var boot = CreateBootstrap();
			var shell = boot.CreateChildContext<ITestShellContext>();

			Assert.Same(boot, shell.Parent);
			Assert.Same(boot.Settings, shell.Get<ITestSettings>());
			Assert.Same(boot.Clock, shell.GetService<IClock>());
		}

		[Fact]
		public void ConstructorParameters_AreFilledByTypeFromTheContextAndItsParents()
		{
			var boot = CreateBootstrap();
			var shell = boot.CreateChildContext<ITestShellContext>();

			IProgressReporter reporter = shell.ProgressReporter;

			Assert.Same(boot.Settings, reporter.Settings);
			Assert.Same(boot.Clock, reporter.Clock);
			// ProgressReporter asks for ITestShellContext and receives the very shell that built
			// it.
			Assert.Same(shell, reporter.Context);
		}

		[Fact]
		public void ServiceInterfaceWithoutImplementation_IsRefusedWhenTheContextIsCreated()
		{
			var boot = CreateBootstrap();

			// The failure comes from CreateChildContext itself, before any member is read.
			var ex = Assert.Throws<InvalidConfigurationException>(() => boot.CreateChildContext<ITestBrokenContext>());

			// The message names the member, ProgressReporter, whose declared interface cannot be
			// built.
			Assert.Equal("TargetType is abstract for ProgressReporter", ex.Message);
		}
	}
}
