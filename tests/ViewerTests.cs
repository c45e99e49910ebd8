/*
 * Drives the element viewer through a Host helper that sets up a remote or local environment,
 * finds WinForms controls by name, changes them and checks the parameter values the host records.
 * The remote tests cover which transceiver a viewer binds and that it runs with no configuration
 * storage. The local tests cover how the two tabs' modes exclude each other and how settings carry
 * over from one view to the next.
 */
using System.Windows.Forms;
using Lornevia.PerformancePrediction.TdElementInfo;
using Xunit;

public class ViewerTests
{
    /// <summary>
    /// Prefix for remote parameter paths; a transceiver name and then a parameter name are appended
    /// to it.
    /// </summary>
    private const string Manager = "R/TransceiverMgr/";

    [Fact]
    public void RemoteViewerBindsThePreferredTransceiverElseTheFirstAcceptedName()
    {
        // The host offers three names; a viewer asked for a name binds that one, while an unnamed
        // viewer is expected to skip Unknown and bind MBESTransceiver.
        using (Host host = Host.Remote(23401, "Unknown", "MBESTransceiver", "SMSTransceiver"))
        {
            ElementViewManager preferred = host.Viewer("SMSTransceiver");
            Host.Find<RadioButton>(preferred, "ElementAmplitudeRadioButton").Checked = true;
            // Amplitude mode writes 2 to SpecialProcessing of the bound transceiver only; the
            // other transceiver stays at 0.
            Assert.Equal(2, host.Value(Manager + "SMSTransceiver/SpecialProcessing"));
            Assert.Equal(0, host.Value(Manager + "MBESTransceiver/SpecialProcessing"));
            preferred.Close();

            // With no name given, the value 2 is expected on MBESTransceiver and SMSTransceiver is
            // expected to read 0 again.
            ElementViewManager first = host.Viewer();
            Host.Find<RadioButton>(first, "ElementAmplitudeRadioButton").Checked = true;
            Assert.Equal(2, host.Value(Manager + "MBESTransceiver/SpecialProcessing"));
            Assert.Equal(0, host.Value(Manager + "SMSTransceiver/SpecialProcessing"));
        }
    }

    [Fact]
    public void RemoteViewerStartsWithoutAConfigurationStorage()
    {
        using (Host host = Host.Remote(23401, "MBESTransceiver"))
        {
            ElementViewManager viewer = (ElementViewManager)Program.CreateObject("Lornevia.TdElementInfo.ElementViewer");
            // The null second argument is the configuration storage; the viewer must still
            // activate and write the mode.
            viewer.Initialize(new object[] { host.RunContext, null });
            viewer.Activate(0);

            // In this viewer the amplitude button is found as radioButtonAmplitude, not
            // ElementAmplitudeRadioButton.
            Host.Find<RadioButton>(viewer, "radioButtonAmplitude").Checked = true;
            Assert.Equal(2, host.Value(Manager + "MBESTransceiver/SpecialProcessing"));
        }
    }

    [Fact]
    public void AModeChosenOnOneTabSetsTheOtherTabToNone()
    {
        using (Host host = Host.Local())
        {
            ElementViewManager view = host.StartDebug(host.Activator());
            RadioButton bScanAmplitude = Host.Find<RadioButton>(view, "ElementAmplitudeRadioButton");
            RadioButton matrixPhase = Host.Find<RadioButton>(view, "radioButtonPhase");

            bScanAmplitude.Checked = true;
            // Choosing matrix phase sets the B-scan tab to None, yet SpecialProcessing stays 2 and
            // BITEType becomes 1.
            matrixPhase.Checked = true;
            Assert.True(Host.Find<RadioButton>(view, "NoneRadioButton").Checked);
            Assert.Equal(2, host.Value("local/BeamFormer/SpecialProcessing"));
            Assert.Equal(1, host.Value("local/BeamFormer/BITEType"));

            // Choosing B-scan amplitude again sets the matrix tab to none and returns BITEType to
            // 0.
            bScanAmplitude.Checked = true;
            Assert.True(Host.Find<RadioButton>(view, "radioButtonNone").Checked);
            Assert.Equal(2, host.Value("local/BeamFormer/SpecialProcessing"));
            Assert.Equal(0, host.Value("local/BeamFormer/BITEType"));
        }
    }

    [Fact]
    public void SettingsOfBothTabsAreSavedWhenTheViewClosesAndShownByTheNextView()
    {
        using (Host host = Host.Local())
        {
            // The same activator is reused so the second view can read what the first saved on
            // close.
            BiteActivator activator = host.Activator();
            ElementViewManager view = host.StartDebug(activator);
            Host.Find<NumericUpDown>(view, "DuplicateSamplePixelsNumericUpDown").Value = 5;
            Host.Find<RadioButton>(view, "ManualRadioButton").Checked = true;
            Host.Find<NumericUpDown>(view, "elementWidthUpDown").Value = 9;
            Host.Find<RadioButton>(view, "radioButtonManual").Checked = true;
            view.Close();

            view = host.StartDebug(activator);
            Assert.Equal(5, Host.Find<NumericUpDown>(view, "DuplicateSamplePixelsNumericUpDown").Value);
            Assert.True(Host.Find<RadioButton>(view, "ManualRadioButton").Checked);
            Assert.Equal(9, Host.Find<NumericUpDown>(view, "elementWidthUpDown").Value);
            Assert.True(Host.Find<RadioButton>(view, "radioButtonManual").Checked);
            // The matrix width is stored under the MatrixView key as ElementWidthPixels.
            Assert.Equal(9, ((HostStandIns.ConfigurationStorage)host.Storage.OpenKey("MatrixView")).GetValue("ElementWidthPixels"));
        }
    }
}
