using Xunit;

// The Windows Forms tests share Mono's one message loop: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's mark of a module initializer (net48 has no such type): the window tests' thread starts in one.</summary>
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
