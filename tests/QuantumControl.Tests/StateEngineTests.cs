/*
 * SProbe's construct state runs when the engine starts with SProbe's ID: it adds a locator holding
 * the class's graph resource and two SProbeItem objects, each bound on both item states. Static
 * fields expose that locator and state to the tests once Start returns. Run creates the engine and
 * always stops and destroys it, even when the body fails.
 */
using QESUI;
using Xunit;

namespace QuantumControl.Tests;

// Two classes of the tests' own on the UI state engine: the probe's construct state puts the probe's own
// graph on a locator and binds two items, each on both states of the item.
public sealed class SProbe : SUIClass<SProbe>
{
    /// <summary>
    /// Overwritten by each Start, so each test reads the values of its own engine.
    /// </summary>
    public static SUILocator? s_Locator;
    public static SIdle? s_Idle;

    public sealed class SIdle : SUIConstructState<SIdle, EmptyParam>
    {
        /// <summary>
        /// Kept so that UnbindAndBindFirst can reach the first item again; the second item is bound
        /// without a reference.
        /// </summary>
        private SProbeItem? m_First;

        protected override bool OnEnter(in EmptyParam? pParam)
        {
            s_Locator = AddLocator();
            s_Locator!.Resource = Class.GetGraphResource();
            m_First = AddObject<SProbeItem>();
            Bind(m_First!);
            Bind(AddObject<SProbeItem>()!);
            s_Idle = this;
            return true;
        }

        private void Bind(SProbeItem item)
        {
            BindObject<SProbeItem, EmptyParam>(item, SProbeItem.SIdle.ID, () => { });
            BindObject<SProbeItem, EmptyParam>(item, SProbeItem.SOther.ID, () => { });
        }

        public void UnbindAndBindFirst()
        {
            // Removes both of the first item's bindings before binding it again; the test only
            // requires this not to fail.
            UnbindObject(m_First!);
            Bind(m_First!);
        }
    }
}

public sealed class SProbeItem : SUIClass<SProbeItem>
{
    public sealed class SIdle : SUIConstructState<SIdle, EmptyParam> { }
    public sealed class SOther : SUIState<SOther, EmptyParam> { }
}

public sealed class StateEngineTests
{
    private static void Run(Action<SUIEngine> started)
    {
        var engine = new SUIEngine();
        Assert.True(engine.Create());
        try
        {
            started(engine);
        }
        finally
        {
            engine.Stop();
            engine.Destroy();
        }
    }

    [Fact]
    public void ALocatorGivesBackTheGraphSetOnIt()
    {
        Run(engine =>
        {
            Assert.True(engine.Start(10, SUIClass<SProbe>.ID.GetID()));
            // Compares the native handles, not the wrapper objects.
            Assert.Equal(engine.GetRootObject<SProbe>().GetGraphResource().m_hResource, SProbe.s_Locator!.Resource.m_hResource);
        });
    }

    [Fact]
    public void AnItemUnboundFromBothItsStatesCanBeBoundAgain()
    {
        Run(engine =>
        {
            Assert.True(engine.Start(10, SUIClass<SProbe>.ID.GetID()));
            SProbe.s_Idle!.UnbindAndBindFirst();
        });
    }
}
