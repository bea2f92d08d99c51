using System.Collections.Generic;
using System.Reflection;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The Windows Forms tests share Mono's one message loop: the test classes run one after another,
// all on the thread that runs the windows' messages (WindowSteps).
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestFramework("Garvanor.Tests.OnTheWindowThread", "Garvanor.Tests")]

namespace Garvanor.Tests
{
    /// <summary>
    /// xunit's own run of the tests, started on the window's thread, so every test and fixture runs
    /// there, as every window of the program runs on Main's thread (Mono's X connection takes one
    /// thread at a time).
    /// </summary>
    public class OnTheWindowThread : XunitTestFramework
    {
        public OnTheWindowThread(IMessageSink sink) : base(sink) { }

        protected override ITestFrameworkExecutor CreateExecutor(AssemblyName assemblyName) =>
            new Executor(assemblyName, SourceInformationProvider, DiagnosticMessageSink);

        private class Executor : XunitTestFrameworkExecutor
        {
            public Executor(AssemblyName name, ISourceInformationProvider source, IMessageSink sink) : base(name, source, sink) { }

            protected override void RunTestCases(IEnumerable<IXunitTestCase> testCases, IMessageSink executionMessageSink, ITestFrameworkExecutionOptions executionOptions) =>
                Garvanor.WindowSteps.Post(() => base.RunTestCases(testCases, executionMessageSink, executionOptions));
        }
    }
}
