/*
 * Tests the start and unload of the COM add-in class ol4gm against an in-process
 * Outlook.Application, reading private state by reflection to see what OnConnection kept and what
 * unloading released. Field reads an instance field of the add-in, PageHandlersOf counts the
 * add-in's delegates on the application's OptionsPagesAdd event field, and ToolbarHook reads a
 * static delegate on OutlookFactory. Connecting subscribes the add-in to that static hook, so a
 * test that connects must also disconnect, or the subscription outlives the test.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Extensibility;
using RalneLia.Connect;
using RalneLia.Factories.Outlook;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Tests
{
    /// <summary>
    /// The add-in's start and unload as far as they run without WPF: OnConnection with the stand-in
    /// Outlook, and UnloadAddin through OnBeginShutdown and OnDisconnection.
    /// </summary>
    public class AddinStartTests
    {
        /// <summary>
        /// GetField returns null for a name that is not a non-public instance field, so a misspelt
        /// name fails here with a NullReferenceException rather than an assertion.
        /// </summary>
        private static object Field(ol4gm addin, string name) =>
            typeof(ol4gm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(addin);

        /// <summary>The handlers on the stand-in Application's OptionsPagesAdd that belong to the add-in.</summary>
        private static int PageHandlersOf(Outlook.Application application, ol4gm addin)
        {
            // The event's backing field is null while nothing is subscribed, which is why the next
            // line returns 0 in that case.
            var handlers = (Delegate)typeof(Outlook.ApplicationClass).GetField("OptionsPagesAdd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(application);
            // Only delegates whose target is this add-in instance are counted, so handlers added
            // by anything else on the same application do not change the result.
            return handlers == null ? 0 : handlers.GetInvocationList().Count(d => d.Target == addin);
        }

        /// <summary>
        /// The field is static, so its value is shared across every add-in instance and test, and
        /// it is null once the last handler is removed.
        /// </summary>
        private static Delegate ToolbarHook() =>
            (Delegate)typeof(OutlookFactory).GetField("m_GlobalsToolbarUpdateControls", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void TheAddinIsTheComClassThatOutlookLoads()
        {
            // The assembly name and the ProgId must stay equal.
            Assert.Equal("RalneLia.Connect.IDTExt", typeof(ol4gm).Assembly.GetName().Name);
            Assert.Equal("RalneLia.Connect.IDTExt", typeof(ol4gm).GetCustomAttribute<ProgIdAttribute>().Value);
            // Changing the Guid attribute in any way fails this assertion.
            Assert.Equal("C377FB97-6DE2-47E6-A609-BAAC3820ED8D", typeof(ol4gm).GetCustomAttribute<GuidAttribute>().Value);
            Assert.True(typeof(IDTExtensibility2).IsAssignableFrom(typeof(ol4gm)));
            Assert.True(typeof(Outlook.PropertyPage).IsAssignableFrom(typeof(AddinPropertyPage)));
        }

        [Fact]
        public void OnConnectionKeepsOutlookAndOffersTheOptionsPage()
        {
            var application = new Outlook.Application();
            var addin = new ol4gm();
            Array custom = new object[0];

            addin.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            try
            {
                Assert.Same(application, Field(addin, "m_olApplication"));
                Assert.NotNull(OutlookFactory.Application);
                // The existing comment below ties major version 11 to Outlook 2003.
                Assert.Equal(11, OutlookFactory.MajorVersion);
                // A version differing from the default shows it was read from the running Outlook
                // rather than left at its default.
                Assert.NotEqual(Shared.InstallHelpers.OutlookInfo.DefaultProductVersion, Shared.InstallHelpers.OutlookInfo.ProductVersion);
                // Exactly one: subscribing the options-page handler twice would show 2 here.
                Assert.Equal(1, PageHandlersOf(application, addin));
                // Outlook 2003 with its explorer's command bars: the menu and toolbar are made at once, not by the timer.
                Assert.NotNull(Field(addin, "mMenuAndToolbarItems"));
                Assert.Null(Field(addin, "timerActiveExplorerCommandBars"));
                Assert.Contains(ToolbarHook().GetInvocationList(), d => d.Target == addin);
            }
            finally
            {
                // Disconnecting in finally removes the add-in from the static toolbar hook even
                // when an assertion above fails.
                addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
        }

        [Fact]
        public void UnloadingTwiceReleasesEverythingOnce()
        {
            var application = new Outlook.Application();
            var addin = new ol4gm();
            Array custom = new object[0];
            addin.OnConnection(application, ext_ConnectMode.ext_cm_Startup, null, ref custom);

            // OnBeginShutdown and then OnDisconnection both unload, so the second call has to cope
            // with state the first already released.
            addin.OnBeginShutdown(ref custom);
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);

            Assert.Null(Field(addin, "m_olApplication"));
            Assert.Null(Field(addin, "m_olPropertyPages"));
            Assert.Null(Field(addin, "mMenuAndToolbarItems"));
            Assert.Equal(0, PageHandlersOf(application, addin));
            // The hook may be null once its last handler is gone, so both outcomes count as
            // released.
            Assert.True(ToolbarHook() == null || ToolbarHook().GetInvocationList().All(d => d.Target != addin));
            // The Options dialog opened after the unload gets no page from the add-in.
            Assert.Equal(0, ((Outlook.ApplicationClass)application).RaiseOptionsPagesAdd().Count);
            // The add-in's items are gone from the explorer's command bars.
            var bars = application.ActiveExplorer().CommandBars;
            // Looking up a command bar by a name that is not there gives null.
            Assert.Null(bars["RalneLia"]);
            Assert.Null(bars.FindControl(Tag: "ol4gmMenuToolsGeneral"));
        }

        [Fact]
        public void WithoutAnOutlookApplicationTheAddinStaysIdleAndUnloads()
        {
            var addin = new ol4gm();
            Array custom = new object[0];

            // A plain object is passed where Outlook would pass its Application, so the add-in has
            // no application to keep.
            addin.OnConnection(new object(), ext_ConnectMode.ext_cm_AfterStartup, null, ref custom);
            Assert.Null(Field(addin, "m_olApplication"));
            Assert.Null(Field(addin, "mMenuAndToolbarItems"));

            // The test passes as long as unloading an add-in that never set anything up throws
            // nothing.
            addin.OnBeginShutdown(ref custom);
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
        }
    }
}
