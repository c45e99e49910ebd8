/*
 * Tests a BiteActivator on a local Host: StartDebug opens one debug view, hands back that same
 * view while it is open and builds a new one after it closes, and the beam former's
 * SpecialProcessing value on the parameter server follows the view. The class also subscribes
 * itself to that value, so its NotifyValueChanged can run onWrite at the moment the view writes
 * it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.PerformancePrediction.TdElementInfo;
using Xunit;

public class ActivatorTests : IParameterSubscriber2
{
    /// <summary>
    /// Run on every value notification of the subscription; it stays null in the first test, so
    /// notifications there do nothing.
    /// </summary>
    private Action onWrite;

    void IParameterSubscriber2.NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
    {
    }

    void IParameterSubscriber2.NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
    {
        if (onWrite != null)
            onWrite();
    }

    [Fact]
    public void StartDebugOpensTheLocalViewAndClosingLetsTheNextStartBuildANewOne()
    {
        using (Host host = Host.Local())
        {
            BiteActivator activator = host.Activator();
            ElementViewManager view = host.StartDebug(activator);

            Assert.Equal(new[] { "B-Scan", "Matrix" }, Host.Find<TabControl>(view, "ElementTabControl").TabPages.Cast<TabPage>().Select(p => p.Text));
            Host.Find<RadioButton>(view, "ElementAmplitudeRadioButton").Checked = true;
            // Checking the amplitude button writes 2; closing the view at 341 writes 0 again.
            Assert.Equal(2, host.Value("local/BeamFormer/SpecialProcessing"));

            Assert.Same(view, host.StartDebug(activator));
            view.Close();
            Assert.Equal(0, host.Value("local/BeamFormer/SpecialProcessing"));
            Assert.NotSame(view, host.StartDebug(activator));

            int result;
            // Any name but ViewClosing is expected to give -5, while ViewClosing gives 0.
            activator.SetParameter_r("Other", null, out result);
            Assert.Equal(-5, result);
            activator.SetParameter_r("ViewClosing", null, out result);
            Assert.Equal(0, result);
            int count;
            activator.GetParameterCount_r(out count, out result);
            Assert.Equal(0, count);
        }
    }

    [Fact]
    public void DataArrivingWhileTheDebugViewStartsShowsItsTimeInTheTitle()
    {
        using (Host host = Host.Local())
        {
            BiteActivator activator = host.Activator();
            // Starting from 2 gives the view's start a value to write back, and the subscription
            // below turns that write into a call of onWrite.
            host.Server.Set("local/BeamFormer/SpecialProcessing", 2);
            int cookie = 0, error = 0;
            host.Server.Subscribe_r("local/BeamFormer/SpecialProcessing", this, ref cookie, ref error);
            // The view's start writes SpecialProcessing back to Normal; a ping arrives right then.
            onWrite = () => host.Communication.Deliver(Host.Datagram(0, 1, 1, 0, 100, 1, 1, new[] { new[] { 1f } }));

            // The view is built by hand with an empty title, so a title starting with "BITE  " can
            // only come from the datagram delivered during Activate.
            ElementViewManager view = new ElementViewManager();
            view.Text = "";
            view.Initialize(new object[] { host.RunContext, host.Storage, activator, null });
            view.Activate(0);
            // Lets queued work run before the title is read.
            Host.Pump();
            Assert.StartsWith("BITE  ", view.Text);
        }
    }
}
