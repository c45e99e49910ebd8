/*
 * Drives the B-Scan (tab 0) and Matrix (tab 1) views of an ElementViewManager on a local Host.
 * Each test sets stored settings or controls, delivers datagrams through the Host's
 * CommunicationManager, then checks what the view wrote to the parameter server or storage, or
 * what it drew. Drawing is read back from the picture's background image after Refresh and Pump
 * have let the paint run. Tooltips are read by ToolTipAt, which fakes a mouse move and reads the
 * view's private tooltip by reflection, so the field name toolTip1 must match the view.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Lornevia.PerformancePrediction.TdElementInfo;
using Xunit;

public class DrawingTests
{
    /// <summary>
    /// Path prefixes on the parameter server: the beam former's values and the signal values of the
    /// communication manager.
    /// </summary>
    private const string BeamFormer = "local/BeamFormer/";
    private const string Signal = "local/NtrCommunicationManager/";

    private static Control View(ElementViewManager manager, int tab)
    {
        // The parent of the tab's pictureBox1, which is the control that ToolTipAt reads toolTip1
        // from.
        return Host.Find<TabControl>(manager, "ElementTabControl").TabPages[tab].Controls.Find("pictureBox1", true)[0].Parent;
    }

    /// <summary>
    /// The tooltip that the mouse at x, y over the picture shows.
    /// </summary>
    private static string ToolTipAt(Control view, int x, int y)
    {
        PictureBox picture = Host.Find<PictureBox>(view, "pictureBox1");
        // OnMouseMove is protected, so it is invoked by reflection to stand in for a real mouse
        // over the picture.
        typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(picture, new object[] { new MouseEventArgs(MouseButtons.None, 0, x, y, 0) });
        ToolTip toolTip = (ToolTip)view.GetType().GetField("toolTip1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
        return toolTip.GetToolTip(picture);
    }

    [Fact]
    public void BScanDrawsAReceivedPingWithTheLevelsOfTheScale()
    {
        using (Host host = Host.Local())
        {
            // With the grey scale the red channel of a pixel gives its level directly.
            host.Storage.SetValue("ScaleColor", (int)ScaleColorType.Grey);
            host.Server.Set(Signal + "TransducerElementCountY", 2);
            ElementViewManager manager = host.StartDebug(host.Activator());
            Host.Find<RadioButton>(manager, "ElementAmplitudeRadioButton").Checked = true;

            // Three amplitude elements, one per pixel column, with first sample 100 and factor 4;
            // at the bottom row they are expected at red 0, 127 and 255, and column 3, with no
            // element, stays 0.
            host.Communication.Deliver(Host.Datagram(0, 1, 1, 0, 100, 4, 2, new[] { new[] { 0.01f, 0.01f }, new[] { 0.1f, 0.1f }, new[] { 1f, 1f } }));

            Control view = View(manager, 0);
            view.Refresh();
            Host.Pump();
            Bitmap picture = (Bitmap)Host.Find<PictureBox>(view, "pictureBox1").BackgroundImage;
            int bottom = picture.Height - 1;
            Assert.Equal(40, picture.Width);
            Assert.Equal(new[] { 0, 127, 255, 0 }, new[] { 0, 1, 2, 3 }.Select(x => (int)picture.GetPixel(x, bottom).R));
            // Sample 104 is the first sample 100 plus one step of the factor 4, so the row two
            // pixels above the bottom is expected to show element 2's second sample.
            Assert.StartsWith("Element:2 Card:0 Sample:104 Value:1", ToolTipAt(view, 2, bottom - 2));
        }
    }

    [Fact]
    public void BScanLimitsAreShownAndKeptInTheUnitsOfTheChosenScale()
    {
        using (Host host = Host.Local())
        {
            ElementViewManager manager = host.StartDebug(host.Activator());
            TabPage page = Host.Find<TabControl>(manager, "ElementTabControl").TabPages[0];
            // Choose raises the commit event, as a user's pick does, so the view switches its
            // limits to this scale's units.
            Host.Choose(Host.Find<ComboBox>(page, "ScaleMethodComboBox"), 1);

            TextBox minimum = Host.Find<TextBox>(page, "MinTextBox");
            TextBox maximum = Host.Find<TextBox>(page, "MaxTextBox");
            // Typing each limit's own text back checks that the shown text parses to the same
            // value, so the limits come out as 1e-06 and 1000.
            Host.Type(minimum, minimum.Text);
            Host.Type(maximum, maximum.Text);
            Assert.Equal(new[] { "1e-06", "1000" }, new[] { minimum.Text, maximum.Text });
            manager.Close();

            // The storage keeps what SetValue is given, so this also checks that the view writes
            // doubles.
            Assert.Equal(new object[] { 1E-6, 1000.0 }, new[] { "ManualScaleMin", "ManualScaleMax" }.Select(host.Storage.GetValue));
        }
    }

    [Fact]
    public void BScanAsksForTheWindowThatFillsThePictureAtTheChosenPixelHeight()
    {
        using (Host host = Host.Local())
        {
            host.Storage.SetValue("SampleRange", 2000);
            host.Storage.SetValue("DuplicateSamplePixels", 4);
            ElementViewManager manager = host.StartDebug(host.Activator());
            Host.Find<RadioButton>(manager, "ElementAmplitudeRadioButton").Checked = true;
            int height = Host.Find<PictureBox>(View(manager, 0), "pictureBox1").Height;

            // Factor is samples per distinct pixel row, rounded: with height 400, 2000 × 4 / 400 =
            // 20, and the last sample is 100 + (403 / 4) × 20 - 1 = 2099, where (height + 3) / 4
            // rounds the row count up.
            int factor = (int)(2000.0 * 4 / height + 0.5);
            Assert.Equal(new[] { 100, factor, 100 + (height + 3) / 4 * factor - 1, (int)DecimationMethodType.Peak },
                new[] { "BITEFirstElementSample", "BITEDecimationFactor", "BITELastElementSample", "BITEDecimationMethod" }.Select(p => host.Value(BeamFormer + p)));

            Host.Find<NumericUpDown>(manager, "DuplicateSamplePixelsNumericUpDown").Value = 1;
            // With one pixel per sample and height 400 the factor is 5 and the last sample 100 +
            // 400 × 5 - 1 = 2099.
            factor = (int)(2000.0 / height + 0.5);
            Assert.Equal(factor, host.Value(BeamFormer + "BITEDecimationFactor"));
            Assert.Equal(100 + height * factor - 1, host.Value(BeamFormer + "BITELastElementSample"));

            Host.Find<RadioButton>(manager, "NoneRadioButton").Checked = true;
            Assert.Equal(0, host.Value(BeamFormer + "SpecialProcessing"));
        }
    }

    [Fact]
    public void MatrixShowsThePhaseRelativeToTheReferenceElementWrappedIntoHalfATurn()
    {
        using (Host host = Host.Local())
        {
            ElementViewManager manager = host.StartDebug(host.Activator());
            Host.Find<RadioButton>(manager, "radioButtonPhase").Checked = true;
            Assert.Equal(1, host.Value(BeamFormer + "BITEType"));
            // A unit complex value at the given angle, as [real, imaginary], which is how
            // Host.Datagram lays out one complex sample.
            Func<double, float[]> angle = degrees => new[] { (float)Math.Cos(degrees * Math.PI / 180), (float)Math.Sin(degrees * Math.PI / 180) };

            // Phases relative to element 0 at 170°: -170 - 170 = -340 wraps to 20, and 100 - 170 =
            // -70; the tooltips below step 30 pixels up per element.
            host.Communication.Deliver(Host.Datagram(1, 1, 1, 0, 100, 1000, 1, new[] { angle(170), angle(-170), angle(100) }));

            Control view = View(manager, 1);
            int bottom = Host.Find<PictureBox>(view, "pictureBox1").Height - 1;
            Assert.StartsWith("Element:0 Card:0 Value:0", ToolTipAt(view, 5, bottom - 5));
            Assert.StartsWith("Element:1 Card:0 Value:20", ToolTipAt(view, 5, bottom - 35));
            Assert.StartsWith("Element:2 Card:0 Value:-70", ToolTipAt(view, 5, bottom - 65));
        }
    }

    [Fact]
    public void MatrixScrolledToTheLastColumnsIsDrawnInTheSP90Layout()
    {
        using (Host host = Host.Local())
        {
            host.Server.Set(Signal + "SystemName", "SP90");
            HostStandIns.ConfigurationStorage matrix = (HostStandIns.ConfigurationStorage)host.Storage.OpenKey("MatrixView");
            matrix.SetValue("ElementWidthPixels", 97);
            matrix.SetValue("ScaleMethod", (int)Double2LevelConverter.ScaleMethodType.Linear);
            matrix.SetValue("ScaleColor", (int)ScaleColorType.Grey);
            ElementViewManager manager = host.StartDebug(host.Activator());
            Host.Find<RadioButton>(manager, "radioButtonAmplitude").Checked = true;
            // Values 1 to 800 fill the 40 columns by 20 rows of the layout, with element i holding
            // i + 1.
            host.Communication.Deliver(Host.Datagram(0, 1, 1, 0, 100, 1000, 1, Enumerable.Range(1, 800).Select(v => new[] { (float)v }).ToArray()));

            Host.Find<TabControl>(manager, "ElementTabControl").SelectedIndex = 1;
            Control view = View(manager, 1);
            int width = Host.Find<PictureBox>(view, "pictureBox1").Width;
            // The leftmost column when scrolled fully right: with width 400, 400 / 97 = 4 columns
            // fit, so last is 36.
            int last = 40 - width / 97;
            HScrollBar scroll = Host.Find<HScrollBar>(view, "hScrollBar1");
            scroll.Value = last;
            // Setting Value does not raise Scroll in WinForms, so the protected OnScroll is
            // invoked by reflection with EndScroll.
            typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(scroll, new object[] { new ScrollEventArgs(ScrollEventType.EndScroll, last) });
            view.Refresh();
            Host.Pump();

            // The top left cell is column "last", top row: element (40 - last) * 20 - 20.
            Bitmap picture = (Bitmap)Host.Find<PictureBox>(view, "pictureBox1").BackgroundImage;
            // With last 36 the top left element is 4 × 20 - 20 = 60, expected at red (int)(60 /
            // 799.0 × 255) = 19.
            Assert.Equal((int)(((40 - last) * 20 - 20) / 799.0 * 255), picture.GetPixel(0, 0).R);
        }
    }

    [Fact]
    public void MatrixAmplitudeKeepsItsScaleMethodAndReturnsToItFromPhase()
    {
        using (Host host = Host.Local())
        {
            ((HostStandIns.ConfigurationStorage)host.Storage.OpenKey("MatrixView")).SetValue("ScaleMethod", (int)Double2LevelConverter.ScaleMethodType.Linear);
            ElementViewManager manager = host.StartDebug(host.Activator());
            TabPage page = Host.Find<TabControl>(manager, "ElementTabControl").TabPages[1];
            ComboBox method = Host.Find<ComboBox>(page, "scaleMethodComboBox");
            Host.Find<RadioButton>(manager, "radioButtonAmplitude").Checked = true;
            // The stored Linear scale is expected to show as index 1 of the list.
            Assert.Equal(1, method.SelectedIndex);

            Host.Choose(method, 0);
            Host.Find<RadioButton>(manager, "radioButtonPhase").Checked = true;
            Host.Find<RadioButton>(manager, "radioButtonAmplitude").Checked = true;
            // The choice made under amplitude must survive a switch to phase and back.
            Assert.Equal(0, method.SelectedIndex);
        }
    }

    [Fact]
    public void MatrixAveragesTheRangeAndWritesTheGeneratorAndTransmitPulse()
    {
        using (Host host = Host.Local())
        {
            ElementViewManager manager = host.StartDebug(host.Activator());
            Host.Find<RadioButton>(manager, "radioButtonAmplitude").Checked = true;
            // One decimated sample of factor 1000 averages samples 100 to 1099, so last is 100 +
            // 1000 - 1.
            Assert.Equal(new[] { 2, 100, 1000, 1099, (int)DecimationMethodType.Average },
                new[] { "SpecialProcessing", "BITEFirstElementSample", "BITEDecimationFactor", "BITELastElementSample", "BITEDecimationMethod" }.Select(p => host.Value(BeamFormer + p)));

            Host.Find<NumericUpDown>(manager, "amplitudeUpDown").Value = 2.5m;
            Host.Find<NumericUpDown>(manager, "frequencyUpDown").Value = 80000;
            Host.Find<RadioButton>(manager, "radioVoltage").Checked = true;
            Assert.Equal(new object[] { 2.5f, 80000f, 0 }, new[] { "BITETestSignalAmplitude", "BITETestSignalFrequency", "BITETxVoltageCurrent" }.Select(p => host.Server.Get(Signal + p)));

            // Writing the server value must move the view's radio buttons, so the view follows the
            // server as well as writing to it.
            host.Server.Set(Signal + "BITETxVoltageCurrent", 1);
            Assert.True(Host.Find<RadioButton>(manager, "radioCurrent").Checked);
        }
    }

    [Fact]
    public void AMistypedEntryLeavesThePreviousValue()
    {
        using (Host host = Host.Local())
        {
            ElementViewManager manager = host.StartDebug(host.Activator());
            Host.Find<RadioButton>(manager, "ElementAmplitudeRadioButton").Checked = true;

            TextBox startSample = Host.Find<TextBox>(manager, "StartSampleTextBox");
            // A text that is not a number puts the box back to 100 and leaves the server value
            // unchanged.
            Host.Type(startSample, "12a");
            Assert.Equal("100", startSample.Text);
            Assert.Equal(100, host.Value(BeamFormer + "BITEFirstElementSample"));

            TextBox maximum = Host.Find<TextBox>(Host.Find<TabControl>(manager, "ElementTabControl").TabPages[1], "maxTextBox");
            // A number the view refuses also leaves the box at its previous value, expected here
            // as 60.0.
            Host.Type(maximum, "-7000");
            Assert.Equal("60.0", maximum.Text);
        }
    }
}
