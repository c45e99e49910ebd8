/*
 * Shows per-element amplitude samples as a B-scan image, with elements across and samples upward,
 * in a Windows Forms control. Each value is mapped to one of 256 palette indices and written into
 * an 8-bit indexed bitmap, which becomes the picture box background. SetInfo receives the display
 * settings and CalculateBITEParameters turns them into a sample window and decimation that are
 * pushed to parameter proxies on a parameter server. Data arrives through DataReceived and
 * AddSamplesToArray, which set drawNewBitmap and invalidate; OnPaint then rebuilds the bitmap and
 * draws the axis labels. AcquireServices must run before Start, and Stop undoes both
 * subscriptions.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;

using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
	public class BScanElementView : UserControl, IObjectRunControl, IParameterSubscriber2, IBiteCommunication, IObjectInfo
	{
        /// <summary>
        /// Set only when the constructor's first argument implements IInformation; it receives the
        /// active mode and supplies the "CommunicationObject".
        /// </summary>
        private IInformation topLevelManager;

		#region Member variables
		/// <summary>
		/// Number of palette levels; the level converter maps values into this range and the grey
		/// palette fills this many entries.
		/// </summary>
		private const int NoOfColors = 256;
		/// <summary>
		/// Reused between draws while the picture box size is unchanged; this control owns it and
		/// disposes the old one when the size changes.
		/// </summary>
		private Bitmap m_bmBScan = null;
		/// <summary>
		/// Built once in the constructor; at the end of each draw, scaleColor chooses which of the
		/// three is assigned to the bitmap.
		/// </summary>
		private ColorPalette m_cpGreyBScan = null;
		private ColorPalette m_cpColor64BScan = null;
		private ColorPalette m_cpColor256BScan = null;

		/// <summary>
		/// Replaced by ElementNumberX times ElementNumberY when either parameter changes; it caps
		/// the picture width and sets the scroll range.
		/// </summary>
		private int NoOfTdElements = 800; // Might be updated at runtime
		/// <summary>
		/// Taken from ElementNumberX; CardNumber uses it to group elements into cards.
		/// </summary>
		private int tdElementVertical = 20; // Number of Elements on each card/transceiver - Might be updated at runtime

		/// <summary>
		/// Copied from the scroll bar value at each bitmap draw; ElementNumber adds it to every
		/// column index.
		/// </summary>
		private int firstElementShown = 0;
		/// <summary>
		/// Set by CalculateBITEParameters and sent to the server as BITEDecimationFactor; the test
		/// data also uses it.
		/// </summary>
		private int decimationFactor = 1;

		/// <summary>
		/// Pixel rows per sample actually used, which can differ from wantedDuplicateSamplePixels
		/// when the sample range is small.
		/// </summary>
		private int duplicateSamplePixels = 1;
		/// <summary>
		/// Count of element columns written in the last drawn row; the right-hand element label
		/// depends on it.
		/// </summary>
		private int noOfElementsShown = 800;
		/// <summary>
		/// Number of samples spanned by the last bitmap, used to label the top of the sample axis.
		/// </summary>
		private int noOfSamplesShown = 400;
		/// <summary>
		/// Number of samples needed to fill the picture height; it fixes the last sample requested
		/// from the server.
		/// </summary>
		private int noOfBitmapSamples = 400;
		/// <summary>
		/// Scale limits and method actually applied at the last draw, printed in the info line
		/// under the image.
		/// </summary>
		private double scaleMinShown = 0.1;
		private double scaleMaxShown = 1.0;
		private Double2LevelConverter.ScaleMethodType scaleMethodShown = Double2LevelConverter.ScaleMethodType.Logarithmic;

		/// <summary>
		/// Statistics over the whole buffer, rebuilt on each reception; autoscaling and the info
		/// line read them.
		/// </summary>
		private int zeroValuesReceived = 0;
		private int nonZeroValuesReceived = 0;
		private double smallestNonZeroValueReceived = 0.0;
		private double largestValueReceived = 0.0;

		/// <summary>
		/// Set by every change that affects the image; OnPaint rebuilds the bitmap only while it is
		/// set, and only a completed fill clears it.
		/// </summary>
		private bool drawNewBitmap = true;

////GUI components
		private PictureBox pictureBox1;
		private HScrollBar hScrollBar1;

////User settings
		private BITEModeType biteMode;
		private SpecialProcessingType specialProcessing;
		private DecimationMethodType decimationMethod;
		private ElementSampleMethodType elementSampleMethod;
		private int startSample;
		private int sampleRange;
		/// <summary>
		/// Requested pixel rows per sample; CalculateBITEParameters may replace it with a larger
		/// value when few samples are requested.
		/// </summary>
		private int wantedDuplicateSamplePixels;
		/// <summary>
		/// Pixel columns per element; OnSize and pictureBox1_MouseMove divide by it, so it needs to
		/// be at least 1.
		/// </summary>
		private int duplicateElementPixels;
		private Double2LevelConverter.ScaleMethodType scaleMethod;
		private bool autoScale;
		private ScaleColorType scaleColor;
		private double manualScaleMin;
		private double manualScaleMax;

        /// <summary>
        /// When true, parameters are bound directly under fixed local paths, no transceiver list is
        /// subscribed, and the extra label lines under the sample numbers are not drawn.
        /// </summary>
        private bool locallyActivated = false;

		#endregion

        #region Parameters

        /// <summary>
        /// When empty, the first accepted transceiver name in the list is used; otherwise only this
        /// exact name is accepted.
        /// </summary>
        public string PreferredTransceiver { get; set; }
        /// <summary>
        /// Zero means no transceiver-list subscription is open; StartSubscription and
        /// CloseSubscription test it.
        /// </summary>
        private int SubscribeTransceiverCookie = 0;

		// The reference to the IParameterServer object, used to get objects remotely
        private IParameterServerDN paramServer = null;
        /// <summary>
        /// Replaced by the active data source's unique name in AcquireServices; it prefixes every
        /// subscribed path.
        /// </summary>
        private string serverApplicationPrefix = "local";
        /// <summary>
        /// Created anew on each AddBiteParameters call and terminated by RemoveBiteParameters.
        /// </summary>
        private ParameterProxySet paramSet = null;

        /// <summary>
        /// Each proxy is bound to a server path in AddBiteParameters; writes elsewhere are guarded
        /// by IsValid.
        /// </summary>
        private IntParameterProxy BITEFirstElementSample = new IntParameterProxy();
        private IntParameterProxy BITELastElementSample = new IntParameterProxy();
        private IntParameterProxy BITEDecimationMethod = new IntParameterProxy();
        private IntParameterProxy BITEDecimationFactor = new IntParameterProxy();
        private IntParameterProxy BITEPort = new IntParameterProxy();
        private IntParameterProxy SpecialProcessing = new IntParameterProxy();
        private IntParameterProxy ElementSampleMethod = new IntParameterProxy();
        private IntParameterProxy ElementNumberX = new IntParameterProxy();
        private IntParameterProxy ElementNumberY = new IntParameterProxy();

        /// <summary>
        /// Chooses the element and card numbering in ElementNumber and CardNumber; in non-local
        /// mode it is set to a fixed value, and in local mode it is read from the server.
        /// </summary>
        private StringParameterProxy systemName = new StringParameterProxy();

        /// <summary>
        /// Transceiver name picked in NotifyValueChanged; it becomes part of every non-local
        /// parameter path.
        /// </summary>
        private string Transceiver = "";

        #endregion //Parameters

        #region Communication
		/// <summary>
		/// Obtained from the top-level manager in AcquireServices; it delivers data to DataReceived
		/// after Subscribe(this), takes the BITE port and has its reception reset when the sample
		/// window changes.
		/// </summary>
		private ElementDataReception communicationObject;
		#endregion //Communication

		#region Interface IObjectInfo
		string description;
		int iD;
		string name = "BScanElementView";

		/// <summary>
		/// Of the IObjectInfo members, Owner, CLSID and MetaObject return null and SubObjectsCount
		/// returns 0; only Description, ID and Name keep values.
		/// </summary>
		public object Owner
		{
			get {
				return null;
			}
		}

		public string CLSID
		{
			get {
				return null;
			}
		}

		public string Description
		{
			get {
				return description;
			}
			set {
				description = value;
			}
		}

		public int ID
		{
			get {
				return iD;
			}
			set {
				iD = value;
			}
		}

		public object MetaObject
		{
			get {
				return null;
			}
		}

		public string Name
		{
			get {
				return name;
			}
			set {
				name = value;
			}
		}

		public int SubObjectsCount
		{
			get {
				return 0;
			}
		}

		#endregion //Interface IObjectInfo

		#region Constructor
        /// <summary>
        /// Stores the initial settings, reports the mode to the top-level manager and builds the
        /// controls and the three palettes; nothing is sent to the server until Start.
        /// </summary>
        public BScanElementView(object TopLevel, BITEModeType BITEMode,
            int StartSample, int SampleRange, DecimationMethodType DecimationMethod,
            bool AutoScale, double ManualScaleMin, double ManualScaleMax, Double2LevelConverter.ScaleMethodType ScaleMethod,
			ScaleColorType ScaleColor, int DuplicateElementPixels, int DuplicateSamplePixels, bool local)
		{
			if (TopLevel is IInformation)
				topLevelManager = TopLevel as IInformation;

            locallyActivated = local;

			biteMode = BITEMode;
			// ElementAmplitude turns on NormalAndBITE processing; any other mode gives Normal,
			// under which CalculateBITEParameters and DataReceived return at once.
			if (biteMode == BITEModeType.ElementAmplitude)
			{
				specialProcessing = SpecialProcessingType.NormalAndBITE;
				elementSampleMethod = ElementSampleMethodType.Amplitude;
			}
			else
			{
				specialProcessing = SpecialProcessingType.Normal;
				elementSampleMethod = ElementSampleMethodType.Amplitude;
			}

			topLevelManager.SetInfo("BScanActive", biteMode);

			////User settings
			startSample = StartSample;
			sampleRange = SampleRange;
			decimationMethod = DecimationMethod;
			autoScale = AutoScale;
			manualScaleMin = ManualScaleMin;
			manualScaleMax = ManualScaleMax;
			scaleMethod = ScaleMethod;
			scaleColor = ScaleColor;
			duplicateElementPixels = DuplicateElementPixels;
			wantedDuplicateSamplePixels = DuplicateSamplePixels;

            // The palettes are built after the controls so that they can use this control's width
            // and height for their temporary bitmaps.
            InitializeComponent();
            
            MakeColor256Palette();
			MakeColor64Palette();
			MakeGreyPalette();
		}
		#endregion

		#region Windows Forms Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The components container holds the tooltip, so disposing it releases the tooltip as
			// well.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region GUI
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Creates the picture box, scroll bar and tooltip, applies their resources, and wires
		/// MouseMove, Scroll, Paint and SizeChanged to this control's handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BScanElementView));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureBox1_MouseMove);
			// 
			// hScrollBar1
			// 
			resources.ApplyResources(this.hScrollBar1, "hScrollBar1");
			this.hScrollBar1.Maximum = 799;
			this.hScrollBar1.Name = "hScrollBar1";
			this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
			// 
			// BScanElementView
			// 
			this.Controls.Add(this.hScrollBar1);
			this.Controls.Add(this.pictureBox1);
			this.Name = "BScanElementView";
			resources.ApplyResources(this, "$this");
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
			this.SizeChanged += new System.EventHandler(this.OnSize);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Margins around the picture box: 40 pixels on the left for the sample labels, and 120 at
		/// the bottom for the scroll bar, element labels and two info lines.
		/// </summary>
		const int pictureBoxStartOffsetX = 40;
        const int pictureBoxStartOffsetY = 10;
        const int pictureBoxStopOffsetX = 10;
        const int pictureBoxStopOffsetY = 120;
		const int hScrollBarStartOffsetY = 2;
		const int hScrollBarHeight = 17;

		const int elementTextStartOffsetY = 5; //Below/above hScrollbar

		const int infoTextStartOffsetY = 5;
		const int infoTextsSpacingY = 5;

		/// <summary>
		/// Lays out the picture box and scroll bar. Example with 800 elements at 1 pixel each: a
		/// control 1000 wide gives 950 pixels, which is capped at 800, and scrolling is off. A
		/// control 500 wide gives 450 visible elements, LargeChange 450 and Maximum 799, so the
		/// highest value is 350 and the last element shown is 799. SetInfo also calls it directly
		/// with null arguments, and element-count changes queue it.
		/// </summary>
		private void OnSize(object sender, EventArgs e)
		{
			pictureBox1.Location = new Point(pictureBoxStartOffsetX,pictureBoxStartOffsetY);

			int width = this.Width - pictureBoxStartOffsetX - pictureBoxStopOffsetX;			
			bool horizontalScrollEnabled = true;
			int noOfElements = this.NoOfTdElements;
			if (width >= noOfElements * this.duplicateElementPixels)
			{
				width = noOfElements * this.duplicateElementPixels;
				horizontalScrollEnabled = false;
			}
			pictureBox1.Width = width;
			pictureBox1.Height = this.Height - pictureBoxStartOffsetY - pictureBoxStopOffsetY;

			hScrollBar1.Location = new Point(pictureBoxStartOffsetX,pictureBoxStartOffsetY+pictureBox1.Height+hScrollBarStartOffsetY);
			hScrollBar1.Size = new Size(width,hScrollBarHeight);
			// Every resize returns the view to the first element.
			hScrollBar1.Value = 0;
			if (horizontalScrollEnabled && noOfElements > 0 && width > 0)
			{
				hScrollBar1.Enabled = true;
				// Whole elements that fit, e.g. 950 pixels at 3 pixels per element gives 316.
				int Elements = width / this.duplicateElementPixels;
				int BackScroll = noOfElements - Elements;
				hScrollBar1.LargeChange = Elements;
				hScrollBar1.Maximum = BackScroll+hScrollBar1.LargeChange-1;
			}
			else
			{
				hScrollBar1.Maximum = 799;
				hScrollBar1.Enabled = false;
			}

			if (noOfElements != NoOfTdElements)
                MsgLog.LogDebugMessage("No of elements changed from " + noOfElements.ToString() + " to " + NoOfTdElements.ToString());

			// Must follow the height update, because the decimation and sample count are derived
			// from pictureBox1.Height.
			CalculateBITEParameters();

			// A size change always needs a new bitmap, even with unchanged data.
			this.drawNewBitmap = true;
			this.Invalidate();
		}

		/// <summary>
		/// Rebuilds the bitmap when flagged and draws the labels. With no data and a non-empty
		/// area, it hides the picture box and draws a white frame with a cross on the control
		/// surface beneath it, then returns so that the box stays hidden.
		/// </summary>
		private void OnPaint(object sender, PaintEventArgs e)
		{
			//if this is the first time to call draw we need to create a new bitmp.
			if (drawNewBitmap)
			{
				DrawBScanBitMap();
			}

			DrawCoordinateSystem(e);

			if (sampleArray == null || sampleArray.NoOfSamples <= 0)
			{//if we don't have any data, we paint it gray
				if (pictureBox1.Height > 0 && pictureBox1.Width > 0)
				{//only if we have any area to draw in
					pictureBox1.Visible = false;
					Graphics g = e.Graphics;
					Pen myPen = new Pen(System.Drawing.Color.White);
					myPen.Width = 2;
					Point topLeft = new Point(pictureBoxStartOffsetX+1,pictureBoxStartOffsetY+1);
					Point topRight = new Point(pictureBoxStartOffsetX+pictureBox1.Width-1,pictureBoxStartOffsetY+1);
					Point bottomRight = new Point(pictureBoxStartOffsetX+pictureBox1.Width-1,pictureBoxStartOffsetY+pictureBox1.Height-1);
					Point bottomLeft = new Point(pictureBoxStartOffsetX+1,pictureBoxStartOffsetY+pictureBox1.Height-1);
					g.DrawLine(myPen, topLeft, bottomRight);
					g.DrawLine(myPen, topRight, bottomLeft);
					g.DrawLine(myPen, topLeft, topRight);
					g.DrawLine(myPen, topRight, bottomRight);
					g.DrawLine(myPen, bottomRight, bottomLeft);
					g.DrawLine(myPen, bottomLeft, topLeft);
					myPen.Dispose();
					return;
				}
			}
			// Reached when data exists, or when the area is empty.
			pictureBox1.Visible = true;
		}

		/// <summary>
		/// Draws the element numbers under the scroll bar, the sample numbers on the left, the
		/// rotated "Samples" caption, and two info lines with the scale and the received
		/// statistics. It returns early without data or drawing area.
		/// </summary>
		private void DrawCoordinateSystem(PaintEventArgs e)
		{
			try
			{
				if (sampleArray == null || sampleArray.NoOfSamples <= 0 || pictureBox1.Height <= 0 || pictureBox1.Width <= 0)
					return;

				Graphics g = e.Graphics;

				string text;
				SizeF textSize;
				Font font = System.Windows.Forms.Control.DefaultFont;
				SolidBrush brush = new SolidBrush(System.Windows.Forms.Control.DefaultForeColor);

				//Upper left corner, left (transducer element number shown)
				text = ElementNumber(0).ToString();
				// ElementNumber(0) already includes the scroll offset, so this labels the leftmost
				// visible column.
				PointF point = new PointF(pictureBoxStartOffsetX, pictureBoxStartOffsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY);
				g.DrawString(text, font, brush, point);

				//Lower middle, middle (transducer element number shown)
				text = "Elements";
				textSize = g.MeasureString(text, font);
				point = new PointF(pictureBoxStartOffsetX + (pictureBox1.Width-(int)textSize.Width)/2, pictureBoxStartOffsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY);
				g.DrawString(text, font, brush, point);

				//Lower middle, right (transducer element number shown)
				int elementToShow = firstElementShown+noOfElementsShown-1;
				if (elementToShow == NoOfTdElements)
					elementToShow -= 1;
				text = ElementNumber(elementToShow-firstElementShown).ToString();
				textSize = g.MeasureString(text, font);
				point = new PointF(pictureBoxStartOffsetX + pictureBox1.Width - (int)textSize.Width, pictureBoxStartOffsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY);
				g.DrawString(text, font, brush, point);

				//Upper middle (in bitebar at 5m)
				int sampleToShow = sampleArray.FirstElementSample + (noOfSamplesShown-1) * sampleArray.DecimationFactor;
				text = sampleToShow.ToString();
				textSize = g.MeasureString(text, font);
				point = new PointF((pictureBoxStartOffsetX-textSize.Width)/2, pictureBoxStartOffsetY);
				g.DrawString(text, font, brush, point);
				//Added later: sample to depth in meter below the number
				if (!locallyActivated)
				{
					// The second line scales the sample index by a fixed factor and prints it with
					// no decimals in parentheses.
					text = "(" + (Convert.ToDouble(sampleToShow) * 0.01184).ToString("f0") + "m)";
					textSize = g.MeasureString(text, font);
					point = new PointF((pictureBoxStartOffsetX - textSize.Width) / 2, pictureBoxStartOffsetY + font.GetHeight());
					g.DrawString(text, font, brush, point);
				}

				//Lower left corner (bitebar at 0m)
				text = sampleArray.FirstElementSample.ToString();
				textSize = g.MeasureString(text, font);
				point = new PointF((pictureBoxStartOffsetX-textSize.Width)/2, pictureBoxStartOffsetY + pictureBox1.Height - font.GetHeight());
				g.DrawString(text, font, brush, point);
				//Added later: sample to depth in meter below the number
				if (!locallyActivated)
				{
					text = "(" + (Convert.ToDouble(sampleArray.FirstElementSample) * 0.01184).ToString("f0") + "m)";
					textSize = g.MeasureString(text, font);
					point = new PointF((pictureBoxStartOffsetX - textSize.Width) / 2, pictureBoxStartOffsetY + pictureBox1.Height);
					g.DrawString(text, font, brush, point);
				}

				//Middle left, under sample (center of bitebar)
				text = "Samples";
				textSize = g.MeasureString(text, font);
				//Center the resulting text between x=0 and the picturebox top
                point = new PointF(pictureBoxStartOffsetY + (pictureBox1.Height - textSize.Width) / 2, (0 - (pictureBoxStartOffsetX + font.GetHeight())) / 2);
				g.RotateTransform(90);
				g.DrawString(text, font, brush, point);
				// Undoes the rotation so that the info lines below are drawn upright.
				g.RotateTransform(-90);

				//Lower left corner, left, below the middle left sample text (to appear below horizontal scrollbar)
				//Scale Information (sacle type, scale limits)
				text = this.scaleMethodShown == Double2LevelConverter.ScaleMethodType.Logarithmic ? "Logarithmic" : "Linear";
				text += " scale from " + this.scaleMinShown.ToString();
				text += this.scaleMinShown > 0 ? " (" + Double2LevelConverter.dB(this.scaleMinShown).ToString("f2") + " dB)" : "";
				text += " to " + this.scaleMaxShown.ToString();
				text += this.scaleMaxShown > 0 ? " (" + Double2LevelConverter.dB(this.scaleMaxShown).ToString("f2") + " dB)" : "";
				point = new PointF(pictureBoxStartOffsetX, pictureBoxStartOffsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY + font.GetHeight() + infoTextsSpacingY);
				g.DrawString(text, font, brush, point);
				//Smallest and largest values received + how many zeroes
				text = "Min.non-zero:" + this.smallestNonZeroValueReceived.ToString();
				text += this.smallestNonZeroValueReceived > 0 ? " (" + Double2LevelConverter.dB(this.smallestNonZeroValueReceived).ToString("f2") + " dB)" : "";
				text += " Max.:" + this.largestValueReceived.ToString();
				text += this.largestValueReceived > 0 ? " (" + Double2LevelConverter.dB(this.largestValueReceived).ToString("f2") + " dB)" : "";
				text += " Non-zeroes:" + this.nonZeroValuesReceived.ToString();
				text += " Zeroes:" + this.zeroValuesReceived.ToString();
				// Placed one font height plus the spacing below the scale line.
				point = new PointF(point.X, point.Y+font.GetHeight()+infoTextsSpacingY);
				g.DrawString(text, font, brush, point);
				brush.Dispose();
			}
			catch
			{//This is as it should be.... no elements yet...
			}
		}

		#endregion

		#region Create BScan method
		/// <summary>
		/// Chooses the scale, maps every visible element and sample to a palette index, writes the
		/// pixels and hands the bitmap to the picture box. It returns without clearing
		/// drawNewBitmap when there is no data or no area, so the next paint tries again.
		/// </summary>
		private void DrawBScanBitMap()
		{
			try
			{
				if (sampleArray == null || sampleArray.NoOfSamples <= 0 || pictureBox1.Height <= 0 || pictureBox1.Width <= 0)
					return;

				//Used to check the settings for the elementscale.
				scaleMethodShown = this.scaleMethod;
				// Manual scale with 0 < min < max uses both limits as given.
				if (this.autoScale == false && this.manualScaleMin > 0.0 && this.manualScaleMin < this.manualScaleMax)
				{
					//The max and min level is set manualy.
					scaleMinShown = this.manualScaleMin;
					scaleMaxShown = this.manualScaleMax;
				}
				else if (this.autoScale == false && this.manualScaleMin <= 0.0) //Chooses minimum float as minimum.
				{ //The max level is set manualy
					scaleMinShown = float.Epsilon;
					if (this.manualScaleMin < this.manualScaleMax)
					{
						scaleMaxShown = this.manualScaleMax;
					}
					else
					{
						scaleMaxShown = 1.0;
					}
				}
				else if (this.autoScale == false && this.manualScaleMin >= this.manualScaleMax)
				{//The min is set manualy
					scaleMinShown = this.manualScaleMin;
					scaleMaxShown = this.manualScaleMin * 1000.0;
				}
				else if (this.nonZeroValuesReceived == 0)
				{
					scaleMinShown = 0.1;
					scaleMaxShown = 1.0;
				}
				else if (this.smallestNonZeroValueReceived == this.largestValueReceived)
				{
					scaleMinShown = this.largestValueReceived / 10;
					scaleMaxShown = this.largestValueReceived * 10;
				}
				else
				{
					scaleMinShown = this.smallestNonZeroValueReceived;
					scaleMaxShown = this.largestValueReceived;
				}
				Double2LevelConverter levelConv = new Double2LevelConverter(scaleMethodShown, NoOfColors, scaleMinShown, scaleMaxShown);

				// The bitmap is reused while the picture size is unchanged.
				// A bitmap of the old size is let go by the picture box and disposed.
				if (m_bmBScan == null || m_bmBScan.Height != pictureBox1.Height || m_bmBScan.Width != pictureBox1.Width)
				{
					// The picture box lets go of the old bitmap before it is disposed.
					pictureBox1.BackgroundImage = null;
					if (m_bmBScan != null)
						m_bmBScan.Dispose();
					m_bmBScan = new Bitmap(pictureBox1.Width, pictureBox1.Height, PixelFormat.Format8bppIndexed);
				}


				Size size = new Size(pictureBox1.Width, pictureBox1.Height);
				Point point = new Point(0, 0);
				Rectangle rect = new Rectangle(point, size);
				unsafe
				{
					BitmapData destinationData = m_bmBScan.LockBits(rect,
						ImageLockMode.ReadWrite,
						PixelFormat.Format8bppIndexed);
					try
					{
						Byte* pDestinationPixels =
							(Byte*)destinationData.Scan0.ToPointer();

						// Read inside the draw, so a scroll takes effect by setting drawNewBitmap
						// and invalidating.
						firstElementShown = hScrollBar1.Value;

						int sample = 0;
						// Rows are filled bottom up: row idy goes to bitmap line Height-(idy+1),
						// so sample 0 sits at the bottom. Each sample fills duplicateSamplePixels
						// rows and each element duplicateElementPixels columns; the offset uses
						// Stride because lines can be padded. Example: height 400 with 2 rows per
						// sample covers 200 samples.
						for (int idy = 0; idy < pictureBox1.Height; )
						{
							for (int idy2 = 0; idy2 < this.duplicateSamplePixels && idy < pictureBox1.Height; idy2++, idy++)
							{
								// noOfElementsShown restarts on every row, so after the loop it
								// holds the column count of the last row, a partial column
								// included.
								int element = ElementNumber(0);
								noOfElementsShown = 0;
								for (int idx = 0; idx < pictureBox1.Width; )
								{
									element = ElementNumber(noOfElementsShown);
									Byte bValue = 0;
									// Columns past the data's element count, and rows past its
									// sample count, get palette index 0.
									if (element < sampleArray.NumberOfElements && element >= 0 && sample < sampleArray.NoOfSamples)
									{
										bValue = (Byte)(levelConv.Level(sampleArray.f[element, sample]));
									}

									for (int idx2 = 0; idx2 < this.duplicateElementPixels && idx < pictureBox1.Width; idx2++, idx++)
									{
										*(pDestinationPixels + (((pictureBox1.Height - (idy + 1)) * destinationData.Stride) + idx)) = bValue;
									}
									noOfElementsShown++;
								}
							}
							sample++;
						}
						// With a height not divisible by the rows per sample, the last partial
						// group counts too, e.g. height 401 at 2 rows gives 201.
						noOfSamplesShown = sample;

						if (scaleColor == ScaleColorType.Color256)
							m_bmBScan.Palette = m_cpColor256BScan;
						else if (scaleColor == ScaleColorType.Color64)
							m_bmBScan.Palette = m_cpColor64BScan;
						else
							m_bmBScan.Palette = m_cpGreyBScan;
					}
					finally
					{
						// Unlocked even when filling fails, so that the next draw can lock the bitmap again.
						m_bmBScan.UnlockBits(destinationData);
					}

					// Clearing first makes the assignment a change even when the same bitmap
					// object is reused, so the picture box shows the new pixels.
					pictureBox1.BackgroundImage = null;
					pictureBox1.BackgroundImage = m_bmBScan;
					drawNewBitmap = false;

					return;
				}
			}
			catch
			{//Just to catch outside elements, and not crashing the prg
			}
		}
		#endregion

		#region Add samples to buffer and image

		/// <summary>
		/// Persistent buffer: the first reception copies the data into a new object, later ones are
		/// Set into it. Its element count follows NoOfTdElements, and DataReceived drops it while
		/// processing is Normal.
		/// </summary>
		ElementAmplitudeData sampleArray = null;
		/// <summary>
		/// Reused by the "Test" request so that repeated tests do not allocate a new buffer.
		/// </summary>
		ElementAmplitudeData testSampleArray = null;

		/// <summary>
		/// Merges received data into sampleArray, rebuilds the statistics and requests a redraw.
		/// Zero serves as "unset" for the smallest value. Example: values 0, 0.5, 0.2, 0 give two
		/// zeroes, two non-zeroes, smallest 0.2 and largest 0.5. Inputs that are not
		/// ElementAmplitudeData are ignored.
		/// </summary>
		private void AddSamplesToArray(Object o)
		{
			ElementAmplitudeData sampleArrayNew = o as ElementAmplitudeData;
			if (sampleArrayNew != null)
			{
				if (sampleArray != null)
				{
					sampleArray.Set(sampleArrayNew);
				}
				else
				{
					sampleArray = new ElementAmplitudeData(sampleArrayNew);
					sampleArray.NumberOfElements = this.NoOfTdElements;
				}

				zeroValuesReceived = 0;
				nonZeroValuesReceived = 0;
				smallestNonZeroValueReceived = 0;
				largestValueReceived = 0;
				// The element bound comes from this view's element count, and the sample bound
				// from the data.
				for (int i = 0; i < sampleArray.NumberOfElements; i++)
				{
					for (int j = 0; j < sampleArray.NoOfSamples; j++)
					{
						float v = sampleArray.f[i, j];
						if (v == 0.0)
						{
							zeroValuesReceived++;
						}
						else
						{
							nonZeroValuesReceived++;
							if (v < smallestNonZeroValueReceived || smallestNonZeroValueReceived == 0.0)
								smallestNonZeroValueReceived = v;
							if (v > largestValueReceived)
								largestValueReceived = v;
						}
					}
				}
				drawNewBitmap = true;
				this.Invalidate();
			}
		}
		#endregion

		#region Create Color Palettes

		/// <summary>
		/// The palette is taken from a temporary bitmap because ColorPalette has no public
		/// constructor. The three bands cover all 256 entries: black to blue (0 to 84), blue to
		/// green (85 to 169), and green through yellow to red (170 to 255). Math.Min keeps
		/// components at or below 255, as FromArgb requires.
		/// </summary>
		private void MakeColor256Palette()
		{
			Bitmap tempBm = new Bitmap(this.Width, this.Height, PixelFormat.Format8bppIndexed);
			m_cpColor256BScan = tempBm.Palette;
			tempBm.Dispose();

			for (int i = 0; i < 85; i++)
			{
				m_cpColor256BScan.Entries[i] = System.Drawing.Color.FromArgb(i/2, i/2, i*3);
			}
			for (int i = 0; i < 85; i++)
			{
				m_cpColor256BScan.Entries[i+85] = System.Drawing.Color.FromArgb(40 + i/2, Math.Min(255, 40 + i*3), 255-i*3);
			}
			for (int i = 0; i < 86; i++)
			{
				m_cpColor256BScan.Entries[i+170] = System.Drawing.Color.FromArgb(Math.Min(255, 80+i*3), 255-i*3, 0);
			}
		}

		/// <summary>
		/// Same curve as the 256-colour palette, but each colour fills four consecutive entries,
		/// giving 64 steps: 21 + 21 + 22 groups covering entries 0 to 255.
		/// </summary>
		private void MakeColor64Palette()
		{
			Bitmap tempBm = new Bitmap(this.Width, this.Height, PixelFormat.Format8bppIndexed);
			m_cpColor64BScan = tempBm.Palette;
			tempBm.Dispose();

			for (int i = 0; i < 84; i+=4)
			{
				m_cpColor64BScan.Entries[i] = System.Drawing.Color.FromArgb(i/2, i/2, i*3);
				m_cpColor64BScan.Entries[i+1] = System.Drawing.Color.FromArgb(i/2, i/2, i*3);
				m_cpColor64BScan.Entries[i+2] = System.Drawing.Color.FromArgb(i/2, i/2, i*3);
				m_cpColor64BScan.Entries[i+3] = System.Drawing.Color.FromArgb(i/2, i/2, i*3);
			}
			for (int i = 0; i < 84; i+=4)
			{
				m_cpColor64BScan.Entries[i+84] = System.Drawing.Color.FromArgb(40 + i/2, Math.Min(255, 40 + i*3), 255-i*3);
				m_cpColor64BScan.Entries[i+84+1] = System.Drawing.Color.FromArgb(40 + i/2, Math.Min(255, 40 + i*3), 255-i*3);
				m_cpColor64BScan.Entries[i+84+2] = System.Drawing.Color.FromArgb(40 + i/2, Math.Min(255, 40 + i*3), 255-i*3);
				m_cpColor64BScan.Entries[i+84+3] = System.Drawing.Color.FromArgb(40 + i/2, Math.Min(255, 40 + i*3), 255-i*3);
			}
			for (int i = 0; i < 88; i+=4)
			{
				m_cpColor64BScan.Entries[i+168] = System.Drawing.Color.FromArgb(Math.Min(255, 80+i*3), 255-i*3, 0);
				m_cpColor64BScan.Entries[i+168+1] = System.Drawing.Color.FromArgb(Math.Min(255, 80+i*3), 255-i*3, 0);
				m_cpColor64BScan.Entries[i+168+2] = System.Drawing.Color.FromArgb(Math.Min(255, 80+i*3), 255-i*3, 0);
				m_cpColor64BScan.Entries[i+168+3] = System.Drawing.Color.FromArgb(Math.Min(255, 80+i*3), 255-i*3, 0);
			}
		}

		/// <summary>
		/// Index i maps to grey level i, so larger values are lighter.
		/// </summary>
		private void MakeGreyPalette()
		{
			Bitmap tempBm = new Bitmap(this.Width, this.Height, PixelFormat.Format8bppIndexed);
			m_cpGreyBScan = tempBm.Palette;
			tempBm.Dispose();
			for (int i = 0; i < NoOfColors; i++)
			{
				m_cpGreyBScan.Entries[i] = System.Drawing.Color.FromArgb(i, i, i);
			}
		}
		#endregion

		#region IBiteCommunication
        /// <summary>
        /// Applies one setting, named by InfoType, and recomputes or redraws only as far as that
        /// setting needs. Settings that change the sample window run CalculateBITEParameters first,
        /// so that the server is asked for matching data; scale settings only redraw. An unknown
        /// type is logged.
        /// </summary>
        public void SetInfo(string InfoType, object o)
        {
            // Uses the same mode mapping as the constructor, then pushes the result to the server
            // where the proxies are bound.
            if (InfoType == BITECommunicationInfoTypes.BiteMode)
            {
                this.biteMode = (BITEModeType)o;
                if (this.biteMode == BITEModeType.ElementAmplitude)
                {
                    specialProcessing = SpecialProcessingType.NormalAndBITE;
                    elementSampleMethod = ElementSampleMethodType.Amplitude;
                }
                else
                {
                    specialProcessing = SpecialProcessingType.Normal;
                    elementSampleMethod = ElementSampleMethodType.Amplitude;
                }
                topLevelManager.SetInfo(BITECommunicationInfoTypes.BScanActive, this.biteMode);
                if (SpecialProcessing.IsValid() == true)
                    SpecialProcessing.Set(specialProcessing);
                if (ElementSampleMethod.IsValid() == true)
                    ElementSampleMethod.Set(elementSampleMethod);
                CalculateBITEParameters();
            }
            else if (InfoType == BITECommunicationInfoTypes.StartSample)
            {
                this.startSample = (int) o;
                CalculateBITEParameters();
                this.drawNewBitmap = true;
                this.Invalidate();
            }
            else if (InfoType == BITECommunicationInfoTypes.SampleRange)
            {
                this.sampleRange = (int) o;
                CalculateBITEParameters();
                this.drawNewBitmap = true;
                this.Invalidate();
            }
            else if (InfoType == BITECommunicationInfoTypes.DecimationMethod)
            {
                // Only forwarded to the server; the current image is not redrawn.
                this.decimationMethod = (DecimationMethodType)o;
                if (BITEDecimationMethod.IsValid() == true)
                    BITEDecimationMethod.Set(decimationMethod);
            }
            else if (InfoType == BITECommunicationInfoTypes.ScaleMode)
            {
                this.autoScale = (bool) o;
                this.drawNewBitmap = true;
                this.Invalidate();
            }
            else if (InfoType == BITECommunicationInfoTypes.ManualScaleMin)
            {
                this.manualScaleMin = (double) o;
                // Manual limits only affect the image while autoscale is off, so no redraw is
                // needed otherwise.
                if (!this.autoScale)
                {
                    this.drawNewBitmap = true;
                    this.Invalidate();
                }
            }
            else if (InfoType == BITECommunicationInfoTypes.ManualScaleMax)
            {
                this.manualScaleMax = (double) o;
                if (!this.autoScale)
                {
                    this.drawNewBitmap = true;
                    this.Invalidate();
                }
            }
            else if (InfoType == BITECommunicationInfoTypes.ScaleMethod)
            {
                this.scaleMethod = (Double2LevelConverter.ScaleMethodType) o;
                this.drawNewBitmap = true;
                this.Invalidate();
            }
            else if (InfoType == BITECommunicationInfoTypes.ScaleColor)
            {
                this.scaleColor = (ScaleColorType) o;
                this.drawNewBitmap = true;
                this.Invalidate();
            }
            else if (InfoType == BITECommunicationInfoTypes.DuplicateElementPixels)
            {
                this.duplicateElementPixels = (int) o;
                // Changes the picture width and scroll range, so the full layout runs rather than
                // just a redraw.
                OnSize(null, null);
            }
            else if (InfoType == BITECommunicationInfoTypes.DuplicateSamplePixels)
            {
                this.wantedDuplicateSamplePixels = (int) o;
                CalculateBITEParameters();
                this.drawNewBitmap = true;
                this.Invalidate();
            }
            else if (InfoType == "Test")
            {
                if (testSampleArray == null)
                    testSampleArray = new ElementAmplitudeData();

                testSampleArray.FirstElementSample = this.startSample;
                testSampleArray.DecimationFactor = this.decimationFactor;
                testSampleArray.NoOfSamples = this.noOfBitmapSamples;

                if (testSampleArray.NoOfSamples > ElementAmplitudeData.MaxNumberOfSamples)
                    testSampleArray.NoOfSamples = ElementAmplitudeData.MaxNumberOfSamples;

                for (int i = 0; i < testSampleArray.NumberOfElements; i++)
                {
                    for (int j = 0; j < testSampleArray.NoOfSamples; j++)
                    {
                        testSampleArray.f[i, j] = (i + j) / 2000f;
                    }
                }

                AddSamplesToArray(testSampleArray);
            }
            else
                MsgLog.LogDebugMessage("BScanElementView.SetInfo("+InfoType+"): Unknown parameter!");
        }


        #region User input
        /// <summary>
        /// DrawBScanBitMap reads the scroll value itself, so a scroll only has to mark the image as
        /// stale.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            this.drawNewBitmap = true;
            this.Invalidate();
        }
        #endregion

        #region Parameter Subscription
        /// <summary>
        /// Locally activated, it binds the parameters at once. Otherwise it subscribes to the
        /// server's transceiver list, and NotifyValueChanged completes the binding. A non-zero
        /// cookie prevents a second subscription.
        /// </summary>
        private void StartSubscription()
        {
            try
            {
                if(locallyActivated)
                {
                    AddBiteParameters();
                    InitiateBiteParameters();
                }
                else
                {

                    ///Subscribe to decide which transceiver we run in
                    if (paramServer != null)
                    {
                        int lErrorCode = 4; // PAR2_ERR_REASON_PARAMETER_NOT_EXISTING;

                        // A null prefix falls back to "local" so that the path still has a root.
                        if (this.serverApplicationPrefix == null)
                            this.serverApplicationPrefix = "local";
                        string appName = this.serverApplicationPrefix + "/";

                        if (SubscribeTransceiverCookie == 0)
                        {
                            string strPath = appName + "TransceiverMgr/Transceivers";
                            paramServer.Subscribe_r(strPath, this, ref SubscribeTransceiverCookie, ref lErrorCode);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in StartSubscription" + err.Message);
            }
        }

        /// <summary>
        /// Clearing the cookie afterwards lets a later StartSubscription subscribe again.
        /// </summary>
        private void CloseSubscription()
        {
            try
            {
                if (paramServer != null)
                {
                    int lErrorCode = 4; // PAR2_ERR_REASON_PARAMETER_NOT_EXISTING;

                    string appName = this.serverApplicationPrefix + "/";

                    if (SubscribeTransceiverCookie != 0)
                    {
                        string strPath = appName + "TransceiverMgr/Transceivers";
                        paramServer.CloseSubscriptionNC_r(strPath, SubscribeTransceiverCookie, ref lErrorCode);
                        SubscribeTransceiverCookie = 0;
                    }
                }
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in CloseSubscription" + err.Message);
            }
        }

        /// <summary>
        /// Terminates any earlier set and binds every proxy under paths that depend on the mode,
        /// then subscribes the set under the server prefix. Non-local paths sit under the chosen
        /// transceiver and include BITEPort; local paths sit under two fixed groups and read the
        /// system name from the server.
        /// </summary>
        private void AddBiteParameters()
        {
            string param;

            try
            {
                if (paramSet == null)
                    paramSet = new ParameterProxySet(paramServer);
                else
                {
                    paramSet.Terminate();
                    paramSet = null;
                    paramSet = new ParameterProxySet(paramServer);
                }

                if(locallyActivated == false)
                {

                    param = "TransceiverMgr/" + Transceiver + "/";

                    paramSet.Add(BITEFirstElementSample.Initialize(param + "BITEFirstElementSample"));
                    paramSet.Add(BITELastElementSample.Initialize(param + "BITELastElementSample"));
                    paramSet.Add(BITEDecimationMethod.Initialize(param + "BITEDecimationMethod"));
                    paramSet.Add(BITEDecimationFactor.Initialize(param + "BITEDecimationFactor"));
                    paramSet.Add(BITEPort.Initialize(param + "BITEPort"));
                    paramSet.Add(SpecialProcessing.Initialize(param + "SpecialProcessing"));
                    paramSet.Add(ElementSampleMethod.Initialize(param + "BITEType"));
                    paramSet.Add(ElementNumberX.Initialize(param + "TransducerElementCountX"));
                    paramSet.Add(ElementNumberY.Initialize(param + "TransducerElementCountY"));

                    // Non-local mode does not read the system name; it sets a fixed value, which
                    // then selects the default numbering in ElementNumber and CardNumber.
                    systemName.SetValue("ME70");
                    BITEPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(BITEPort_ValueChangeEvent);
                }
                else
                {
                    string txppParam = "BeamFormer/";
                    string dataObjectParam = "NtrCommunicationManager/";

                    paramSet.Add(BITEFirstElementSample.Initialize(txppParam + "BITEFirstElementSample"));
                    paramSet.Add(BITELastElementSample.Initialize(txppParam + "BITELastElementSample"));
                    paramSet.Add(BITEDecimationMethod.Initialize(txppParam + "BITEDecimationMethod"));
                    paramSet.Add(BITEDecimationFactor.Initialize(txppParam + "BITEDecimationFactor"));

                    paramSet.Add(SpecialProcessing.Initialize(txppParam + "SpecialProcessing"));
                    paramSet.Add(ElementSampleMethod.Initialize(txppParam + "BITEType"));

                    paramSet.Add(ElementNumberX.Initialize(dataObjectParam + "TransducerElementCountX"));
                    paramSet.Add(ElementNumberY.Initialize(dataObjectParam + "TransducerElementCountY"));

                    paramSet.Add(systemName.Initialize(dataObjectParam + "SystemName"));
                }

				BITEFirstElementSample.ValueChangeEvent   += new ParameterProxy.ValueChangeEventHandler(BITEFirstElementSampleChanged);
				BITELastElementSample.ValueChangeEvent    += new ParameterProxy.ValueChangeEventHandler(BITELastElementSampleChanged);
				BITEDecimationMethod.ValueChangeEvent     += new ParameterProxy.ValueChangeEventHandler(BITEDecimationMethodChanged);
				BITEDecimationFactor.ValueChangeEvent     += new ParameterProxy.ValueChangeEventHandler(BITEDecimationFactorChanged);
				SpecialProcessing.ValueChangeEvent        += new ParameterProxy.ValueChangeEventHandler(SpecialProcessingChanged);
				ElementSampleMethod.ValueChangeEvent      += new ParameterProxy.ValueChangeEventHandler(ElementSampleMethodChanged);
                ElementNumberX.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(ElementNumber_ValueChangeEvent);
                ElementNumberY.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(ElementNumber_ValueChangeEvent);

                // Runs after all proxies are added, so that the whole set is subscribed together.
                paramSet.Subscribe(serverApplicationPrefix);
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in AddBiteParameters" + err.Message);
            }
        }

        /// <summary>
        /// Forwards the new port to the communication object when one was obtained.
        /// </summary>
        private void BITEPort_ValueChangeEvent(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (communicationObject != null)
                communicationObject.BITEReceivePort = BITEPort.GetValue();
        }

        /// <summary>
        /// Pushes the current processing and sample method once the proxies are bound; unlike the
        /// other writes it does not check IsValid, and failures are logged.
        /// </summary>
        private void InitiateBiteParameters()
        {
            try
            {
                SpecialProcessing.Set(specialProcessing);
                ElementSampleMethod.Set(elementSampleMethod);
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in InitiateBiteParameters" + err.Message);
            }
        }

        /// <summary>
        /// Derives the decimation and sample count that fill the picture height, then sends the
        /// sample window to the server. Example: height 400, range 1000, 2 rows per sample gives
        /// decimation (5 + 0.5) truncated to 5, 200 samples, last sample start + 999. Range 100 at
        /// 1 row gives 0.75 truncated to 0, so decimation 1, 4 rows per sample and 100 samples.
        /// </summary>
        private void CalculateBITEParameters()
        {
            try
            {
                // Normal processing needs no BITE data, so the server settings are left as they
                // are.
                if (specialProcessing == SpecialProcessingType.Normal)
                    return;

                // Defaults used when the height or range is zero.
                this.duplicateSamplePixels = 1;
                this.decimationFactor = 1;
                this.noOfBitmapSamples = 400;

                // Reception is reset before the new window is requested.
                if (communicationObject != null)
                    communicationObject.ResetAmplitudeSamplesReception();

                if (pictureBox1.Height > 0 && sampleRange > 0)
                {
                    this.duplicateSamplePixels = wantedDuplicateSamplePixels;
                    this.decimationFactor = (int)((double)sampleRange * this.duplicateSamplePixels / pictureBox1.Height + 0.5);
                    if (this.decimationFactor < 1)
                    {
                        this.decimationFactor = 1;
                        this.duplicateSamplePixels = pictureBox1.Height / sampleRange;
                    }
                    this.noOfBitmapSamples = (int)Math.Ceiling((double)pictureBox1.Height / this.duplicateSamplePixels);
                }

                if (BITEFirstElementSample.IsValid() == true)
                    BITEFirstElementSample.Set(this.startSample);

                if (BITEDecimationFactor.IsValid() == true)
                    BITEDecimationFactor.Set(this.decimationFactor);

                if (BITELastElementSample.IsValid() == true)
                    BITELastElementSample.Set(this.startSample + this.noOfBitmapSamples * this.decimationFactor - 1);

                if (BITEDecimationMethod.IsValid() == true)
                    BITEDecimationMethod.Set(decimationMethod);
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in CalculateBITEParameters" + err.Message);
            }
        }

        /// <summary>
        /// Ends all proxy bindings; the proxies stay invalid until AddBiteParameters runs again.
        /// </summary>
        private void RemoveBiteParameters()
        {
            if (paramSet != null)
            {
                paramSet.Terminate();
                paramSet = null;
            }
        }
        #endregion //Parameter Subscription

        #region Communication Object Subscription
        /// <summary>
        /// Registers this view with the communication object so that data reaches DataReceived.
        /// </summary>
        private void StartDataSubscription()
        {
            try
            {
                if (communicationObject != null)
                    communicationObject.Subscribe(this);
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in StartDataSubscription" + err.Message);
            }
        }

        private void CloseDataSubscription()
        {
            try
            {
                if (communicationObject != null)
                    communicationObject.Unsubscribe(this);
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in CloseDataSubscription" + err.Message);
            }
        }

        #endregion //Communication Object Subscription
        #endregion //IBiteCommunication

        #region Parameter Change Events

        /// <summary>
        /// Matches OnSize's signature so that it can be queued with BeginInvoke.
        /// </summary>
        public delegate void SizeDelegate(object sender, EventArgs e);

        public void BITEFirstElementSampleChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void BITELastElementSampleChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void BITEDecimationMethodChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void BITEDecimationFactorChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void SpecialProcessingChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void ElementSampleMethodChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        /// <summary>
        /// Recomputes the element count from both dimensions, e.g. 20 by 40 gives 800, and updates
        /// the buffer's count. Delete notifications are ignored.
        /// </summary>
        private void ElementNumber_ValueChangeEvent(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.Delete)
                return;

            tdElementVertical = ElementNumberX.GetValue(); // Need to re-calculate the drawing area
            NoOfTdElements = tdElementVertical * ElementNumberY.GetValue(); // This does not belong herer

			if (this.sampleArray != null)
                this.sampleArray.NumberOfElements = this.NoOfTdElements;
            // BeginInvoke queues OnSize on the control's UI thread, because it changes control
            // layout.
            this.BeginInvoke(new SizeDelegate(OnSize), new Object[] { sender, args });
        }
        #endregion //Parameter Change Events
        #region IObjectRunControl Members

        /// <summary>
        /// Data registration comes before parameter binding; the communication object must already
        /// have been obtained in AcquireServices.
        /// </summary>
        public void Start()
        {
            StartDataSubscription();
            StartSubscription();
        }

        public void LoadConfiguration(object pUnkConfigManager)
        {
        }

        /// <summary>
        /// Finds the parameter server, takes the active data source's unique name as the path
        /// prefix, and fetches the communication object from the top-level manager. Errors are
        /// logged, not thrown.
        /// </summary>
        public void AcquireServices(Object pUnkRunContext)
        {
            try
            {
                if (pUnkRunContext != null)
                {
                    ServiceLocator serviceLocator = new ServiceLocator(pUnkRunContext);
                    paramServer = serviceLocator.LocateService(typeof(IParameterServerDN)) as IParameterServerDN;

                    IDataSourceManager source = ServiceLocator.LocateService<IDataSourceManager>(pUnkRunContext);
                    if (source != null)
                    {
                        IRemoteApplication srcApp = source.ActiveDataSource as IRemoteApplication;
                        if (srcApp != null)
                        {
                            serverApplicationPrefix = srcApp.UniqueName;
                        }
                    }
                }

                if (topLevelManager != null)
                {
                    object commObj;
                    topLevelManager.GetInfo("CommunicationObject", out commObj);
                    if (commObj != null)
                        communicationObject = (ElementDataReception)commObj;
                }
            }
            catch (Exception err)
            {
                MsgLog.LogDebugMessage("BScanElementView Exception in AcquireServices" + err.Message);
            }
        }

        public void ReleaseServices()
        {
        }

        /// <summary>
        /// Switches processing to Normal and writes it while the proxy is still bound; only then
        /// are the subscriptions closed and the proxy set terminated.
        /// </summary>
        public void Stop()
        {
            specialProcessing = SpecialProcessingType.Normal;
            biteMode = BITEModeType.None;
            if (this.SpecialProcessing.IsValid() == true)
                SpecialProcessing.Set(specialProcessing);

            CloseSubscription();
            CloseDataSubscription();

            RemoveBiteParameters();
        }

        #endregion

        #region IParameterSubscriber Members

        public void NotifyAttributeChanged(int lCookie, 
            string bstrAttribName, 
            object vAttribValue, 
            object pIUnkParam)
        {
        }

        /// <summary>
        /// Handles only the transceiver-list subscription; the value is a string array of names.
        /// The first of four accepted names that matches PreferredTransceiver, or any accepted name
        /// when none is preferred, binds the parameters; if none is found, the bindings are
        /// removed.
        /// </summary>
        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            if (lCookie == SubscribeTransceiverCookie)  //Subscribe to Transceivers to find the right prefix
            {
                string[] results = (string[])vPar;
                bool transceiverNameFound=false;

                for(int i = 0; i < results.Length; i++)
                {
                    //Which names do we wanna see?
                    if( string.Equals(results[i],"MBESTransceiver") || string.Equals(results[i],"SMSTransceiver") || string.Equals(results[i],"SHH") || string.Equals(results[i],"SHV"))
                    {
                        if(string.IsNullOrEmpty(PreferredTransceiver))
                        {
                            transceiverNameFound = true;
                            Transceiver = results[i];
                            break;
                        }
                        else if(string.Equals(PreferredTransceiver,results[i]))
                        {
                            transceiverNameFound = true;
                            Transceiver = results[i];
                            break;
                        }
                    }
                }

                if (transceiverNameFound == true)
                {
                    AddBiteParameters();
                    InitiateBiteParameters();
                }
                else
                {
                    RemoveBiteParameters();
                }
            }
        }

        #endregion

        #region IBiteCommunication

        /// <summary>
        /// While processing is Normal, the buffer is dropped, so the next paint shows the empty
        /// cross; otherwise amplitude data goes to AddSamplesToArray.
        /// </summary>
        public void DataReceived(Object DataSource)
        {
            if (specialProcessing == SpecialProcessingType.Normal)
            {
                if (sampleArray != null)
                    sampleArray = null;

                return;
            }

            if (DataSource is ElementAmplitudeData)
            {
                ElementAmplitudeData sampleArrayNew = DataSource as ElementAmplitudeData;
                if(sampleArrayNew != null)
                    AddSamplesToArray(sampleArrayNew);
            }
        }

        #endregion

        #region IObjectInfo
        /// <summary>
        /// No sub-objects are exposed, matching SubObjectsCount of 0.
        /// </summary>
        public void EnumSubObjects(out Object ppIUnkEnum)
        {
            ppIUnkEnum = null;
        }

        #endregion

        #region constants

        const SpecialProcessingType NoneSpecialProcessing = SpecialProcessingType.Normal;
        const ElementSampleMethodType NoneElementSampleMethod = ElementSampleMethodType.Amplitude;

        const SpecialProcessingType ElementAmplitudeSpecialProcessing = SpecialProcessingType.NormalAndBITE;
        const ElementSampleMethodType ElementAmplitudeElementSampleMethod = ElementSampleMethodType.Amplitude;
        #endregion

        /// <summary>
        /// Reverses the draw mapping to show the value under the cursor in a tooltip. Example:
        /// height 400 and Y 399 give sample row 0, at the bottom; X 10 at 2 pixels per element
        /// gives column 5. The sample index shown is first sample + row × decimation; outside the
        /// data it shows "&lt;Empty&gt;".
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.sampleArray != null)
            {
                int ElementH = ElementNumber(e.X/this.duplicateElementPixels);
                int SampleV = (this.pictureBox1.Height-e.Y-1) / this.duplicateSamplePixels;
                if (SampleV >= 0 && SampleV < sampleArray.NoOfSamples && ElementH >= 0 && ElementH < sampleArray.NumberOfElements)
                {
                    float fValue = this.sampleArray.f[ElementH, SampleV];
                    int Sample = this.sampleArray.FirstElementSample + (SampleV * this.sampleArray.DecimationFactor);
                    int Card = CardNumber(ElementH);
                    
                    this.toolTip1.SetToolTip(this.pictureBox1, "Element:" + ElementH + " Card:" + Card + " Sample:" + Sample + " Value:" + fValue + (fValue > 0.0 ? " (" + Double2LevelConverter.dB(fValue).ToString("f2") + " dB)" : ""));
                }
                else
                    this.toolTip1.SetToolTip(this.pictureBox1, "<Empty>");
            }
        }

        /// <summary>
        /// Maps an element to a card number in one of three ways, chosen by the system name.
        /// </summary>
        private int CardNumber(int element)
        {
            if (systemName.GetValue() == "SP90")
            {
                // Counts from the far end in groups of 4 × tdElementVertical. Example: 800
                // elements with 20 per card gives element 0 → 799 / 80 = 9.
                int card = (NoOfTdElements - element - 1)/(4 * this.tdElementVertical); //0-based for SP90!! Why are SP90 cards ordered this way?!
                return card;
            }

            if (systemName.GetValue() == "SH90")
            {
                //11-element/60 gives numbering of cards.
                if (NoOfTdElements == 32)
                    return 0;

                int card = 0;
                // Example: element 0 → (11 % 8) × 2 + 0 = 6, element 30 → 7, element 60 → (10 % 8)
                // × 2 = 4.
                card = (11 - element/60)%8 *2 + (element/30)%2;
                return card;
            }

            {
                // Integer division runs left to right. Example with 20 per card: element 5 → 0 + 5
                // / 4 = 1; element 160 → 160/20 = 8, /8 = 1, ×20 = 20, /4 = 5, then + 0 = 5.
                int card = element / this.tdElementVertical / 8 * this.tdElementVertical / 4;
                card = card + element % this.tdElementVertical / 4;
                return card;
            }
        }

        /// <summary>
        /// Turns a screen column index into an element number, adding the scroll offset. By default
        /// it returns column plus offset.
        /// </summary>
        private int ElementNumber(int elementH)
        {
            if (systemName.GetValue() == "SH90")
            {
                int c = 0;
                // With 480 elements, blocks of 60 are reordered: block 0 → 3 (180), block 1 → 2
                // (120), block 4 → 7 (420). With other counts the block stays 0, so the result is
                // the position within 60.
                if (NoOfTdElements == 480)
                {
                    c = (elementH + this.firstElementShown) / 60;
                    c = 7 - ((c + 4) % 8);
                    c *= 60;
                }
                int element = c + ((elementH + this.firstElementShown) % 60);
                return element;
            }

            {
                int element = elementH + firstElementShown;
                return element;
            }
        }
	}
}
