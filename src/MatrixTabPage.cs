/*
 * Lays a settings column 160 pixels wide to the left of a MatrixView and forwards setting changes
 * to that viewer through SetInfo under string keys. LoadConfiguration reads saved settings from
 * the "MatrixView" storage key, builds the viewer, then positions, fills and attaches the
 * controls; Stop writes the same settings back and stops the viewer. The other IObjectRunControl
 * calls go to the viewer when it exists. Manual scale limits are kept as linear magnitudes and
 * shown either as plain numbers or in dB, with a separate pair stored for each scale method so
 * switching method swaps them. Phase mode forces the linear method and restores the earlier one
 * when amplitude mode returns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommand;
using Lornevia.CommonAndInterfaces.Utility;

using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
	public class MatrixTabPage : System.Windows.Forms.TabPage, IObjectRunControl {
		#region Private members
		/// <summary>
		/// Defaults used when no stored value is read; startSample and sampleRange must fit the
		/// track bar ranges set in InitializeComponent (0..40000 and 10..40000), or assigning them
		/// to the track bars fails.
		/// </summary>
		private int startSample = 100;
		private int sampleRange = 1000;
		private bool autoScale = true;
		/// <summary>
		/// Active manual limits, held as linear magnitudes; in logarithmic mode they are shown and
		/// typed in dB.
		/// </summary>
		private double manualScaleMin = 0.000001;
		private double manualScaleMax = 1000.0;
		/// <summary>
		/// Limits of the inactive scale method, swapped in and out by
		/// OnScaleMethodComboBoxSelectionChangeCommitted; manualScaleMinLin starts at the default
		/// 0.
		/// </summary>
		private double manualScaleMinLin;
		private double manualScaleMinLog = 0.000001;
		private double manualScaleMaxLin = 1000.0;
		private double manualScaleMaxLog = 1000.0;
		private int elementWidthPixels = 15;
		private int elementHeightPixels = 30;
		private ScaleColorType scaleColor = ScaleColorType.Color256;

		private System.Windows.Forms.GroupBox modeGroupBox;
		public System.Windows.Forms.RadioButton radioButtonNone;
		private System.Windows.Forms.RadioButton radioButtonAmplitude;
		private System.Windows.Forms.RadioButton radioButtonPhase;

		private System.Windows.Forms.GroupBox startAveragingGroupBox;
		private System.Windows.Forms.TrackBar startAveragingTrackBar;
		private System.Windows.Forms.TextBox startAveragingTextBox;
		private System.Windows.Forms.Label startAveragingMeterLabel;

		private System.Windows.Forms.GroupBox averagingRangeGroupBox;
		private System.Windows.Forms.TrackBar averagingRangeTrackBar;
		private System.Windows.Forms.TextBox averagingRangeTextBox;
		private System.Windows.Forms.Label averagingRangeMeterLabel;

		private System.Windows.Forms.GroupBox scaleGroupBox;
		private System.Windows.Forms.RadioButton radioButtonAutomatic;
		private System.Windows.Forms.RadioButton radioButtonManual;
		private System.Windows.Forms.Label minLabel;
		private System.Windows.Forms.TextBox minTextBox;
		private System.Windows.Forms.Label maxLabel;
		private System.Windows.Forms.TextBox maxTextBox;
		private System.Windows.Forms.ComboBox scaleMethodComboBox;
		private Lornevia.PerformancePrediction.TdElementInfo.Double2LevelConverter.ScaleMethodType scaleMethod;

		private System.Windows.Forms.ComboBox scaleColorComboBox;

		private System.Windows.Forms.GroupBox elementSizeGroupBox;
		private System.Windows.Forms.Label widthLabel;
		private System.Windows.Forms.Label heightLabel;
		private System.Windows.Forms.NumericUpDown elementWidthUpDown;
		private System.Windows.Forms.NumericUpDown elementHeightUpDown;

		private BITEModeType biteMode;
		MatrixView matrixViewer;
		/// <summary>
		/// Layout computed by OnSize, kept here so a viewer created later in LoadConfiguration can
		/// take it.
		/// </summary>
		private System.Drawing.Point matrixViewerLocation;
		private System.Drawing.Size matrixViewerSize;
		private System.Windows.Forms.GroupBox groupBoxGenerator;

		private const int MenuFieldWidth = 160;
		private const string ManualScaleFormat = "g5";
		/// <summary>
		/// Non-null only between a successful open in LoadConfiguration and the next Stop, so
		/// settings are written back at most once per load.
		/// </summary>
		private ParamStg configStorage = null;
		/// <summary>
		/// Set by SetLocal; when true the metre labels stay empty, and the flag is handed to the
		/// viewer's constructor, so SetLocal only takes effect if it is called before
		/// LoadConfiguration.
		/// </summary>
		private bool locallyActivated;

		/// <summary>
		/// Combo box texts; the order they are added in gives the index that is cast straight to
		/// ScaleMethodType or ScaleColorType.
		/// </summary>
		private const string LogarithmicScaleString = "Logarithmic Scale";
		private const string LinearScaleString = "Linear Scale";
		private const string GreyScaleColorString = "Grey Scale";
		private const string Color64ScaleColorString = "64 Colors Scale";
		private const string Color256ScaleColorString = "256 Colors Scale";

		private System.Windows.Forms.NumericUpDown amplitudeUpDown;
		private System.Windows.Forms.NumericUpDown frequencyUpDown;
		private System.Windows.Forms.Label amplitudeLabel;
		private System.Windows.Forms.Label frequencyLabel;
		private object topLevel;
		private System.Windows.Forms.GroupBox groupPulse;
		private System.Windows.Forms.RadioButton radioVoltage;
		private System.Windows.Forms.RadioButton radioCurrent;

		/// <summary>
		/// Scale method remembered for amplitude mode while phase mode forces Linear.
		/// </summary>
		Double2LevelConverter.ScaleMethodType lastAmplitudeScaleMethod;

		#endregion

		/// <summary>
		/// Stores the top-level object, which is passed on to the viewer when LoadConfiguration
		/// creates it.
		/// </summary>
		public MatrixTabPage(object TopLevel)
		{
			topLevel = TopLevel;
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Show();
			if (matrixViewer != null)
			matrixViewer.Show();
		}

		/// <summary>
		/// Gives the viewer everything right of the settings column; e.g. a 900x600 page puts it at
		/// (160,0) with size 740x600.
		/// </summary>
		private void OnSize(object sender, System.EventArgs e)
		{
			matrixViewerLocation =  new Point(MenuFieldWidth,0);
			matrixViewerSize = new  Size(this.Width - MenuFieldWidth, this.Height);
			if (matrixViewer != null)
			{
				matrixViewer.Location = matrixViewerLocation;
				matrixViewer.Size = matrixViewerSize;

				//The background is accidentally erased after something
				//pops up on top of the display area.
				matrixViewer.Refresh();
			}
		}

		public void SetLocal()
		{
			locallyActivated = true;
		}

		#region IObjectRunControl Members

		/// <summary>
		/// Viewer calls are skipped until LoadConfiguration has created it.
		/// </summary>
		public void Start()
		{
			if (matrixViewer != null)
			matrixViewer.Start();
		}

		/// <summary>
		/// Must run before the viewer calls and before any handler can fire, since the handlers
		/// call matrixViewer.SetInfo without a null check. If the argument is not an
		/// IStructuredParameterStorage, the resulting exception is logged, the defaults stay,
		/// configStorage stays null, and the viewer still gets built. Values read before a failing
		/// read are kept.
		/// </summary>
		public void LoadConfiguration(Object pUnkConfigManager)
		{
			try
			{
				IStructuredParameterStorage iStg = pUnkConfigManager as IStructuredParameterStorage;
				configStorage = new ParamStg(iStg.OpenKey("MatrixView") as IStructuredParameterStorage);

				startSample = configStorage.GetLongValue("StartSample", startSample);
				sampleRange = configStorage.GetLongValue("SampleRange", sampleRange);
				autoScale = configStorage.GetBoolValue("AutoScale", autoScale);
				scaleMethod = (Double2LevelConverter.ScaleMethodType)configStorage.GetLongValue("ScaleMethod", (int)scaleMethod);
				manualScaleMin = configStorage.GetDoubleValue("ManualScaleMin", manualScaleMin);
				manualScaleMax = configStorage.GetDoubleValue("ManualScaleMax", manualScaleMax);
				scaleColor = (ScaleColorType)configStorage.GetLongValue("ScaleColor", (int)scaleColor);
				elementWidthPixels = configStorage.GetLongValue("ElementWidthPixels", elementWidthPixels);
				elementHeightPixels = configStorage.GetLongValue("ElementHeightPixels", elementHeightPixels);
			}
			catch (Exception e)
			{
				MsgLog.LogDebugMessage("MatrixTabPage Exception in LoadConfiguration" + e.Message);
			}
			
			// The viewer is made before the controls are filled because setting Checked or Value
			// below raises handlers that call matrixViewer.SetInfo.
			matrixViewer = new MatrixView(topLevel,this,biteMode,startSample,sampleRange,
				DecimationMethodType.Average,autoScale,manualScaleMin,manualScaleMax,
				scaleMethod,scaleColor,elementWidthPixels,elementHeightPixels,locallyActivated);
			this.Controls.Add(matrixViewer);

			matrixViewer.Location = matrixViewerLocation;
			matrixViewer.Size= matrixViewerSize;

			//Menu field
			int menuItemPos = 13;
			// menuBottom is the running top edge of the next group box; each box sits 5 pixels
			// below the one before, so the boxes start at 5, 89, 153, 217, 369, 418 and 484.
			int menuBottom = 5;
			const int menuIndent = 6;
			const int menuIndent2 = 22;
			const int menuHeight = 17;
			const int menuControlHeight = 19;
			int gbHeight;

			// Mode controls
			gbHeight = 79;
			this.Controls.Add(modeGroupBox);
			modeGroupBox.Location = new System.Drawing.Point(3,menuBottom);
			modeGroupBox.Size = new System.Drawing.Size(MenuFieldWidth-6, gbHeight);
			radioButtonNone.Location = new System.Drawing.Point(menuIndent,menuItemPos);
			menuItemPos += menuControlHeight;
			radioButtonAmplitude.Location = new System.Drawing.Point(menuIndent,menuItemPos);
			menuItemPos += menuControlHeight;
			radioButtonPhase.Location = new System.Drawing.Point(menuIndent,menuItemPos);
			menuItemPos += menuControlHeight;

			// Setting Checked raises OnModeRadioButtonChanged, which sends the mode to the viewer.
			if (biteMode == BITEModeType.ElementAmplitude)
				this.radioButtonAmplitude.Checked = true;
			else
				this.radioButtonNone.Checked = true;
			
			modeGroupBox.Controls.Add(radioButtonNone);
			modeGroupBox.Controls.Add(radioButtonAmplitude);
			modeGroupBox.Controls.Add(radioButtonPhase);

			// Start Averaging Controls
			menuBottom += gbHeight +5;
			gbHeight = 59;
			this.Controls.Add(startAveragingGroupBox);
			startAveragingGroupBox.Location = new System.Drawing.Point(3,menuBottom);
			startAveragingGroupBox.Size = new System.Drawing.Size(MenuFieldWidth-6, gbHeight);
			startAveragingGroupBox.Controls.Add(this.startAveragingTrackBar);
			startAveragingGroupBox.Controls.Add(this.startAveragingTextBox);
			startAveragingGroupBox.Controls.Add(this.startAveragingMeterLabel);

			startAveragingTrackBar.Location = new System.Drawing.Point(3,15);
			startAveragingTrackBar.Size = new System.Drawing.Size(102,35);
			// TrackBar.Scroll fires only for user moves, so this assignment does not call
			// OnStartAveragingChanged; the viewer already received startSample through its
			// constructor.
			startAveragingTrackBar.Value = startSample;

			startAveragingTextBox.Location = new Point(106,14);
			startAveragingTextBox.Size = new System.Drawing.Size(45,17);
			startAveragingTextBox.Text = startSample.ToString();

			startAveragingMeterLabel.Location = new Point(106,37);
			startAveragingMeterLabel.Size = new System.Drawing.Size(45,17);
			// The label multiplies the sample count by 0.01184 and shows one decimal below 2000
			// samples and none above, e.g. 100 gives "(1.2m)" and 5000 gives "(59m)".
			if (!locallyActivated)
			{
				if (startSample < 2000)
					startAveragingMeterLabel.Text = "(" + ((Convert.ToDouble(startSample)*0.01184).ToString("f1") + "m)");
				else
					startAveragingMeterLabel.Text = "(" + ((Convert.ToDouble(startSample)*0.01184).ToString("f0") + "m)");
			}

			// Averaging Range Controls
			menuBottom += gbHeight + 5;
			gbHeight = 59;

			this.Controls.Add(averagingRangeGroupBox);
			averagingRangeGroupBox.Location = new System.Drawing.Point(3,menuBottom);
			averagingRangeGroupBox.Size = new System.Drawing.Size(MenuFieldWidth-6, gbHeight);
			averagingRangeGroupBox.Controls.Add(this.averagingRangeTrackBar);
			averagingRangeGroupBox.Controls.Add(this.averagingRangeTextBox);
			averagingRangeGroupBox.Controls.Add(this.averagingRangeMeterLabel);

			averagingRangeTrackBar.Location = new Point(3,15);
			averagingRangeTrackBar.Size = new System.Drawing.Size(102,35);
			averagingRangeTrackBar.Value = sampleRange;
			averagingRangeTextBox.Location = new Point(106,14);
			averagingRangeTextBox.Size = new System.Drawing.Size(45,17);

			averagingRangeTextBox.Text = sampleRange.ToString();
			averagingRangeMeterLabel.Location = new Point(106,37);
			averagingRangeMeterLabel.Size = new System.Drawing.Size(45,17);
			if (!locallyActivated)
			{
				if (sampleRange < 2000)
					averagingRangeMeterLabel.Text = "(" + ((Convert.ToDouble(sampleRange)*0.01184).ToString("f1") + "m)");
				else
					averagingRangeMeterLabel.Text = "(" + ((Convert.ToDouble(sampleRange)*0.01184).ToString("f0") + "m)");
			}

			// Scale controls
			menuBottom += gbHeight + 5;
			gbHeight = 147;
			this.Controls.Add(scaleGroupBox);
			scaleGroupBox.Location = new System.Drawing.Point(3,menuBottom);
			scaleGroupBox.Size = new System.Drawing.Size(MenuFieldWidth-6, gbHeight);

			menuItemPos = 13;
			this.radioButtonAutomatic.Location = new System.Drawing.Point(menuIndent,menuItemPos);
			menuItemPos += menuControlHeight;
			this.radioButtonManual.Location = new System.Drawing.Point(menuIndent,menuItemPos);
			// Only the Automatic button has a handler; checking Manual raises it when Automatic
			// unchecks, and a fresh Manual check leaves the min and max boxes enabled.
			if (autoScale)
				this.radioButtonAutomatic.Checked = true;
			else
				this.radioButtonManual.Checked = true;

			menuItemPos += menuIndent2+3;
			minLabel.Location = new System.Drawing.Point(menuIndent2,menuItemPos);
			minLabel.Size = new System.Drawing.Size(80,17);

			minTextBox.Location = new System.Drawing.Point(105,menuItemPos);
			minTextBox.Size = new System.Drawing.Size(MenuFieldWidth-minTextBox.Location.X-3,menuHeight);
			// Fills the min box in the units of the current method, so scaleMethod must already be
			// loaded.
			SetMinText();

			menuItemPos += menuControlHeight;
			maxLabel.Location = new System.Drawing.Point(menuIndent2,menuItemPos);
			maxLabel.Size = new System.Drawing.Size(80,17);

			maxTextBox.Location = new System.Drawing.Point(105,menuItemPos);
			maxTextBox.Size = new System.Drawing.Size(MenuFieldWidth-maxTextBox.Location.X-3,menuHeight);
			SetMaxText();

			menuItemPos += menuControlHeight+1;
			scaleMethodComboBox.Location = new Point(menuIndent,menuItemPos);
			scaleMethodComboBox.Size = new Size(MenuFieldWidth-6*2-3,menuHeight);
            scaleMethodComboBox.Items.AddRange(new object[] {
            LogarithmicScaleString,
            LinearScaleString});
			// SelectionChangeCommitted is not raised by code, so the handler is called directly;
			// with no method change yet it swaps no limits and only sets labels, texts and viewer
			// values.
			scaleMethodComboBox.SelectedIndex = (int)scaleMethod;
			OnScaleMethodComboBoxSelectionChangeCommitted(null, EventArgs.Empty);


			menuItemPos += menuControlHeight+3;
			scaleColorComboBox.Location = new Point(menuIndent,menuItemPos);
			scaleColorComboBox.Size = new Size(MenuFieldWidth-6*2-3,menuHeight);
            scaleColorComboBox.Items.AddRange(new object[] {
            GreyScaleColorString,
            Color64ScaleColorString,
            Color256ScaleColorString});
			// No handler runs here; the colour reached the viewer through its constructor.
			scaleColorComboBox.SelectedIndex = (int)scaleColor;

			scaleGroupBox.Controls.Add(radioButtonAutomatic);
			scaleGroupBox.Controls.Add(radioButtonManual);
			scaleGroupBox.Controls.Add(minLabel);
			scaleGroupBox.Controls.Add(maxLabel);
			scaleGroupBox.Controls.Add(minTextBox);
			scaleGroupBox.Controls.Add(maxTextBox);
			scaleGroupBox.Controls.Add(scaleMethodComboBox);
			scaleGroupBox.Controls.Add(scaleColorComboBox);

			//Element size
			menuBottom += gbHeight + 5;
			gbHeight = 44;
			this.Controls.Add(elementSizeGroupBox);
			elementSizeGroupBox.Location = new System.Drawing.Point(3,menuBottom);
			elementSizeGroupBox.Size = new System.Drawing.Size(MenuFieldWidth-6, gbHeight);

			menuItemPos = 18;
			widthLabel.Location = new System.Drawing.Point(menuIndent-3,menuItemPos+2);
			widthLabel.Size = new System.Drawing.Size(42,menuHeight);
			elementWidthUpDown.Location = new System.Drawing.Point(38,menuItemPos-1);
			elementWidthUpDown.Size = new System.Drawing.Size(36,menuHeight);
			// NumericUpDown raises ValueChanged when the value actually changes, which sends the
			// size to the viewer.
			elementWidthUpDown.Value = elementWidthPixels;
			heightLabel.Location = new System.Drawing.Point(menuIndent+71,menuItemPos+2);
			heightLabel.Size = new System.Drawing.Size(42,menuHeight);
			elementHeightUpDown.Location = new System.Drawing.Point(115,menuItemPos-1);
			elementHeightUpDown.Size = new System.Drawing.Size(36,menuHeight);
			elementHeightUpDown.Value = elementHeightPixels;

			elementSizeGroupBox.Controls.Add(elementWidthUpDown);
			elementSizeGroupBox.Controls.Add(elementHeightUpDown);
			elementSizeGroupBox.Controls.Add(widthLabel);
			elementSizeGroupBox.Controls.Add(heightLabel);

			//Generator
			menuBottom += gbHeight + 5;
			gbHeight = 61;
			this.Controls.Add(groupBoxGenerator);
			groupBoxGenerator.Location = new System.Drawing.Point(3,menuBottom);
			groupBoxGenerator.Size = new System.Drawing.Size(MenuFieldWidth-6, gbHeight);

			menuItemPos = 18;
			amplitudeLabel.Location = new Point(3,menuItemPos);
			amplitudeLabel.Size = new Size(74,menuHeight);
			amplitudeUpDown.Location = new System.Drawing.Point(90,menuItemPos-3);
			amplitudeUpDown.Size = new System.Drawing.Size(MenuFieldWidth-amplitudeUpDown.Location.X-3,menuHeight);
			amplitudeUpDown.Value = new decimal(0.0);

			// The second generator row sits one control height plus 4 pixels below the first, at y
			// 41.
			menuItemPos = 18+menuControlHeight+4;
			frequencyLabel.Location = new Point(3,menuItemPos);
			frequencyLabel.Size = new Size(74,menuHeight);
			frequencyUpDown.Location = new System.Drawing.Point(90,menuItemPos-3);
			frequencyUpDown.Size = new System.Drawing.Size(MenuFieldWidth-frequencyUpDown.Location.X-3,menuHeight);
			// Maximum is set before Minimum and Value so that 90000 lies inside 70000..120000 when
			// assigned; a value outside the range would make the NumericUpDown throw.
			frequencyUpDown.Maximum = new decimal((double)120000);
			frequencyUpDown.Minimum = new decimal((double)70000);
			frequencyUpDown.Value = new decimal((double)90000);

			groupBoxGenerator.Controls.Add(amplitudeUpDown);
			groupBoxGenerator.Controls.Add(frequencyUpDown);
			groupBoxGenerator.Controls.Add(amplitudeLabel);
			groupBoxGenerator.Controls.Add(frequencyLabel);

			//Transmit pulse
			menuBottom += gbHeight + 5;
			gbHeight = 60;
			this.Controls.Add(groupPulse);
			groupPulse.Location = new System.Drawing.Point(3,menuBottom);
			groupPulse.Size = new System.Drawing.Size(MenuFieldWidth-6, gbHeight);

			menuItemPos = 13;
			radioVoltage.Location = new System.Drawing.Point(menuIndent,menuItemPos);
			menuItemPos += menuControlHeight;
			radioCurrent.Location = new System.Drawing.Point(menuIndent,menuItemPos);
			// Selects Current at every load; transmit pulse is not read from or written to
			// storage.
			SetTransmitPulse((int)BITETransmitPulseType.Current);

			groupPulse.Controls.Add(radioVoltage);
			groupPulse.Controls.Add(radioCurrent);

			// The viewer gets the raw storage only after the page's own values and controls are in
			// place.
			if (matrixViewer != null && configStorage != null)
				matrixViewer.LoadConfiguration(configStorage.RAWSTG);
		}

		public void AcquireServices(Object pUnkRunContext)
		{
			if (matrixViewer != null)
			matrixViewer.AcquireServices(pUnkRunContext);
		}

		public void ReleaseServices()
		{
			if (matrixViewer != null)
			matrixViewer.ReleaseServices();
		}

		/// <summary>
		/// Settings are written before the viewer stops; clearing configStorage afterwards makes a
		/// later Stop skip the write, even if writing failed.
		/// </summary>
		public void Stop()
		{
			try
			{
				if (configStorage != null)
				{
					configStorage.SetLongValue("StartSample", startSample);
					configStorage.SetLongValue("SampleRange", sampleRange);
					configStorage.SetBoolValue("AutoScale", autoScale);
					configStorage.SetDoubleValue("ManualScaleMin", manualScaleMin);
					configStorage.SetDoubleValue("ManualScaleMax", manualScaleMax);
					configStorage.SetLongValue("ScaleMethod", (int)scaleMethod);
					configStorage.SetLongValue("ScaleColor", (int)scaleColor);
					configStorage.SetLongValue("ElementWidthPixels", elementWidthPixels);
					configStorage.SetLongValue("ElementHeightPixels", elementHeightPixels);

				}
			}
			catch (Exception e)
			{
				MsgLog.LogDebugMessage("MatrixTabPage Exception in Stop" + e.Message);
			}
			configStorage = null;

			if (matrixViewer != null)
			matrixViewer.Stop();
		}
		#endregion

		/// <summary>
		/// Creates the controls and wires their events; the positions set here are replaced in
		/// LoadConfiguration, which is also where the controls are added to the page, so nothing
		/// but the handlers is live before it runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.modeGroupBox = new System.Windows.Forms.GroupBox();
			this.radioButtonNone = new System.Windows.Forms.RadioButton();
			this.radioButtonAmplitude = new System.Windows.Forms.RadioButton();
			this.radioButtonPhase = new System.Windows.Forms.RadioButton();
			this.startAveragingGroupBox = new System.Windows.Forms.GroupBox();
			this.startAveragingTrackBar = new System.Windows.Forms.TrackBar();
			this.startAveragingTextBox = new System.Windows.Forms.TextBox();
			this.startAveragingMeterLabel = new System.Windows.Forms.Label();
			this.averagingRangeGroupBox = new System.Windows.Forms.GroupBox();
			this.averagingRangeTrackBar = new System.Windows.Forms.TrackBar();
			this.averagingRangeTextBox = new System.Windows.Forms.TextBox();
			this.averagingRangeMeterLabel = new System.Windows.Forms.Label();
			this.scaleGroupBox = new System.Windows.Forms.GroupBox();
			this.radioButtonAutomatic = new System.Windows.Forms.RadioButton();
			this.radioButtonManual = new System.Windows.Forms.RadioButton();
			this.minLabel = new System.Windows.Forms.Label();
			this.minTextBox = new System.Windows.Forms.TextBox();
			this.maxLabel = new System.Windows.Forms.Label();
			this.maxTextBox = new System.Windows.Forms.TextBox();
			this.scaleMethodComboBox = new System.Windows.Forms.ComboBox();
			this.scaleColorComboBox = new System.Windows.Forms.ComboBox();
			this.elementSizeGroupBox = new System.Windows.Forms.GroupBox();
			this.widthLabel = new System.Windows.Forms.Label();
			this.heightLabel = new System.Windows.Forms.Label();
			this.elementWidthUpDown = new System.Windows.Forms.NumericUpDown();
			this.elementHeightUpDown = new System.Windows.Forms.NumericUpDown();
			this.groupBoxGenerator = new System.Windows.Forms.GroupBox();
			this.amplitudeUpDown = new System.Windows.Forms.NumericUpDown();
			this.frequencyUpDown = new System.Windows.Forms.NumericUpDown();
			this.amplitudeLabel = new System.Windows.Forms.Label();
			this.frequencyLabel = new System.Windows.Forms.Label();
			this.groupPulse = new System.Windows.Forms.GroupBox();
			this.radioVoltage = new System.Windows.Forms.RadioButton();
			this.radioCurrent = new System.Windows.Forms.RadioButton();
			((System.ComponentModel.ISupportInitialize)(this.startAveragingTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.averagingRangeTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.elementWidthUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.elementHeightUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.amplitudeUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.frequencyUpDown)).BeginInit();

			this.modeGroupBox.Location = new System.Drawing.Point(17,17);
			this.modeGroupBox.Name = "modeGroupBox";
			this.modeGroupBox.TabIndex = 0;
			this.modeGroupBox.TabStop = false;
			this.modeGroupBox.Text = "Mode";
			this.radioButtonNone.Location = new System.Drawing.Point(17,217);
			this.radioButtonNone.Name = "radioButtonNone";
			this.radioButtonNone.TabIndex = 0;
			this.radioButtonNone.Text = "None/freeze";
			this.radioButtonNone.CheckedChanged += new System.EventHandler(this.OnModeRadioButtonChanged);
			this.radioButtonAmplitude.Location = new System.Drawing.Point(672,180);
			this.radioButtonAmplitude.Name = "radioButtonAmplitude";
			this.radioButtonAmplitude.Size = new System.Drawing.Size(124,24);
			this.radioButtonAmplitude.TabIndex = 0;
			this.radioButtonAmplitude.Text = "Element amplitude";
			this.radioButtonAmplitude.CheckedChanged += new System.EventHandler(this.OnModeRadioButtonChanged);
			this.radioButtonPhase.Location = new System.Drawing.Point(152,217);
			this.radioButtonPhase.Name = "radioButtonPhase";
			this.radioButtonPhase.TabIndex = 0;
			this.radioButtonPhase.Text = "Element phase";
			this.radioButtonPhase.CheckedChanged  += new System.EventHandler(this.OnModeRadioButtonChanged);
			this.startAveragingGroupBox.Location = new System.Drawing.Point(145,17);
			this.startAveragingGroupBox.Name = "startAveragingGroupBox";
			this.startAveragingGroupBox.TabIndex = 0;
			this.startAveragingGroupBox.TabStop = false;
			this.startAveragingGroupBox.Text = "Start averaging";
			this.startAveragingTrackBar.Location = new System.Drawing.Point(17,54);
			this.startAveragingTrackBar.Maximum = 40000;
			this.startAveragingTrackBar.Name = "startAveragingTrackBar";
			this.startAveragingTrackBar.SmallChange = 100;
			this.startAveragingTrackBar.TabIndex = 0;
			this.startAveragingTrackBar.TickFrequency = 5000;
			this.startAveragingTrackBar.Scroll += new System.EventHandler(this.OnStartAveragingChanged);
			this.startAveragingTextBox.Location = new System.Drawing.Point(17,91);
			this.startAveragingTextBox.Name = "startAveragingTextBox";
			this.startAveragingTextBox.TabIndex = 0;
			this.startAveragingTextBox.Text = "";
			this.startAveragingTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.startAveragingTextBox.Validated  += new System.EventHandler(this.OnStartAveragingTextChanged);
			this.startAveragingMeterLabel.Location = new System.Drawing.Point(17,165);
			this.startAveragingMeterLabel.Name = "startAveragingMeterLabel";
			this.startAveragingMeterLabel.TabIndex = 0;
			this.startAveragingMeterLabel.Text = "";
			this.averagingRangeGroupBox.Location = new System.Drawing.Point(291,217);
			this.averagingRangeGroupBox.Name = "averagingRangeGroupBox";
			this.averagingRangeGroupBox.TabIndex = 0;
			this.averagingRangeGroupBox.TabStop = false;
			this.averagingRangeGroupBox.Text = "Averaging range";
			this.averagingRangeTrackBar.Location = new System.Drawing.Point(17,91);
			this.averagingRangeTrackBar.Maximum = 40000;
			this.averagingRangeTrackBar.Minimum = 10;
			this.averagingRangeTrackBar.Name = "averagingRangeTrackBar";
			this.averagingRangeTrackBar.TabIndex = 0;
			this.averagingRangeTrackBar.TickFrequency = 5000;
			this.averagingRangeTrackBar.Value = 10;
			this.averagingRangeTrackBar.Scroll += new System.EventHandler(this.OnAveragingRangeChanged);
			this.averagingRangeTextBox.Location = new System.Drawing.Point(17,91);
			this.averagingRangeTextBox.Name = "averagingRangeTextBox";
			this.averagingRangeTextBox.TabIndex = 0;
			this.averagingRangeTextBox.Text = "textBox1";
			this.averagingRangeTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.averagingRangeTextBox.Validated += new System.EventHandler(this.OnAveragingRangeTextChanged);
			this.averagingRangeMeterLabel.Location = new System.Drawing.Point(17,165);
			this.averagingRangeMeterLabel.Name = "averagingRangeMeterLabel";
			this.averagingRangeMeterLabel.TabIndex = 0;
			this.averagingRangeMeterLabel.Text = "";
			this.scaleGroupBox.Location = new System.Drawing.Point(547,180);
			this.scaleGroupBox.Name = "scaleGroupBox";
			this.scaleGroupBox.TabIndex = 0;
			this.scaleGroupBox.TabStop = false;
			this.scaleGroupBox.Text = "Scale";
			this.radioButtonAutomatic.Location = new System.Drawing.Point(472,217);
			this.radioButtonAutomatic.Name = "radioButtonAutomatic";
			this.radioButtonAutomatic.TabIndex = 0;
			this.radioButtonAutomatic.Text = "Automatic";
			this.radioButtonAutomatic.CheckedChanged += new System.EventHandler(this.OnScaleRadioButtonChanged);
			this.radioButtonManual.Location = new System.Drawing.Point(189,17);
			this.radioButtonManual.Name = "radioButtonManual";
			this.radioButtonManual.TabIndex = 0;
			this.radioButtonManual.Text = "Manual";
			this.minLabel.Location = new System.Drawing.Point(17,128);
			this.minLabel.Name = "minLabel";
			this.minLabel.TabIndex = 0;
			this.minLabel.Text = "Minimum(dB):";
			this.minTextBox.Location = new System.Drawing.Point(631,217);
			this.minTextBox.Name = "minTextBox";
			this.minTextBox.TabIndex = 0;
			this.minTextBox.Text = "textBox1";
			this.minTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.minTextBox.Validated += new System.EventHandler(this.OnMinTextBoxChanged);
			this.maxLabel.Location = new System.Drawing.Point(17,165);
			this.maxLabel.Name = "maxLabel";
			this.maxLabel.TabIndex = 0;
			this.maxLabel.Text = "Maximum(dB):";
			this.maxTextBox.Location = new System.Drawing.Point(17,165);
			this.maxTextBox.Name = "maxTextBox";
			this.maxTextBox.TabIndex = 0;
			this.maxTextBox.Text = "";
			this.maxTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.maxTextBox.Validated += new System.EventHandler(this.OnMaxTextBoxChanged);
			this.scaleMethodComboBox.Location = new System.Drawing.Point(17,165);
			this.scaleMethodComboBox.Name = "scaleMethodComboBox";
			this.scaleMethodComboBox.TabIndex = 0;
			this.scaleMethodComboBox.Text = "comboBox1";
			this.scaleMethodComboBox.SelectionChangeCommitted += new System.EventHandler(this.OnScaleMethodComboBoxSelectionChangeCommitted);
			this.scaleColorComboBox.Location = new System.Drawing.Point(600,145);
			this.scaleColorComboBox.Name = "scaleColorComboBox";
			this.scaleColorComboBox.TabIndex = 0;
			this.scaleColorComboBox.SelectionChangeCommitted += new System.EventHandler(this.OnScaleColorComboBoxSelectionChangeCommitted);
			this.elementSizeGroupBox.Location = new System.Drawing.Point(741,217);
			this.elementSizeGroupBox.Name = "elementSizeGroupBox";
			this.elementSizeGroupBox.TabIndex = 0;
			this.elementSizeGroupBox.TabStop = false;
			this.elementSizeGroupBox.Text = "Element size in pixel";
			this.widthLabel.Location = new System.Drawing.Point(16,182);
			this.widthLabel.Name = "widthLabel";
			this.widthLabel.TabIndex = 0;
			this.widthLabel.Text = "Width:";
			this.heightLabel.Location = new System.Drawing.Point(549,78);
			this.heightLabel.Name = "heightLabel";
			this.heightLabel.TabIndex = 0;
			this.heightLabel.Text = "Height:";
			this.elementWidthUpDown.Location = new System.Drawing.Point(16,219);
			this.elementWidthUpDown.Name = "elementWidthUpDown";
			this.elementWidthUpDown.TabIndex = 0;
			this.elementWidthUpDown.ValueChanged += new System.EventHandler(this.OnElementWidthUpDownValueChanged);
			this.elementHeightUpDown.Location = new System.Drawing.Point(17,254);
			this.elementHeightUpDown.Name = "elementHeightUpDown";
			this.elementHeightUpDown.TabIndex = 0;
			this.elementHeightUpDown.ValueChanged += new System.EventHandler(this.OnElementHeightUpDownValueChanged);
			this.groupBoxGenerator.Location = new System.Drawing.Point(17,291);
			this.groupBoxGenerator.Name = "groupBoxGenerator";
			this.groupBoxGenerator.TabIndex = 0;
			this.groupBoxGenerator.TabStop = false;
			this.groupBoxGenerator.Text = "Generator";
			this.amplitudeUpDown.DecimalPlaces = 1;
			this.amplitudeUpDown.Increment = new decimal(new int[] {
																	   1,
																	   0,
																	   0,
																	   65536});
			this.amplitudeUpDown.Location = new System.Drawing.Point(332,254);
			this.amplitudeUpDown.Name = "amplitudeUpDown";
			this.amplitudeUpDown.TabIndex = 0;
			this.amplitudeUpDown.ValueChanged += new System.EventHandler(this.amplitudeUpDown_ValueChanged);
			this.frequencyUpDown.Location = new System.Drawing.Point(17,291);
			this.frequencyUpDown.Name = "frequencyUpDown";
			this.frequencyUpDown.TabIndex = 0;
			this.frequencyUpDown.ValueChanged += new System.EventHandler(this.frequencyUpDown_ValueChanged);
			this.amplitudeLabel.Location = new System.Drawing.Point(17,291);
			this.amplitudeLabel.Name = "amplitudeLabel";
			this.amplitudeLabel.TabIndex = 0;
			this.amplitudeLabel.Text = "Amplitude:";
			this.frequencyLabel.Location = new System.Drawing.Point(17,291);
			this.frequencyLabel.Name = "frequencyLabel";
			this.frequencyLabel.TabIndex = 0;
			this.frequencyLabel.Text = "Frequency:";
			this.groupPulse.Location = new System.Drawing.Point(17,341);
			this.groupPulse.Name = "groupPulse";
			this.groupPulse.TabIndex = 0;
			this.groupPulse.TabStop = false;
			this.groupPulse.Text = "Transmit pulse";
			this.radioVoltage.Location = new System.Drawing.Point(17,341);
			this.radioVoltage.Name = "radioVoltage";
			this.radioVoltage.TabIndex = 0;
			this.radioVoltage.Text = "Voltage";
			this.radioVoltage.CheckedChanged += new System.EventHandler(this.radioVoltage_CheckedChanged);
			this.radioCurrent.Location = new System.Drawing.Point(386,291);
			this.radioCurrent.Name = "radioCurrent";
			this.radioCurrent.TabIndex = 0;
			this.radioCurrent.Text = "Current";
			this.SizeChanged += new System.EventHandler(this.OnSize);
			((System.ComponentModel.ISupportInitialize)(this.startAveragingTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.averagingRangeTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.elementWidthUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.elementHeightUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.amplitudeUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.frequencyUpDown)).EndInit();

		}

		#region Control sets
		/// <summary>
		/// Any value other than Voltage selects Current.
		/// </summary>
		public void SetTransmitPulse(int pulse)
		{
			if ((BITETransmitPulseType)pulse ==BITETransmitPulseType.Voltage)
				radioVoltage.Checked = true;
			else
				radioCurrent.Checked = true;
		}
		/// <summary>
		/// Setting the amplitude box raises amplitudeUpDown_ValueChanged, which sends the value to
		/// the viewer.
		/// </summary>
		public void SetTestSignal(double amplitude , double frequency)
		{
			amplitudeUpDown.Value =	new decimal(amplitude);
		}
		/// <summary>
		/// Has no effect before LoadConfiguration has created the viewer.
		/// </summary>
		public void SetPreferredTransceiver(string transceiver)
        {
			if (matrixViewer!=null)
				matrixViewer.PreferredTransceiver = transceiver;
		}
		#endregion

		#region RadioButton
		/// <summary>
		/// Runs for the button that gains the check and for the one that loses it, so each branch
		/// depends only on which button is checked at the moment. Amplitude and None unlock the
		/// method box and range controls that phase mode locks.
		/// </summary>
		private void OnModeRadioButtonChanged(object sender, System.EventArgs e)
		{
            if (radioButtonAmplitude.Checked == true)
            {
                biteMode = BITEModeType.ElementAmplitude;
                scaleMethodComboBox.Enabled = true;
                averagingRangeTrackBar.Enabled = true;
                averagingRangeTextBox.Enabled = true;

                // Restores the method used before phase mode; biteMode is already
                // ElementAmplitude, so the handler call also records the restored method as
                // lastAmplitudeScaleMethod.
                if (lastAmplitudeScaleMethod != scaleMethod)
                {
                    scaleMethodComboBox.SelectedIndex = (int)lastAmplitudeScaleMethod;
                    OnScaleMethodComboBoxSelectionChangeCommitted(null, e);
                }
            }
            else if (radioButtonPhase.Checked == true)
            {
                // Phase is shown on a linear scale only. The current method is remembered before
                // it is forced to Linear, and the method box and range controls are locked. The
                // handler also runs for the button that lost the check, so it is remembered only
                // on entering phase mode.
                if (biteMode != BITEModeType.ElementPhase)
                    lastAmplitudeScaleMethod = scaleMethod;
                // biteMode is set before the forced Linear call so that call leaves
                // lastAmplitudeScaleMethod unchanged.
                biteMode = BITEModeType.ElementPhase;
                scaleMethodComboBox.SelectedIndex = (int)Double2LevelConverter.ScaleMethodType.Linear;
                OnScaleMethodComboBoxSelectionChangeCommitted(null, e);

                scaleMethodComboBox.Enabled = false;
                averagingRangeTrackBar.Enabled = false;
                averagingRangeTextBox.Enabled = false;
            }
            else
            {
                averagingRangeTrackBar.Enabled = true;
                averagingRangeTextBox.Enabled = true;
                scaleMethodComboBox.Enabled = true;
                // Leaving phase mode for None keeps the Linear method; the remembered method comes
                // back only on entering amplitude mode.
                biteMode = BITEModeType.None;
            }
			matrixViewer.SetInfo("BiteMode",biteMode);
		}
	#endregion

		#region StartAveraging
		/// <summary>
		/// Track bar moves apply at once; the value is always in range because the track bar clamps
		/// it.
		/// </summary>
		private void OnStartAveragingChanged(object sender, System.EventArgs e)
		{
			startSample = startAveragingTrackBar.Value;
			startAveragingTextBox.Text = startSample.ToString();
			if (!locallyActivated)
			{
				if (startSample < 2000)
					startAveragingMeterLabel.Text = "(" + ((Convert.ToDouble(startSample)*0.01184).ToString("f1") + "m)");
				else
					startAveragingMeterLabel.Text = "(" + ((Convert.ToDouble(startSample)*0.01184).ToString("f0") + "m)");
			}
			matrixViewer.SetInfo("StartSample",startSample);
		}

		/// <summary>
		/// Runs on Validated, i.e. after the box loses focus. Text that does not parse as an
		/// integer is replaced by the current value; a parsed value outside the track bar range,
		/// such as 50000, is rejected and the old text restored, so startSample changes only for an
		/// in-range entry.
		/// </summary>
		private void OnStartAveragingTextChanged(object sender, System.EventArgs e)
		{
			if (startAveragingTextBox.Text.Length > 0)
			{
				int startValue;
				try
				{
					startValue = Convert.ToInt32(startAveragingTextBox.Text);
				}
				catch
				{
					startValue = startSample;
					startAveragingTextBox.Text = startSample.ToString();
				}

				if (startValue <= startAveragingTrackBar.Maximum &&
					startValue >= startAveragingTrackBar.Minimum)
				{
					startSample = startValue;
					startAveragingTrackBar.Value = startSample;
					matrixViewer.SetInfo("StartSample",startSample);
				}
				else
					startAveragingTextBox.Text = startSample.ToString();
				
				if (!locallyActivated)
				{
					if (startSample < 2000)
						startAveragingMeterLabel.Text = "(" + ((Convert.ToDouble(startSample)*0.01184).ToString("f1") + "m)");
					else
						startAveragingMeterLabel.Text = "(" + ((Convert.ToDouble(startSample)*0.01184).ToString("f0") + "m)");
				}
			}
		}
		#endregion

		#region AveragingRange
		private void OnAveragingRangeChanged(object sender, System.EventArgs e)
		{
			sampleRange = averagingRangeTrackBar.Value;
			averagingRangeTextBox.Text = sampleRange.ToString();
			if (!locallyActivated)
			{
				if (sampleRange < 2000)
					averagingRangeMeterLabel.Text = "(" + ((Convert.ToDouble(sampleRange)*0.01184).ToString("f1") + "m)");
				else
					averagingRangeMeterLabel.Text = "(" + ((Convert.ToDouble(sampleRange)*0.01184).ToString("f0") + "m)");
			}

			matrixViewer.SetInfo("SampleRange",sampleRange);
		}

		/// <summary>
		/// Same flow as the start text box, with the range track bar's 10..40000 limits; e.g. 5 is
		/// rejected and the text reset.
		/// </summary>
		private void OnAveragingRangeTextChanged(object sender, System.EventArgs e)
		{
			if (averagingRangeTextBox.Text.Length > 0)
			{
				int rangeValue; 
				try
				{
					rangeValue = Convert.ToInt32(averagingRangeTextBox.Text);
				}
				catch
				{
					rangeValue = sampleRange;
					averagingRangeTextBox.Text = sampleRange.ToString();
				}

				if (rangeValue <= averagingRangeTrackBar.Maximum &&
					rangeValue >= averagingRangeTrackBar.Minimum)
				{
					sampleRange = rangeValue;
					averagingRangeTrackBar.Value = sampleRange;
					matrixViewer.SetInfo("SampleRange",sampleRange);
				}
				else
					averagingRangeTextBox.Text = sampleRange.ToString();

				if (!locallyActivated)
				{
					if (sampleRange < 2000)
						averagingRangeMeterLabel.Text = "(" + ((Convert.ToDouble(sampleRange)*0.01184).ToString("f1") + "m)");
					else
						averagingRangeMeterLabel.Text = "(" + ((Convert.ToDouble(sampleRange)*0.01184).ToString("f0") + "m)");
				}
			}
		}
		#endregion

		#region Scaling
		private void OnElementWidthUpDownValueChanged(object sender, System.EventArgs e)
		{
			// The decimal value is cast to int before it is stored and sent.
			elementWidthPixels = (int)elementWidthUpDown.Value;
			matrixViewer.SetInfo("ElementWidthPixels",elementWidthPixels);
		}
		private void OnElementHeightUpDownValueChanged(object sender, System.EventArgs e)
		{
			elementHeightPixels = (int)elementHeightUpDown.Value;
			matrixViewer.SetInfo("ElementHeightPixels",elementHeightPixels);
		}
		#endregion

		#region ScaleColor
		private void OnScaleColorComboBoxSelectionChangeCommitted(object sender, System.EventArgs e)
		{
			// The selected index is cast straight to ScaleColorType, so item order must match that
			// enum.
			scaleColor = (ScaleColorType)scaleColorComboBox.SelectedIndex;
			matrixViewer.SetInfo("ScaleColor",scaleColor);
		}	
		#endregion

		#region ScaleMode
		/// <summary>
		/// Manual limits are editable only when automatic scaling is off.
		/// </summary>
		private void OnScaleRadioButtonChanged(object sender, System.EventArgs e)
		{
			autoScale = radioButtonAutomatic.Checked;
			minTextBox.Enabled = !autoScale;
			maxTextBox.Enabled = !autoScale;
			matrixViewer.SetInfo("ScaleMode",autoScale);
		}
		#endregion

		#region ScaleRange
		/// <summary>
		/// In logarithmic mode the typed number is dB and becomes a linear magnitude through
		/// 10^(dB/20); e.g. 20 gives 10 and -120 gives 0.000001. Text that does not parse leaves
		/// manualScaleMin as it was and restores the box.
		/// </summary>
		private void OnMinTextBoxChanged(object sender, System.EventArgs e)
		{
			if (minTextBox.Text.Length > 0)
			{
				double manual;
				try
				{
					manual = Convert.ToDouble(minTextBox.Text);
					if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
						manual = Math.Pow(10,manual/20);
				}
				catch
				{				
					manual = manualScaleMin;				
					SetMinText();
				}
				
				// A power of 10 is never negative, so the check passes for any parsed dB entry; in
				// linear mode any number, including a negative one, is accepted.
				if (manual >= 0 || scaleMethod == Double2LevelConverter.ScaleMethodType.Linear)
				{
					manualScaleMin = manual;
					matrixViewer.SetInfo("ManualScaleMin",manualScaleMin);
				}
				else
					SetMinText();
			}			
		}
		/// <summary>
		/// Before showing dB, a limit at or below zero is replaced by 0.000001 and that replacement
		/// is kept in manualScaleMin.
		/// </summary>
		private void SetMinText()
		{
			if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
			{	
				if (manualScaleMin <= 0)
					manualScaleMin = 0.000001;
				minTextBox.Text = Double2LevelConverter.dB(manualScaleMin).ToString("F1");
			}
			else
				minTextBox.Text = manualScaleMin.ToString(ManualScaleFormat);
		}

		/// <summary>
		/// Same conversion as the min box, but the result must be above zero in both modes; e.g. a
		/// linear 0 is rejected and the old text restored.
		/// </summary>
		private void OnMaxTextBoxChanged(object sender, System.EventArgs e)
		{
			if (maxTextBox.Text.Length > 0)
			{
				double manual;
				try
				{
					manual = Convert.ToDouble(maxTextBox.Text);

					if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
						manual = Math.Pow(10,manual/20);
				}
				catch
				{				
					manual = manualScaleMax;				
					SetMaxText();
				}
				
				if (manual > 0)
				{
					manualScaleMax = manual;
					matrixViewer.SetInfo("ManualScaleMax",manualScaleMax);
				}
				else
					SetMaxText();
			}
		}

		/// <summary>
		/// A maximum at or below zero is replaced by 1 before being shown in dB, and the
		/// replacement is kept.
		/// </summary>
		private void SetMaxText()
		{
			if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
			{	
				if (manualScaleMax <= 0)
					manualScaleMax = 1;
				maxTextBox.Text = Double2LevelConverter.dB(manualScaleMax).ToString("F1");
			}
			else
				maxTextBox.Text = manualScaleMax.ToString(ManualScaleFormat);
		}
		#endregion

		#region ScaleMethod
		/// <summary>
		/// Called by the combo box and directly from code; compares the previous method with the
		/// selected index to decide whether to swap limit pairs. E.g. with linear limits 0 and
		/// 1000, switching to logarithmic saves them as the Lin pair and makes 0.000001 and 1000
		/// active (shown through Double2LevelConverter.dB); switching back restores 0 and 1000.
		/// </summary>
		private void OnScaleMethodComboBoxSelectionChangeCommitted(object sender, System.EventArgs e)
		{
			Double2LevelConverter.ScaleMethodType lastScaleMethod = scaleMethod;

			scaleMethod = (Double2LevelConverter.ScaleMethodType)scaleMethodComboBox.SelectedIndex;
			matrixViewer.SetInfo("ScaleMethod",scaleMethod);
			// Outside phase mode this is the method that amplitude mode keeps or returns to.
			if (biteMode != BITEModeType.ElementPhase)
				lastAmplitudeScaleMethod = scaleMethod;

			if (scaleMethod == Double2LevelConverter.ScaleMethodType.Linear)
			{
				minLabel.Text = "Minimum:";
				maxLabel.Text = "Maximum:";

				if (lastScaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
				{//Convert the limits from log to linear
					manualScaleMinLog = manualScaleMin;
					manualScaleMin = manualScaleMinLin;
                    manualScaleMaxLog = manualScaleMax;
					manualScaleMax = manualScaleMaxLin;
				}
				// Limits go to the viewer before the texts are redrawn, and are sent even when no
				// swap happened.
				matrixViewer.SetInfo("ManualScaleMin",manualScaleMin);
				SetMinText();
                matrixViewer.SetInfo("ManualScaleMax", manualScaleMax);
                SetMaxText();
			}
			else
			{
				minLabel.Text = "Minimum(dB):";
				maxLabel.Text = "Maximum(dB):";

				if (lastScaleMethod == Double2LevelConverter.ScaleMethodType.Linear)
				{//Convert the limits from linear to log 
					manualScaleMinLin = manualScaleMin;
					manualScaleMin = manualScaleMinLog;
                    manualScaleMaxLin = manualScaleMax;
					manualScaleMax = manualScaleMaxLog;
				}
                matrixViewer.SetInfo("ManualScaleMin", manualScaleMin);
				SetMinText();
                matrixViewer.SetInfo("ManualScaleMax", manualScaleMax);
                SetMaxText();
			}
		}
		#endregion

		#region GenerateRange
		/// <summary>
		/// The frequency is sent along only when the amplitude is above 0.1; e.g. 0.1 sends just
		/// the amplitude, 0.2 sends both.
		/// </summary>
		private void amplitudeUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			double amplitude = (double)amplitudeUpDown.Value;
			matrixViewer.SetInfo("BITETestSignalAmplitude",amplitude);
			if (amplitude > 0.1)
			{
				double frequency = (double)frequencyUpDown.Value;
				matrixViewer.SetInfo("BITETestSignalFrequency",frequency);
			}
		}

		private void frequencyUpDown_ValueChanged(object sender, System.EventArgs e)
		{
			double frequency = (double)frequencyUpDown.Value;
			matrixViewer.SetInfo("BITETestSignalFrequency",frequency);
		}

		/// <summary>
		/// Shared by the four text boxes; Enter moves focus to a track bar, which makes the box
		/// lose focus and raises its Validated handler where the text is applied.
		/// </summary>
		private void TextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (sender is System.Windows.Forms.TextBox)
			{
				if (e.KeyChar == (char)13)
				startAveragingTrackBar.Focus(); //Go out of the current textbox
			}
		}
		#endregion

		/// <summary>
		/// Only Voltage has a handler; checking Current unchecks Voltage, which raises this handler
		/// and sends Current.
		/// </summary>
		private void radioVoltage_CheckedChanged(object sender, System.EventArgs e)
		{
			if (radioVoltage.Checked)
				matrixViewer.SetInfo("BITETxVoltageCurrent",(int)BITETransmitPulseType.Voltage);
			else
				matrixViewer.SetInfo("BITETxVoltageCurrent",(int)BITETransmitPulseType.Current);

		}
	}
}
