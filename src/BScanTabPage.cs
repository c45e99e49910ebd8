using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// Settings column at the left, MenuFieldWidth pixels wide, with the BScanElementView to its
    /// right. Each change is kept in a field, sent to the viewer through SetInfo and saved to
    /// storage in Stop.
    /// </summary>
    public  class BScanTabPage : TabPage, IObjectRunControl
    {
		private const int MenuFieldWidth = 160;
		private const string LogarithmicScaleString = "Logarithmic Scale";
		private const string LinearScaleString = "Linear Scale";
		private const int LogarithmicScaleIndex = 0;
		private const int LinearScaleIndex = 1;
		private const string GreyScaleColorString = "Grey Scale";
		private const string Color64ScaleColorString = "64 Colors Scale";
		private const string Color256ScaleColorString = "256 Colors Scale";
		private const int GreyScaleColorIndex = 0;
		private const int Color64ScaleColorIndex = 1;
		private const int Color256ScaleColorIndex = 2;

		// Statics.
		private	const string ManualScaleFormat = "g5";

        // Private data.
		private object topLevel = null;
		private IStructuredParameterStorage configStorage = null;
		private BScanElementView bScanViewer = null;
		private Point bScanViewerLocation;
		private Size bScanViewerSize;
		/// <summary>
		/// These defaults stay in effect when storage lacks an entry or LoadConfiguration throws
		/// before reaching it.
		/// </summary>
		private int startSample = 100;
		private int sampleRange = 10000;
		/// <summary>
		/// biteMode is never read from or written to storage, so each run starts with the enum's
		/// default.
		/// </summary>
		private BITEModeType biteMode;
		private DecimationMethodType decimationMethod = DecimationMethodType.Peak;
		private	bool autoScale = true;
		/// <summary>
		/// The manual limits are held as linear amplitudes. In logarithmic mode the text boxes show
		/// them in dB.
		/// </summary>
		private	double manualScaleMin = 1E-6;
		private	double manualScaleMax = 1E3;
		private	Double2LevelConverter.ScaleMethodType scaleMethod = Double2LevelConverter.ScaleMethodType.Logarithmic;
		private ScaleColorType scaleColor = ScaleColorType.Color256;
		private	int duplicateElementPixels = 1;
		private	int duplicateSamplePixels = 2;
		private	const string DecimationMethodString = "DecimationMethod";
		private	const string DuplicateElementPixelsString = "DuplicateElementPixels";
		private	const string DuplicateSamplePixelsString = "DuplicateSamplePixels";
		private	bool locallyActivated = false;
		public RadioButton NoneRadioButton;
		private RadioButton SingleRadioButton;
		private RadioButton PeakRadioButton;
		private TextBox StartSampleTextBox;
		private GroupBox StartSampleGroupBox;
		private GroupBox ModeGroupBox;
		private TrackBar StartSampleTrackBar;
		private TrackBar SampleRangeTrackBar;
		private GroupBox SampleRangeGroupBox;
		private TextBox SampleRangeTextBox;
		private RadioButton ElementAmplitudeRadioButton;
		private GroupBox DecimationGroupBox;
		private RadioButton AverageRadioButton;
		private GroupBox ScaleGroupBox;
		private RadioButton AutomaticRadioButton;
		private RadioButton ManualRadioButton;
		private Label MinLabel;
		private Label MaxLabel;
		private TextBox MinTextBox;
		private TextBox MaxTextBox;
		private ComboBox ScaleMethodComboBox;
		private ComboBox ScaleColorComboBox;
		private NumericUpDown DuplicateElementPixelsNumericUpDown;
		private NumericUpDown DuplicateSamplePixelsNumericUpDown;
		private Label WidthLabel;
		private Label HeightLabel;
		private Button DebugButton;
		private GroupBox SamplePixelSizeGroupBox;

        // Construction.
		public BScanTabPage(object TopLevel)
        {
			this.topLevel = TopLevel;
			InitializeComponent();
        }

		protected override void OnPaint(PaintEventArgs e)
		{
			Show();

			if (bScanViewer != null)
			{
				bScanViewer.Show();
			}
		}

		private void OnSize(object sender, System.EventArgs e)
        {
			// Kept in fields so that LoadConfiguration can place a viewer created after the last
			// resize. For example, a width of 800 gives a viewer 640 wide at x = 160.
			bScanViewerLocation = new Point(MenuFieldWidth, 0);
			bScanViewerSize = new Size(Width - MenuFieldWidth, Height);

			if (bScanViewer != null)
			{
				bScanViewer.Location = bScanViewerLocation;
				bScanViewer.Size = bScanViewerSize;

				bScanViewer.Refresh();
			}
        }

        // Public entry points.
		public void SetLocal()
		{
			// Takes effect only if called before LoadConfiguration, because the flag reaches the
			// viewer only through its constructor.
			locallyActivated = true;
		}

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.SampleRangeTrackBar = new System.Windows.Forms.TrackBar();
            this.NoneRadioButton = new System.Windows.Forms.RadioButton();
			this.ElementAmplitudeRadioButton = new System.Windows.Forms.RadioButton();
			this.ModeGroupBox = new System.Windows.Forms.GroupBox();
			this.SingleRadioButton = new System.Windows.Forms.RadioButton();
			this.AverageRadioButton = new System.Windows.Forms.RadioButton();
			this.PeakRadioButton = new System.Windows.Forms.RadioButton();
			this.StartSampleTextBox = new System.Windows.Forms.TextBox();
			this.StartSampleGroupBox = new System.Windows.Forms.GroupBox();
			this.SampleRangeGroupBox = new System.Windows.Forms.GroupBox();
			this.SampleRangeTextBox = new System.Windows.Forms.TextBox();
			this.StartSampleTrackBar = new System.Windows.Forms.TrackBar();
			this.DecimationGroupBox = new System.Windows.Forms.GroupBox();
			this.ScaleGroupBox = new System.Windows.Forms.GroupBox();
			this.AutomaticRadioButton = new System.Windows.Forms.RadioButton();
			this.ManualRadioButton = new System.Windows.Forms.RadioButton();
			this.MinLabel = new System.Windows.Forms.Label();
			this.MaxLabel = new System.Windows.Forms.Label();
			this.MinTextBox = new System.Windows.Forms.TextBox();
			this.MaxTextBox = new System.Windows.Forms.TextBox();
			this.ScaleMethodComboBox = new System.Windows.Forms.ComboBox();
			this.ScaleColorComboBox = new System.Windows.Forms.ComboBox();
			this.SamplePixelSizeGroupBox = new System.Windows.Forms.GroupBox();
			this.DuplicateElementPixelsNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.DuplicateSamplePixelsNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.WidthLabel = new System.Windows.Forms.Label();
			this.HeightLabel = new System.Windows.Forms.Label();
			this.DebugButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.SampleRangeTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StartSampleTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DuplicateElementPixelsNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.DuplicateSamplePixelsNumericUpDown)).BeginInit();
			// 
			// SampleRangeTrackBar
			// 
			this.SampleRangeTrackBar.AutoSize = false;
			this.SampleRangeTrackBar.Location = new System.Drawing.Point(731, 17);
			this.SampleRangeTrackBar.Maximum = 40000;
			this.SampleRangeTrackBar.Minimum = 10;
			this.SampleRangeTrackBar.Name = "SampleRangeTrackBar";
			this.SampleRangeTrackBar.SmallChange = 50;
			this.SampleRangeTrackBar.TabIndex = 0;
			this.SampleRangeTrackBar.TickFrequency = 5000;
			this.SampleRangeTrackBar.Value = 10;
			this.SampleRangeTrackBar.Scroll += new System.EventHandler(this.OnNoOfSamplesChanged);
			// 
			// NoneRadioButton
			// 
			this.NoneRadioButton.Location = new System.Drawing.Point(17, 95);
			this.NoneRadioButton.Name = "NoneRadioButton";
			this.NoneRadioButton.TabIndex = 0;
			this.NoneRadioButton.Text = "None/freeze";
			this.NoneRadioButton.CheckedChanged += new System.EventHandler(this.OnModeRadioButtonChanged);
			// 
			// ElementAmplitudeRadioButton
			// 
			this.ElementAmplitudeRadioButton.Location = new System.Drawing.Point(677, 251);
			this.ElementAmplitudeRadioButton.Name = "ElementAmplitudeRadioButton";
			this.ElementAmplitudeRadioButton.Size = new System.Drawing.Size(120, 24);
			this.ElementAmplitudeRadioButton.TabIndex = 0;
			this.ElementAmplitudeRadioButton.Text = "Element amplitude";
			this.ElementAmplitudeRadioButton.CheckedChanged += new System.EventHandler(this.OnModeRadioButtonChanged);
			// 
			// ModeGroupBox
			// 
			this.ModeGroupBox.Location = new System.Drawing.Point(17, 17);
			this.ModeGroupBox.Name = "ModeGroupBox";
			this.ModeGroupBox.TabIndex = 0;
			this.ModeGroupBox.TabStop = false;
			this.ModeGroupBox.Text = "Mode";
			// 
			// SingleRadioButton
			// 
			this.SingleRadioButton.Location = new System.Drawing.Point(888, 95);
			this.SingleRadioButton.Name = "SingleRadioButton";
			this.SingleRadioButton.TabIndex = 0;
			this.SingleRadioButton.Text = "Single";
			this.SingleRadioButton.CheckedChanged += new System.EventHandler(this.OnDecimationRadioButtonChanged);
			// 
			// AverageRadioButton
			// 
			this.AverageRadioButton.Location = new System.Drawing.Point(17, 329);
			this.AverageRadioButton.Name = "AverageRadioButton";
			this.AverageRadioButton.TabIndex = 0;
			this.AverageRadioButton.Text = "Average";
			// 
			// PeakRadioButton
			// 
			this.PeakRadioButton.Location = new System.Drawing.Point(139, 95);
			this.PeakRadioButton.Name = "PeakRadioButton";
			this.PeakRadioButton.TabIndex = 0;
			this.PeakRadioButton.Text = "Peak";
			this.PeakRadioButton.CheckedChanged += new System.EventHandler(this.OnDecimationRadioButtonChanged);
			// 
			// StartSampleTextBox
			// 
			this.StartSampleTextBox.AutoSize = false;
			this.StartSampleTextBox.Location = new System.Drawing.Point(546, 95);
			this.StartSampleTextBox.Name = "StartSampleTextBox";
			this.StartSampleTextBox.TabIndex = 0;
			this.StartSampleTextBox.Text = "";
			this.StartSampleTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.StartSampleTextBox.Validated += new System.EventHandler(this.OnStartSampleTextChanged);
			// 
			// StartSampleGroupBox
			// 
			this.StartSampleGroupBox.Location = new System.Drawing.Point(996, 251);
			this.StartSampleGroupBox.Name = "StartSampleGroupBox";
			this.StartSampleGroupBox.TabIndex = 0;
			this.StartSampleGroupBox.TabStop = false;
			this.StartSampleGroupBox.Text = "Start Sample";
			// 
			// SampleRangeGroupBox
			// 
			this.SampleRangeGroupBox.Location = new System.Drawing.Point(17, 17);
			this.SampleRangeGroupBox.Name = "SampleRangeGroupBox";
			this.SampleRangeGroupBox.TabIndex = 0;
			this.SampleRangeGroupBox.TabStop = false;
			this.SampleRangeGroupBox.Text = "Sample Range";
			// 
			// SampleRangeTextBox
			// 
			this.SampleRangeTextBox.AutoSize = false;
			this.SampleRangeTextBox.Location = new System.Drawing.Point(154, 329);
			this.SampleRangeTextBox.Name = "SampleRangeTextBox";
			this.SampleRangeTextBox.TabIndex = 0;
			this.SampleRangeTextBox.Text = "";
			this.SampleRangeTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.SampleRangeTextBox.Validated += new System.EventHandler(this.OnNoOfSamplesTextChanged);
			// 
			// StartSampleTrackBar
			// 
			this.StartSampleTrackBar.AutoSize = false;
			this.StartSampleTrackBar.Location = new System.Drawing.Point(878, 17);
			this.StartSampleTrackBar.Maximum = 40000;
			this.StartSampleTrackBar.Name = "StartSampleTrackBar";
			this.StartSampleTrackBar.SmallChange = 50;
			this.StartSampleTrackBar.TabIndex = 0;
			this.StartSampleTrackBar.TickFrequency = 5000;
			this.StartSampleTrackBar.Scroll += new System.EventHandler(this.OnStartSampleChanged);
			// 
			// DecimationGroupBox
			// 
			this.DecimationGroupBox.Location = new System.Drawing.Point(1018, 17);
			this.DecimationGroupBox.Name = "DecimationGroupBox";
			this.DecimationGroupBox.TabIndex = 0;
			this.DecimationGroupBox.TabStop = false;
			this.DecimationGroupBox.Text = "Decimation Method";
			// 
			// ScaleGroupBox
			// 
			this.ScaleGroupBox.Location = new System.Drawing.Point(778, 95);
			this.ScaleGroupBox.Name = "ScaleGroupBox";
			this.ScaleGroupBox.TabIndex = 0;
			this.ScaleGroupBox.TabStop = false;
			this.ScaleGroupBox.Text = "Scale";
			// 
			// AutomaticRadioButton
			// 
			this.AutomaticRadioButton.Location = new System.Drawing.Point(953, 173);
			this.AutomaticRadioButton.Name = "AutomaticRadioButton";
			this.AutomaticRadioButton.TabIndex = 0;
			this.AutomaticRadioButton.Text = "Automatic";
			this.AutomaticRadioButton.CheckedChanged += new System.EventHandler(this.OnScaleRadioButtonChanged);
			// 
			// ManualRadioButton
			// 
			this.ManualRadioButton.Location = new System.Drawing.Point(864, 251);
			this.ManualRadioButton.Name = "ManualRadioButton";
			this.ManualRadioButton.TabIndex = 0;
			this.ManualRadioButton.Text = "Manual";
			this.ManualRadioButton.CheckedChanged += new System.EventHandler(this.OnScaleRadioButtonChanged);
			// 
			// MinLabel
			// 
			this.MinLabel.Location = new System.Drawing.Point(1014, 95);
			this.MinLabel.Name = "MinLabel";
			this.MinLabel.TabIndex = 0;
			this.MinLabel.Text = "Minimum:";
			// 
			// MaxLabel
			// 
			this.MaxLabel.Location = new System.Drawing.Point(1093, 95);
			this.MaxLabel.Name = "MaxLabel";
			this.MaxLabel.TabIndex = 0;
			this.MaxLabel.Text = "Maximum:";
			// 
			// MinTextBox
			// 
			this.MinTextBox.AutoSize = false;
			this.MinTextBox.Location = new System.Drawing.Point(1099, 173);
			this.MinTextBox.Name = "MinTextBox";
			this.MinTextBox.TabIndex = 0;
			this.MinTextBox.Text = "";
			this.MinTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.MinTextBox.Validated += new System.EventHandler(this.OnMinTextBoxChanged);
			// 
			// MaxTextBox
			// 
			this.MaxTextBox.AutoSize = false;
			this.MaxTextBox.Location = new System.Drawing.Point(298, 329);
			this.MaxTextBox.Name = "MaxTextBox";
			this.MaxTextBox.TabIndex = 0;
			this.MaxTextBox.Text = "";
			this.MaxTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TextBox_KeyPress);
			this.MaxTextBox.Validated += new System.EventHandler(this.OnMaxTextBoxChanged);
			// 
			// ScaleMethodComboBox
			// 
			this.ScaleMethodComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ScaleMethodComboBox.Location = new System.Drawing.Point(432, 251);
			this.ScaleMethodComboBox.Name = "ScaleMethodComboBox";
			this.ScaleMethodComboBox.TabIndex = 0;
			this.ScaleMethodComboBox.SelectionChangeCommitted += new System.EventHandler(this.OnScaleMethodComboBoxSelectionChangeCommitted);
			// 
			// ScaleColorComboBox
			// 
			this.ScaleColorComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ScaleColorComboBox.Location = new System.Drawing.Point(1140, 251);
			this.ScaleColorComboBox.Name = "ScaleColorComboBox";
			this.ScaleColorComboBox.TabIndex = 0;
			this.ScaleColorComboBox.SelectionChangeCommitted += new System.EventHandler(this.OnScaleColorComboBoxSelectionChangeCommitted);
			// 
			// SamplePixelSizeGroupBox
			// 
			this.SamplePixelSizeGroupBox.Location = new System.Drawing.Point(563, 173);
			this.SamplePixelSizeGroupBox.Name = "SamplePixelSizeGroupBox";
			this.SamplePixelSizeGroupBox.TabIndex = 0;
			this.SamplePixelSizeGroupBox.TabStop = false;
			this.SamplePixelSizeGroupBox.Text = "Sample Pixel Size";
			// 
			// DuplicateElementPixelsNumericUpDown
			// 
			this.DuplicateElementPixelsNumericUpDown.Location = new System.Drawing.Point(719, 173);
			this.DuplicateElementPixelsNumericUpDown.Maximum = new System.Decimal(new int[] {
																								20,
																								0,
																								0,
																								0});
			this.DuplicateElementPixelsNumericUpDown.Minimum = new System.Decimal(new int[] {
																								1,
																								0,
																								0,
																								0});
			this.DuplicateElementPixelsNumericUpDown.Name = "DuplicateElementPixelsNumericUpDown";
			this.DuplicateElementPixelsNumericUpDown.TabIndex = 0;
			this.DuplicateElementPixelsNumericUpDown.Value = new System.Decimal(new int[] {
																							  1,
																							  0,
																							  0,
																							  0});
			this.DuplicateElementPixelsNumericUpDown.ValueChanged += new System.EventHandler(this.OnDuplicateElementPixelsNumericUpDownValueChanged);
			// 
			// DuplicateSamplePixelsNumericUpDown
			// 
			this.DuplicateSamplePixelsNumericUpDown.Location = new System.Drawing.Point(17, 251);
			this.DuplicateSamplePixelsNumericUpDown.Maximum = new System.Decimal(new int[] {
																							   20,
																							   0,
																							   0,
																							   0});
			this.DuplicateSamplePixelsNumericUpDown.Minimum = new System.Decimal(new int[] {
																							   1,
																							   0,
																							   0,
																							   0});
			this.DuplicateSamplePixelsNumericUpDown.Name = "DuplicateSamplePixelsNumericUpDown";
			this.DuplicateSamplePixelsNumericUpDown.TabIndex = 0;
			this.DuplicateSamplePixelsNumericUpDown.Value = new System.Decimal(new int[] {
																							 1,
																							 0,
																							 0,
																							 0});
			this.DuplicateSamplePixelsNumericUpDown.ValueChanged += new System.EventHandler(this.OnDuplicateSamplePixelsNumericUpDownValueChanged);
			// 
			// WidthLabel
			// 
			this.WidthLabel.Location = new System.Drawing.Point(17, 251);
			this.WidthLabel.Name = "WidthLabel";
			this.WidthLabel.TabIndex = 0;
			this.WidthLabel.Text = "Width:";
			// 
			// HeightLabel
			// 
			this.HeightLabel.Location = new System.Drawing.Point(108, 251);
			this.HeightLabel.Name = "HeightLabel";
			this.HeightLabel.TabIndex = 0;
			this.HeightLabel.Text = "Height:";
			// 
			// DebugButton
			// 
			this.DebugButton.Location = new System.Drawing.Point(394, 329);
			this.DebugButton.Name = "DebugButton";
			this.DebugButton.TabIndex = 0;
			this.DebugButton.Text = "Debug (to be removed)";
			this.DebugButton.Visible = false;
			// 
			// BScanTabPage
			// 
			this.SizeChanged += new System.EventHandler(this.OnSize);
			((System.ComponentModel.ISupportInitialize)(this.SampleRangeTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.StartSampleTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DuplicateElementPixelsNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.DuplicateSamplePixelsNumericUpDown)).EndInit();

        }

        /*****************************************/
        #region IObjectRunControl Members

		public void Start()
		{
			// The viewer exists only after LoadConfiguration, so all calls to it are guarded here.
			if (bScanViewer != null)
			{
				bScanViewer.Start();
			}
		}

		/// <summary>
		/// Reads the settings, creates the viewer and lays out the column. Call it once: each call
		/// creates another viewer and appends the combo box items again.
		/// </summary>
		public void LoadConfiguration(object pUnkConfigManager)
		{
			ParamStg configTopLevel = null;

			try 
			{
				// If the argument is not an IStructuredParameterStorage this is null, and Stop
				// then saves nothing.
				configStorage = pUnkConfigManager as Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage.IStructuredParameterStorage;
                configTopLevel = new ParamStg(configStorage); 
					
				// The values are read in order. An exception keeps the remaining fields at their
				// current values, and the viewer is still created below.
				startSample = configTopLevel.GetLongValue("StartSample", startSample);
				sampleRange = configTopLevel.GetLongValue("SampleRange", sampleRange);
				// The cast does not check the range. An unknown number falls through to the final
				// else branches below: Single decimation, Linear scale, Grey colour.
				decimationMethod = (DecimationMethodType)	configTopLevel.GetLongValue(DecimationMethodString, (int) decimationMethod);
				autoScale = configTopLevel.GetBoolValue("AutoScale", autoScale);
				manualScaleMin = configTopLevel.GetDoubleValue("ManualScaleMin", manualScaleMin);
				manualScaleMax = configTopLevel.GetDoubleValue("ManualScaleMax", manualScaleMax);
				scaleMethod = (Double2LevelConverter.ScaleMethodType) configTopLevel.GetLongValue("ScaleMethod", (int) scaleMethod);
				scaleColor = (ScaleColorType) configTopLevel.GetLongValue("ScaleColor", (int) scaleColor);
				duplicateElementPixels = configTopLevel.GetLongValue(DuplicateElementPixelsString, duplicateElementPixels);
				duplicateSamplePixels = configTopLevel.GetLongValue(DuplicateSamplePixelsString, duplicateSamplePixels);
			}
			catch (System.Exception exception)
			{
                MsgLog.LogDebugMessage("BScanTabPage Exception in LoadConfiguration" + exception.Message);
			}

			// Create the element viewer & give it the parameters.
			bScanViewer = new BScanElementView(
				topLevel, biteMode, startSample, sampleRange, decimationMethod,
				autoScale, manualScaleMin, manualScaleMax, scaleMethod, scaleColor, 
				duplicateElementPixels, duplicateSamplePixels, locallyActivated);
			// The viewer uses the location and size from the last OnSize. Before any resize these
			// are empty.
			Controls.Add(bScanViewer);
			bScanViewer.Location = bScanViewerLocation;
			bScanViewer.Size = bScanViewerSize;

			int y;
			// The group boxes are stacked 5 pixels apart down the column. Mode takes 5..65, start
			// sample 70..127, range 132..189, decimation 194..273, scale 278..425 and pixel size
			// 430..474. The debug button sits 25 pixels lower, at 499.
			int groupBoxTop = 5;
			int groupBoxHeight = 60;

			// Mode controls.
			Controls.Add(ModeGroupBox);
			ModeGroupBox.Location = new Point(3, groupBoxTop);
			ModeGroupBox.Size = new Size(MenuFieldWidth - 6, groupBoxHeight);
			y = 13;

			NoneRadioButton.Location = new Point(6, y);
			y += 19;

			ElementAmplitudeRadioButton.Location = new Point(6, y);

			ModeGroupBox.Controls.Add(NoneRadioButton);
			ModeGroupBox.Controls.Add(ElementAmplitudeRadioButton);

			// Setting Checked raises CheckedChanged, whose handler calls SetInfo on the viewer.
			// The viewer must therefore be created before this point.
			if (biteMode == BITEModeType.ElementAmplitude)
			{
				ElementAmplitudeRadioButton.Checked = true;
			}
			else
			{
				NoneRadioButton.Checked = true;
			}

			groupBoxTop += groupBoxHeight + 5;
			groupBoxHeight = 57;

			// Start sample controls.
			Controls.Add(StartSampleGroupBox);
			StartSampleGroupBox.Location = new Point(3, groupBoxTop);
			StartSampleGroupBox.Size = new Size(MenuFieldWidth - 6, groupBoxHeight);

			StartSampleGroupBox.Controls.Add(StartSampleTrackBar);
			StartSampleGroupBox.Controls.Add(StartSampleTextBox);
			StartSampleTrackBar.Location = new Point(3, 15);
			StartSampleTrackBar.Size = new Size(102, 35);
			// Setting Value throws unless startSample lies within 0..40000. It does not raise
			// Scroll, so the text box is filled separately.
			StartSampleTrackBar.Value = startSample;
			StartSampleTextBox.Location = new Point(StartSampleTrackBar.Width + 4, 22);
			StartSampleTextBox.Size = new Size(45, 17);
			StartSampleTextBox.Text = startSample.ToString();

			groupBoxTop += groupBoxHeight + 5;
			groupBoxHeight = 57;

			// Sample range controls.
			Controls.Add(SampleRangeGroupBox);
			SampleRangeGroupBox.Location = new Point(3, groupBoxTop);
			SampleRangeGroupBox.Size = new Size(MenuFieldWidth - 6, groupBoxHeight);

			SampleRangeGroupBox.Controls.Add(SampleRangeTrackBar);
			SampleRangeGroupBox.Controls.Add(SampleRangeTextBox);
			SampleRangeTrackBar.Location = new Point(3, 15);
			SampleRangeTrackBar.Size = new Size(102, 35);
			// The same applies here, but the range is 10..40000.
			SampleRangeTrackBar.Value = sampleRange;
			SampleRangeTextBox.Location = new Point(SampleRangeTrackBar.Width + 4, 22);
			SampleRangeTextBox.Size = new Size(45, 17);
			SampleRangeTextBox.Text = sampleRange.ToString();

			groupBoxTop += groupBoxHeight + 5;
			groupBoxHeight = 79;

			// Decimation controls.
			Controls.Add(DecimationGroupBox);
			DecimationGroupBox.Location = new Point(3, groupBoxTop);
			DecimationGroupBox.Size = new Size(MenuFieldWidth - 6, groupBoxHeight);
			y = 13;

			SingleRadioButton.Location = new Point(6, y);
			y += 19;

			AverageRadioButton.Location = new Point(6, y);
			y += 19;

			PeakRadioButton.Location = new Point(6, y);

			DecimationGroupBox.Controls.Add(SingleRadioButton);
			DecimationGroupBox.Controls.Add(AverageRadioButton);
			DecimationGroupBox.Controls.Add(PeakRadioButton);

			if (decimationMethod == DecimationMethodType.Average)
			{
				AverageRadioButton.Checked = true;
			}
			else
			{
				if (decimationMethod == DecimationMethodType.Peak)
				{
					PeakRadioButton.Checked = true;
				}
				else
				{
					SingleRadioButton.Checked = true;
				}
			}

			groupBoxTop += groupBoxHeight + 5;
			groupBoxHeight = 147;

			// Scale controls.
			Controls.Add(ScaleGroupBox);
			ScaleGroupBox.Location = new Point(3, groupBoxTop);
			ScaleGroupBox.Size = new Size(MenuFieldWidth - 6, groupBoxHeight);
			y = 13;

			AutomaticRadioButton.Location = new Point(6, y);
			y += 19;

			ManualRadioButton.Location = new Point(6, y);

			// The handler runs here and sends the scale mode to the viewer.
			if (autoScale == true)
			{
				AutomaticRadioButton.Checked = true;
			}
			else
			{
				ManualRadioButton.Checked = true;
			}
			y += 25;

			MinLabel.Location = new Point(22, y);
			MinLabel.Size = new Size(60, 17);
			MinTextBox.Location = new Point(85, y);
			MinTextBox.Size = new Size(MenuFieldWidth - 6 - MinTextBox.Location.X - 3, 17);
			// In logarithmic mode this can replace a non-positive manualScaleMin.
			SetMinText();

			y += 19;

			MaxLabel.Location = new Point(22, y);
			MaxLabel.Size = new Size(60, 17);
			MaxTextBox.Location = new Point(85, y);
			MaxTextBox.Size = new Size(MenuFieldWidth - 6 - MaxTextBox.Location.X - 3, 17);
			SetMaxText();

			y += 20;

			ScaleMethodComboBox.Location = new Point(6, y);
			ScaleMethodComboBox.Size = new Size(MenuFieldWidth - 12 - 3, 17);
			// The item order must match LogarithmicScaleIndex and LinearScaleIndex.
			ScaleMethodComboBox.Items.AddRange(
				new object[]{
								LogarithmicScaleString,
								LinearScaleString
							});
			if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
			{
				ScaleMethodComboBox.SelectedIndex = LogarithmicScaleIndex;
			}
			else
			{
				ScaleMethodComboBox.SelectedIndex = LinearScaleIndex;
			}

			y += 22;

			ScaleColorComboBox.Location = new Point(6, y);
			ScaleColorComboBox.Size = new Size(MenuFieldWidth - 12 - 3, 17);
			// The item order must match the Grey, Color64 and Color256 index constants.
			ScaleColorComboBox.Items.AddRange(
				new object[]{
								GreyScaleColorString,
								Color64ScaleColorString,
								Color256ScaleColorString
							});
			if (scaleColor == ScaleColorType.Color256)
			{
				ScaleColorComboBox.SelectedIndex = Color256ScaleColorIndex;
			}
			else if (scaleColor == ScaleColorType.Color64)
			{
				ScaleColorComboBox.SelectedIndex = Color64ScaleColorIndex;
			}
			else
			{
				ScaleColorComboBox.SelectedIndex = GreyScaleColorIndex;
			}

			ScaleGroupBox.Controls.Add(AutomaticRadioButton);
			ScaleGroupBox.Controls.Add(ManualRadioButton);
			ScaleGroupBox.Controls.Add(MinLabel);
			ScaleGroupBox.Controls.Add(MaxLabel);
			ScaleGroupBox.Controls.Add(MinTextBox);
			ScaleGroupBox.Controls.Add(MaxTextBox);
			ScaleGroupBox.Controls.Add(ScaleMethodComboBox);
			ScaleGroupBox.Controls.Add(ScaleColorComboBox);

			groupBoxTop += groupBoxHeight + 5;
			groupBoxHeight = 44;

			// Duplicate pixel size controls.
			Controls.Add(SamplePixelSizeGroupBox);
			SamplePixelSizeGroupBox.Location = new Point(3, groupBoxTop);
			SamplePixelSizeGroupBox.Size = new Size(MenuFieldWidth - 6, groupBoxHeight);
			y = 18;

			WidthLabel.Location = new Point(3, y + 2);
			WidthLabel.Size = new Size(42, 17);
			DuplicateElementPixelsNumericUpDown.Location = new Point(38, y -1);
			DuplicateElementPixelsNumericUpDown.Size = new Size(36, 17);
			// This throws outside 1..20. It raises ValueChanged, which sends the value to the
			// viewer.
			DuplicateElementPixelsNumericUpDown.Value = duplicateElementPixels;

			HeightLabel.Location = new Point(77, y + 2);
			HeightLabel.Size = new Size(42, 17);
			DuplicateSamplePixelsNumericUpDown.Location = new Point(115, y - 1);
			DuplicateSamplePixelsNumericUpDown.Size = new Size(36, 17);
			DuplicateSamplePixelsNumericUpDown.Value = duplicateSamplePixels;

			SamplePixelSizeGroupBox.Controls.Add(DuplicateElementPixelsNumericUpDown);
			SamplePixelSizeGroupBox.Controls.Add(DuplicateSamplePixelsNumericUpDown);
			SamplePixelSizeGroupBox.Controls.Add(WidthLabel);
			SamplePixelSizeGroupBox.Controls.Add(HeightLabel);

			groupBoxTop += groupBoxHeight + 25;
			groupBoxHeight = 22;

			// Debug button.
			Controls.Add(DebugButton);
			DebugButton.Location = new Point(3, groupBoxTop);
			DebugButton.Size = new Size(MenuFieldWidth - 6, groupBoxHeight);

			// Make sure the element viewer has the right configuration!
			if (bScanViewer != null) bScanViewer.LoadConfiguration(pUnkConfigManager);
		}

		public void AcquireServices(object pUnkRunContext)
		{
			if (bScanViewer != null) bScanViewer.AcquireServices(pUnkRunContext);
		}

		public void ReleaseServices()
		{
			if (bScanViewer != null) bScanViewer.ReleaseServices();
		}

		public void Stop()
		{
			ParamStg configTopLevel = null;

			try 
			{
				if (configStorage != null)
				{
					// Save configuration.
					configTopLevel = new ParamStg(configStorage);
 					// The keys must match those read in LoadConfiguration so that the settings
 					// round-trip.
 					configTopLevel.SetLongValue("StartSample", startSample);
					configTopLevel.SetLongValue("SampleRange", sampleRange);
					configTopLevel.SetLongValue(DecimationMethodString, (int) decimationMethod);
					configTopLevel.SetBoolValue("AutoScale", autoScale);
					configTopLevel.SetDoubleValue("ManualScaleMin", manualScaleMin);
					configTopLevel.SetDoubleValue("ManualScaleMax", manualScaleMax);
					configTopLevel.SetLongValue("ScaleMethod", (int) scaleMethod);
					configTopLevel.SetLongValue("ScaleColor", (int) scaleColor);
					configTopLevel.SetLongValue(DuplicateElementPixelsString, duplicateElementPixels);
					configTopLevel.SetLongValue(DuplicateSamplePixelsString, duplicateSamplePixels);
				}
			}
			catch (System.Exception exception)
			{
                MsgLog.LogDebugMessage("BScanTabPage Exception in Stop" + exception.Message);
			}

			// Once cleared, a second Stop saves nothing until LoadConfiguration runs again.
			configStorage = null;

			// Clean up.
			if (bScanViewer != null) bScanViewer.Stop();
		}

        #endregion
        /*****************************************/

		public void SetPreferredTransceiver(string transceiver)
		{
			if (bScanViewer != null)
			{
				bScanViewer.PreferredTransceiver = transceiver;
			}
		}
		private void DebugButton_Click(object sender, System.EventArgs e)
		{
			bScanViewer.SetInfo("Test", null);
		}

		// Control callbacks.
		private void OnModeRadioButtonChanged(object sender, System.EventArgs e)
		{
			// Fires for both the button losing and the button gaining the check, so the same mode
			// can be sent twice.
			if (ElementAmplitudeRadioButton.Checked == true)
			{
				biteMode = BITEModeType.ElementAmplitude;
			}
			else 
			{
				biteMode = BITEModeType.None;
			}

			bScanViewer.SetInfo("BiteMode", biteMode);
		}

		private void OnStartSampleChanged(object sender, System.EventArgs e)
		{
			// Scroll fires only on user movement. The text box is kept in step here.
			startSample = StartSampleTrackBar.Value;
			StartSampleTextBox.Text = startSample.ToString();
			bScanViewer.SetInfo("StartSample", startSample);
		}

		/// <summary>
		/// Runs on Validated, after focus leaves the box. Empty text is ignored. Unparsable text
		/// and out-of-range numbers restore the previous value.
		/// </summary>
		private void OnStartSampleTextChanged(object sender, System.EventArgs e)
		{
			if (StartSampleTextBox.Text.Length > 0)
			{
				int	value;
                
				try
				{
					value = Convert.ToInt32(StartSampleTextBox.Text);
				}
				catch
				{
                    value = startSample;
					StartSampleTextBox.Text = startSample.ToString();
				}
 
				// The bounds come from the track bar, so assigning Value below cannot throw. For
				// example, 50000 is rejected.
				if ((value <= StartSampleTrackBar.Maximum) && 
					(value >= StartSampleTrackBar.Minimum))
				{
					startSample = value;
					StartSampleTrackBar.Value = startSample;
					bScanViewer.SetInfo("StartSample", startSample);
				} 
				else
				{
					StartSampleTextBox.Text = startSample.ToString();
				}
			}
		}
 
		private void OnNoOfSamplesChanged(object sender, System.EventArgs e)
		{
			sampleRange = SampleRangeTrackBar.Value;
			SampleRangeTextBox.Text = sampleRange.ToString();
			bScanViewer.SetInfo("SampleRange", sampleRange);
		}

		private void OnNoOfSamplesTextChanged(object sender, System.EventArgs e)
		{
			if (SampleRangeTextBox.Text.Length > 0)
			{
				int	value;
                
				try
				{
					value = Convert.ToInt32(SampleRangeTextBox.Text);
				}
				catch
				{
					value = sampleRange;
					SampleRangeTextBox.Text = sampleRange.ToString();
				}
 
				if ((value <= SampleRangeTrackBar.Maximum) &&  
					(value >= SampleRangeTrackBar.Minimum))
				{
					sampleRange = value;
					SampleRangeTrackBar.Value = sampleRange;
					bScanViewer.SetInfo("SampleRange", sampleRange);
				} 
				else
				{
					SampleRangeTextBox.Text = sampleRange.ToString();
				}
			}
		}

		private void OnDecimationRadioButtonChanged(object sender, System.EventArgs e)
		{
			// Get current method.
			if (AverageRadioButton.Checked == true)
			{
				decimationMethod = DecimationMethodType.Average;
			}
			else
			{
				if (PeakRadioButton.Checked == true)
				{
					decimationMethod = DecimationMethodType.Peak;
				}
				else
				{
					decimationMethod = DecimationMethodType.Single;
				}
			}

			bScanViewer.SetInfo(DecimationMethodString, decimationMethod);
		}

		private void OnScaleRadioButtonChanged(object sender, System.EventArgs e)
		{
			autoScale = AutomaticRadioButton.Checked;
			bScanViewer.SetInfo("ScaleMode", autoScale);
		}

		private void OnMinTextBoxChanged(object sender, System.EventArgs e)
		{
			if (MinTextBox.Text.Length > 0)
			{
				double	value;
                
				try
				{
					value = Convert.ToDouble(MinTextBox.Text);
					
					if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
					{
						// In logarithmic mode the entry is in dB and is stored as amplitude. For
						// example, -120 gives 1E-6 and 60 gives 1000.
						value = Math.Pow(10.0,value/20.0);
					}
				}
				catch
				{
					// Set value to something sensible.
					value = manualScaleMin;
					SetMinText();
				}
 
				// Check range.
				if ((value >= 0) ||
					(scaleMethod == Double2LevelConverter.ScaleMethodType.Linear))
				{
					manualScaleMin = value;
					bScanViewer.SetInfo("ManualScaleMin", manualScaleMin);
				}
				else
				{
					SetMinText();
				}
			}
		}

		private void SetMinText()
		{
			if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
			{
				if (manualScaleMin <= 0)
				{
					// A non-positive amplitude has no logarithm. It is replaced, and the
					// replacement is stored as well.
					manualScaleMin = 1E-6;
				}
				MinTextBox.Text = Double2LevelConverter.dB(manualScaleMin).ToString("F1");
			}
			else
			{
				MinTextBox.Text = manualScaleMin.ToString(ManualScaleFormat);
			}
		}

		private void OnMaxTextBoxChanged(object sender, System.EventArgs e)
		{
			if (MaxTextBox.Text.Length > 0)
			{
				double	value;
                
				try
				{
					value = Convert.ToDouble(MaxTextBox.Text);
					
					if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
					{
						value = Math.Pow(10.0,value/20.0);
					}
				}
				catch
				{
					// Set value to something sensible.
					value = manualScaleMax;
					SetMaxText();
				}
 
				// Check range.
				if (value > 0)
				{
					manualScaleMax = value;
					bScanViewer.SetInfo("ManualScaleMax", manualScaleMax);
				}
				else
				{
					SetMaxText();
				}
			}
		}

		private void SetMaxText()
		{
			if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
			{
				if (manualScaleMax <= 0)
				{
					manualScaleMax = 1;
				}
				MaxTextBox.Text = Double2LevelConverter.dB(manualScaleMax).ToString("F1");
			}
			else
			{
				MaxTextBox.Text = manualScaleMax.ToString(ManualScaleFormat);
			}
		}

		private void OnScaleMethodComboBoxSelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (ScaleMethodComboBox.SelectedIndex == LogarithmicScaleIndex)
			{
				scaleMethod = Double2LevelConverter.ScaleMethodType.Logarithmic;
			}
			else
			{
				scaleMethod = Double2LevelConverter.ScaleMethodType.Linear;
			}
			// The stored amplitudes are unchanged. The boxes are only redrawn in the new unit,
			// apart from resetting non-positive limits when switching to logarithmic mode.
			bScanViewer.SetInfo("ScaleMethod", scaleMethod);
			SetMinText();
			SetMaxText();
		}

		private void OnScaleColorComboBoxSelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (ScaleColorComboBox.SelectedIndex == Color256ScaleColorIndex)
			{
				scaleColor = ScaleColorType.Color256;
			}
			else if (ScaleColorComboBox.SelectedIndex == Color64ScaleColorIndex)
			{
				scaleColor = ScaleColorType.Color64;
			}
			else
			{
				scaleColor = ScaleColorType.Grey;
			}
			bScanViewer.SetInfo("ScaleColor", scaleColor);
		}

		private void OnDuplicateElementPixelsNumericUpDownValueChanged(object sender, System.EventArgs e)
		{
			// The cast is exact because the control allows only whole numbers from 1 to 20.
			duplicateElementPixels = (int) DuplicateElementPixelsNumericUpDown.Value;
			bScanViewer.SetInfo(DuplicateElementPixelsString, duplicateElementPixels);
		}

		private void OnDuplicateSamplePixelsNumericUpDownValueChanged(object sender, System.EventArgs e)
		{
			duplicateSamplePixels = (int) DuplicateSamplePixelsNumericUpDown.Value;
			bScanViewer.SetInfo(DuplicateSamplePixelsString, duplicateSamplePixels);
		}

		/// <summary>
		/// Enter moves focus to the start-sample track bar. The text box then loses focus, and its
		/// Validated handler applies the typed value.
		/// </summary>
		private void TextBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{			
			if (sender is System.Windows.Forms.TextBox)
			{
				// Look out for an end of line character (generally because enter was pressed).
				if (e.KeyChar == '\r')
				{
					StartSampleTrackBar.Focus();
				}
			}
		}
    }
}
