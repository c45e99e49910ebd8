using System.Linq;
using System.Windows.Forms;
using Lornevia.PerformancePrediction.TdElementInfo;
using Xunit;

public class ActivatorTests
{
    [Fact]
    public void StartDebugOpensTheLocalViewAndClosingLetsTheNextStartBuildANewOne()
    {
        using (Host host = Host.Local())
        {
            BiteActivator activator = host.Activator();
            ElementViewManager view = host.StartDebug(activator);

            Assert.Equal(new[] { "B-Scan", "Matrix" }, Host.Find<TabControl>(view, "ElementTabControl").TabPages.Cast<TabPage>().Select(p => p.Text));
            Host.Find<RadioButton>(view, "ElementAmplitudeRadioButton").Checked = true;
            Assert.Equal(2, host.Value("local/BeamFormer/SpecialProcessing"));

            Assert.Same(view, host.StartDebug(activator));
            view.Close();
            Assert.Equal(0, host.Value("local/BeamFormer/SpecialProcessing"));
            Assert.NotSame(view, host.StartDebug(activator));

            int result;
            activator.SetParameter_r("Other", null, out result);
            Assert.Equal(-5, result);
            activator.SetParameter_r("ViewClosing", null, out result);
            Assert.Equal(0, result);
            int count;
            activator.GetParameterCount_r(out count, out result);
            Assert.Equal(0, count);
        }
    }
}
