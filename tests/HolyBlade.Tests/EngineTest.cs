using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HolyBlade.Tests
{
    /// <summary>
    /// The engine is global state: every test starts from an empty scene.
    /// </summary>
    public abstract class EngineTest
    {
        protected EngineTest()
        {
            EngineHost.Clear();
        }
    }
}
