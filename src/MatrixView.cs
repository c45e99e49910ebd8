/*
 * Shows one value per transducer element as a coloured grid, with axis labels and statistics
 * written beneath it. AcquireServices must run before Start: it finds the parameter server, the
 * server prefix and the data-reception object that Start then subscribes to. SetInfo, called by
 * the owning page, sets the BITE mode and display options, and writes processing, sampling and
 * decimation settings to the server through parameter proxies. Each incoming amplitude or complex
 * frame is copied into sampleArray, summary statistics are recomputed, and drawNewBitmap is set.
 * OnPaint rebuilds the 8-bit indexed image only while that flag is set. Stop returns processing to
 * Normal and tears down both subscriptions.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// The TdElementInfo component displays information about the all the elements in the transducer and how they are functioning.
    /// It displays information on:
    ///     Element number
    ///     Signal amplitude for each element
    /// </summary>
    public class MatrixView
        : System.Windows.Forms.UserControl, IObjectRunControl, Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterSubscriber2, IBiteCommunication, IObjectInfo
    {
        #region Public properties

        /// <summary>
        /// When set, NotifyValueChanged accepts only the transceiver with exactly this name. When
        /// it is null or empty, the first accepted name in the published list is used.
        /// </summary>
        public string PreferredTransceiver { get; set; }
        #endregion

        #region PrivateData
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The picture box sits 40 pixels from the left and 10 from the top. OnSize takes these
        /// offsets and the two stop offsets away from the control size to get the largest image
        /// size.
        /// </summary>
        private const int pictureBoxStartOffsetX = 40;
        private const int pictureBoxStartOffsetY = 10;
        private const int pictureBoxStopOffsetX = 10;
        /// <summary>
        /// The 135 pixels kept below the image hold the scroll bar, the element-index row and up to
        /// four information lines drawn by DrawCoordinateSystem.
        /// </summary>
        private const int pictureBoxStopOffsetY = 135;
        /// <summary>
        /// Vertical gap and height of the scroll bar. Text rows are placed by adding these to the
        /// bottom of the picture box.
        /// </summary>
        private const int hScrollBarStartOffsetY = 2;
        private const int hScrollBarHeight = 17;
        private const int elementTextStartOffsetY = 5;
        private const int infoTextStartOffsetY = 5;
        private const int infoTextsSpacingY = 5;
        /// <summary>
        /// Dirty flag for the bitmap. OnPaint rebuilds the image only while it is true, and
        /// DrawMatrixBitMap clears it only after a complete rebuild.
        /// </summary>
        private bool drawNewBitmap = true;
        /// <summary>
        /// Size of one element cell in pixels. OnSize, DrawMatrixBitMap and the mouse hit test
        /// divide by these, so they must stay positive.
        /// </summary>
        private int elementWidthPixels = 15;
        private int elementHeightPixels = 30;
        /// <summary>
        /// Grid size in elements. ElementNumber_ValueChangeEvent fills the horizontal count from
        /// the Y count parameter and the vertical count from the X count parameter. Until then the
        /// defaults give a 40 by 20 grid.
        /// </summary>
        private int tdElementHorizontal = 40;
        private int tdElementVertical = 20;
        /// <summary>
        /// Number of element columns in the last drawn bitmap, counting a partly visible column at
        /// the right edge. DrawCoordinateSystem uses it for the right-hand index label.
        /// </summary>
        private int noOfElementsShownH = 40;
        /// <summary>
        /// Scale limits actually applied to the last bitmap. They can differ from the manual
        /// limits, as chosen in DrawMatrixBitMap, and are printed on the scale line.
        /// </summary>
        private double scaleMinShown = 0.1;
        private double scaleMaxShown = 1.0;
        private SpecialProcessingType specialProcessing = SpecialProcessingType.Normal;
        private BITEModeType biteMode = BITEModeType.None;
        private ElementSampleMethodType elementSampleMethod = ElementSampleMethodType.Amplitude;
        private DecimationMethodType decimationMethod = DecimationMethodType.Average;
        /// <summary>
        /// Start of the sample window and its length. CalculateBITEParameters turns them into the
        /// first and last sample and the decimation factor.
        /// </summary>
        private int startSample;
        private int sampleRange;
        /// <summary>
        /// Scale method requested through SetInfo. scaleMethodShown is a copy taken when the bitmap
        /// is drawn, so the label always matches the image on screen.
        /// </summary>
        private Double2LevelConverter.ScaleMethodType scaleMethod;
        private bool autoScale = true;
        /// <summary>
        /// Scroll bar position captured when the bitmap was drawn. The labels and the tooltip hit
        /// test use this value rather than the live scroll bar value.
        /// </summary>
        private int firstElementShownH = 0;
        /// <summary>
        /// Root node for the parameter paths. It stays "local" unless AcquireServices finds an
        /// active remote data source and takes its unique name.
        /// </summary>
        private string serverApplicationPrefix = "local";
        private Double2LevelConverter.ScaleMethodType scaleMethodShown;
        private ScaleColorType scaleColor;
        private double manualScaleMin;
        private double manualScaleMax;
        private string transceiver = "";
        /// <summary>
        /// Element with the largest deviation from a neighbour, or -1 when CalculateDeviation found
        /// none.
        /// </summary>
        private int maximumDeviationElement = -1;
        /// <summary>
        /// Indexed 8-bit image reused between draws. It is replaced only when the picture box size
        /// changes.
        /// </summary>
        private Bitmap m_bmBScan;
        /// <summary>
        /// The three palettes are built once in the constructor. The ScaleColor setting only
        /// chooses which one is attached to the bitmap.
        /// </summary>
        private System.Drawing.Imaging.ColorPalette m_cpGreyBScan;
        private System.Drawing.Imaging.ColorPalette m_cpColor64BScan;
        private System.Drawing.Imaging.ColorPalette m_cpColor256BScan;
        private IParameterServerDN paramServer;
        /// <summary>
        /// Chooses between the local parameter paths, which skip the transceiver subscription, and
        /// the remote paths under the chosen transceiver.
        /// </summary>
        private bool locallyActivated = false;
        /// <summary>
        /// Cookie for the transceiver-list subscription. Zero means not subscribed, and both
        /// StartSubscription and CloseSubscription test for that.
        /// </summary>
        private int subscribeTransceiverCookie;
        /// <summary>
        /// The proxies below become usable only once AddBiteParameters initializes them and adds
        /// them to paramSet. Most writes check IsValid first so they are skipped before then.
        /// </summary>
        private IntParameterProxy BITEFirstElementSample = new IntParameterProxy();
        private IntParameterProxy BITELastElementSample = new IntParameterProxy();
        private IntParameterProxy BITEDecimationMethod = new IntParameterProxy();
        private IntParameterProxy BITEDecimationFactor = new IntParameterProxy();
        private IntParameterProxy SpecialProcessing = new IntParameterProxy();
        private IntParameterProxy BITEPort = new IntParameterProxy();
        private IntParameterProxy ElementSampleMethod = new IntParameterProxy();
        private IntParameterProxy ElementNumberX = new IntParameterProxy();
        private IntParameterProxy ElementNumberY = new IntParameterProxy();
        /// <summary>
        /// Double and float versions of the test-signal proxies. Remote mode registers the double
        /// ones and local mode the float ones, and SetInfo writes whichever is valid.
        /// </summary>
        private DoubleParameterProxy TestSignalAmplitude = new DoubleParameterProxy();
        private FloatParameterProxy TestSignalAmplitudeF = new FloatParameterProxy();
        private DoubleParameterProxy TestSignalFrequency = new DoubleParameterProxy();
        private FloatParameterProxy TestSignalFrequencyF = new FloatParameterProxy();
        private IntParameterProxy txVoltageCurrent = new IntParameterProxy();
        private StringParameterProxy systemName = new StringParameterProxy();
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.HScrollBar hScrollBar1;
        private IInformation topLevelManager;
        private ToolTip toolTip1;
        /// <summary>
        /// Holds the subscribed proxies. AddBiteParameters rebuilds it, and RemoveBiteParameters
        /// terminates it and sets it to null.
        /// </summary>
        private ParameterProxySet paramSet;
        private ElementDataReception communicationObject;
        private MatrixTabPage parentPage;
        /// <summary>
        /// Latest frame, indexed as f[element, sample]. Only sample column 0 is drawn, hit-tested
        /// and used for deviation.
        /// </summary>
        private ElementAmplitudeData sampleArray;
        /// <summary>
        /// Statistics for the latest frame, shown in the information lines and used for automatic
        /// scaling.
        /// </summary>
        private int zeroValuesReceived = 0;
        private int nonZeroValuesReceived = 0;
        private double smallestNonZeroValueReceived = 0;
        private double largestValueReceived = 0;
        private double averageValueReceived = 0;
        private double maximumDeviationValue = 0.0;
        #endregion

        #region Constructor
        /// <summary>
        /// Stores the initial display and sampling options. tabPage is cast directly to
        /// MatrixTabPage, so any other type throws here. TopLevel is kept only when it implements
        /// IInformation, and otherwise topLevelManager stays null.
        /// </summary>
        public MatrixView(object TopLevel, object tabPage, BITEModeType BITEMode,
                         int StartSample, int SampleRange, DecimationMethodType DecimationMethod,
                         bool AutoScale, double ManualScaleMin, double ManualScaleMax,
                         Double2LevelConverter.ScaleMethodType ScaleMethod,
                         ScaleColorType ScaleColor,
                         int ElementWidthPixels, int ElementHeightPixels, bool local)
        {
            if (TopLevel is IInformation)
                topLevelManager = (IInformation)TopLevel;

            locallyActivated = local;
            parentPage = (MatrixTabPage)tabPage;

            biteMode = BITEMode;
            specialProcessing = SpecialProcessingType.Normal;
            elementSampleMethod = ElementSampleMethodType.Amplitude;

            startSample = StartSample;
            sampleRange = SampleRange;

            autoScale = AutoScale;
            manualScaleMin = ManualScaleMin;
            manualScaleMax = ManualScaleMax;

            scaleMethod = ScaleMethod;
            scaleColor = ScaleColor;
            decimationMethod = DecimationMethod;

            elementWidthPixels = ElementWidthPixels;
            elementHeightPixels = ElementHeightPixels;

            // Must come before the palettes are built, because they create temporary bitmaps from
            // the control's Width and Height, which the designer resources set.
            InitializeComponent();

            MakeColor256Palette();
            MakeColor64Palette();
            MakeGreyPalette();
        }
        #endregion

        #region IDisposable impl.
        protected override void Dispose(bool disposing)
        {
            // Only the designer container, which owns the tooltip, is disposed here.
            if (disposing)
                if (this.components != null)
                    this.components.Dispose();
            base.Dispose(disposing);
        }
        #endregion

        #region GeneratedCode
        /// <summary>
        /// Designer layout. The scroll bar Maximum of 799 matches the value OnSize restores when
        /// scrolling is disabled. The Paint, SizeChanged, Scroll and MouseMove handlers drive all
        /// redrawing and tooltips.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Lornevia.PerformancePrediction.TdElementInfo.MatrixView));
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
            // MatrixView
            // 
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.pictureBox1);
            this.Name = "MatrixView";
            resources.ApplyResources(this, "$this");
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.SizeChanged += new System.EventHandler(this.OnSize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region IObjectRunControl impl.
        /// <summary>
        /// Parameter subscription comes first, then the data subscription. Both depend on
        /// paramServer and communicationObject from AcquireServices, and do nothing if those are
        /// still null.
        /// </summary>
        public void Start()
        {
            StartSubscription();
            StartDataSubscription();
        }

        /// <summary>
        /// Takes no configuration; all settings come through the constructor and SetInfo.
        /// </summary>
        public void LoadConfiguration(object pUnkConfigManager)
        {
        }

        //Used to acquire services
        public void AcquireServices(object pUnkRunContext)  //IUnknown
        {
            // Any failure is logged, and the fields set before the failure are kept.
            try
            {
                if (pUnkRunContext != null)
                {
                    ServiceLocator service = new ServiceLocator(pUnkRunContext);

                    // A missing service leaves paramServer null, and StartSubscription then skips
                    // the remote subscription.
                    paramServer = service.LocateService(typeof(IParameterServerDN)) as IParameterServerDN;

                    IDataSourceManager dataSourceManager = ServiceLocator.LocateService<IDataSourceManager>(pUnkRunContext);
                    if (dataSourceManager != null)
                    {
                        // Only a data source that implements IRemoteApplication changes the
                        // prefix, so every later parameter path is rooted at that application's
                        // unique name.
                        IRemoteApplication remoteCommandInvoker = dataSourceManager.ActiveDataSource as IRemoteApplication;
                        if (remoteCommandInvoker != null)
                        {
                            serverApplicationPrefix = remoteCommandInvoker.UniqueName;
                        }
                    }
                }

                if (topLevelManager != null)
                {
                    object o;
                    // The data-reception object is taken from the top-level manager under the
                    // "CommunicationObject" key. The direct cast throws for any other type, and
                    // the catch below logs it.
                    topLevelManager.GetInfo("CommunicationObject", out o);

                    if (o != null)
                        communicationObject = (ElementDataReception)o;
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in AcquireServices" + e.Message);
            }
        }

        public void ReleaseServices()
        {
            // Only the server reference is cleared. The parameter set and data subscription stay
            // until Stop removes them.
            paramServer = null;
        }

        /// <summary>
        /// The mode fields go back to Normal and None first, and the Normal value is written while
        /// the proxy still belongs to the live set. Only then do the subscriptions close and
        /// RemoveBiteParameters terminate the set.
        /// </summary>
        public void Stop()
        {
            specialProcessing = SpecialProcessingType.Normal;
            biteMode = BITEModeType.None;

            if (SpecialProcessing.IsValid())
                SpecialProcessing.Set(specialProcessing);

            CloseSubscription();

            CloseDataSubscription(); 
            
            RemoveBiteParameters();
        }

        #endregion

        #region IParameterSubscriber2 Members

        /// <summary>
        /// Attribute changes are ignored; only value changes are handled.
        /// </summary>
        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
        }

        /// <summary>
        /// Reacts only to the transceiver-list subscription. vPar must be a string array, or the
        /// cast throws. The list is scanned in order for one of four accepted names. With no
        /// preference, the first accepted name wins. With a preference, only that exact name is
        /// taken. If none matches, the BITE parameters are removed.
        /// </summary>
        public void NotifyValueChanged(int lCookie, object vPar, UInt64 dwlTime, object pIUnkParam)
        {
            if (lCookie == subscribeTransceiverCookie)
            {
                string[] newTransceivers = (string[])vPar;

                bool newTransceiverSet = false;
                for (int i = 0; i < newTransceivers.Length; i++)
                {
                    if ((newTransceivers[i] == "MBESTransceiver") ||
                        (newTransceivers[i] == "SMSTransceiver") ||
                        (newTransceivers[i] == "SHH") ||
                        (newTransceivers[i] == "SHV"))
                    {
                        if (string.IsNullOrEmpty(PreferredTransceiver))
                        {
                            newTransceiverSet = true;
                            transceiver = newTransceivers[i];
                            break;
                        }
                        else if (PreferredTransceiver == newTransceivers[i])
                        {
                            newTransceiverSet = true;
                            transceiver = newTransceivers[i];
                            break;
                        }
                    }
                }
                if (newTransceiverSet)
                {
                    // Rebuilds the proxy set under the new transceiver's path, then sends the
                    // current processing mode and sample method to it.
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

        #region IBiteCommunication Members

        /// <summary>
        /// In Normal mode, incoming frames are dropped and the stored frame is discarded, so the
        /// next paint shows the empty crossed box. Otherwise, amplitude frames and complex frames
        /// are each routed to their own converter.
        /// </summary>
        public void DataReceived(object DataSource)
        {
            if (specialProcessing == SpecialProcessingType.Normal)
            {
                if (sampleArray != null)
                    sampleArray = null;

                return;
            }
           
            if (DataSource is ElementAmplitudeData)
            {
                ElementAmplitudeData data = DataSource as ElementAmplitudeData;
                if (data != null)
                    AddSamplesToArray(data);
            }

            if (DataSource is ElementComplexData)
            {
                AddComplexSamplesToArray(DataSource);
            }
        }
        #endregion
        #region IObjectInfo

        #region IObjectInfo methods

        /// <summary>
        /// No sub-objects; the enumerator is always null.
        /// </summary>
        public void EnumSubObjects(out object ppIUnkEnum)
        {
            ppIUnkEnum = null;
        }
        #endregion
        #region IObjectInfo Properties
        public object Owner
        {
            get { return null; }
        }

        public string CLSID
        {
            get { return null; }
        }

        public string Description { get; set; }

        public int ID { get; set; }

        public object MetaObject { get { return null; } }

        private string name = "MatrixView";
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int SubObjectsCount { get { return 0; } }

        /// <summary>
        /// Dispatches on the InfoType key, and o must hold the boxed type each branch casts to, or
        /// the cast throws. Unknown keys are only logged. Scale and colour keys set drawNewBitmap
        /// and invalidate, so the next paint rebuilds the image.
        /// </summary>
        public void SetInfo(string InfoType, object o)
        {
            if (InfoType == "BiteMode")
            {
                // Each BITE mode maps to a fixed triple. ElementAmplitude gives NormalAndBITE,
                // Amplitude and Average. ElementPhase gives NormalAndBITE, Complex and Single. Any
                // other mode gives Normal, Amplitude and Average. Every branch reports the mode to
                // topLevelManager, which must not be null here.
                biteMode = (BITEModeType)o;
                if (biteMode == BITEModeType.ElementAmplitude)
                {
                    specialProcessing = SpecialProcessingType.NormalAndBITE;
                    elementSampleMethod = ElementSampleMethodType.Amplitude;
                    decimationMethod = DecimationMethodType.Average;

                    topLevelManager.SetInfo("MatrixActive", biteMode);
                }
                else if (biteMode == BITEModeType.ElementPhase)
                {
                    specialProcessing = SpecialProcessingType.NormalAndBITE;
                    elementSampleMethod = ElementSampleMethodType.Complex;
                    decimationMethod = DecimationMethodType.Single;

                    topLevelManager.SetInfo("MatrixActive", biteMode);
                }
                else
                {
                    specialProcessing = SpecialProcessingType.Normal;
                    elementSampleMethod = ElementSampleMethodType.Amplitude;
                    decimationMethod = DecimationMethodType.Average;

                    topLevelManager.SetInfo("MatrixActive", biteMode);
                }

                // Runs after specialProcessing is updated, because it returns early in Normal
                // mode. Entering a BITE mode therefore also sends the sample window.
                CalculateBITEParameters();

                // Each write is skipped while its proxy is not yet valid, for example before a
                // transceiver has been chosen.
                if (SpecialProcessing.IsValid())
                    SpecialProcessing.Set(specialProcessing);

                if (ElementSampleMethod.IsValid())
                    ElementSampleMethod.Set(elementSampleMethod);

                if (BITEDecimationMethod.IsValid())
                    BITEDecimationMethod.Set(decimationMethod);
            }

            else if (InfoType == "StartSample")
            {
                // A new sample window is sent to the server at once and the image is marked for
                // redrawing.
                startSample = (int)o;
                CalculateBITEParameters();

                drawNewBitmap = true;
                Invalidate();
            }
            else if (InfoType == "SampleRange")
            {
                sampleRange = (int)o;
                CalculateBITEParameters();

                drawNewBitmap = true;
                Invalidate();
            }
            else if (InfoType == "BITETestSignalAmplitude")
            {
                // The double proxy is tried first, then the float one. For the float path, o must
                // be a boxed double: it is unboxed as double and then converted to float.
                if (TestSignalAmplitude.IsValid())
                {
                    TestSignalAmplitude.Set(o);
                }
                else if (TestSignalAmplitudeF.IsValid())
                {
                    TestSignalAmplitudeF.Set((float)(double)o);
                }
            }
            else if (InfoType == "BITETestSignalFrequency")
            {
                if (TestSignalFrequency.IsValid())
                {
                    TestSignalFrequency.Set(o);
                }
                else if (TestSignalFrequencyF.IsValid())
                {
                    TestSignalFrequencyF.Set((float)(double)o);
                }
            }
            else if (InfoType == "BITETxVoltageCurrent")
            {
                if (txVoltageCurrent.IsValid())
                {
                    // AcceptChanges is called only when HasChanged reports a difference, so an
                    // unchanged value is not committed again.
                    txVoltageCurrent.SetValue((int)o);
                    if (txVoltageCurrent.HasChanged())
                    {
                        txVoltageCurrent.AcceptChanges();
                    }
                }
            }

            else if (InfoType == "ScaleMode")
            {
                // true selects automatic scaling from the received data, and false selects the
                // manual limits.
                autoScale = (bool)o;

                drawNewBitmap = true;
                Invalidate();
            }
            else if (InfoType == "ManualScaleMin")
            {
                // Manual limits trigger a redraw only when manual scaling is in use; in auto mode
                // they are just stored.
                manualScaleMin = (double)o;
                if (!autoScale)
                {
                    drawNewBitmap = true;
                    Invalidate();
                }
            }
            else if (InfoType == "ManualScaleMax")
            {
                manualScaleMax = (double)o;
                if (!autoScale)
                {
                    drawNewBitmap = true;
                    Invalidate();
                }
            }
            else if (InfoType == "ScaleMethod")
            {
                scaleMethod = (Double2LevelConverter.ScaleMethodType)o;

                drawNewBitmap = true;
                Invalidate();
            }
            else if (InfoType == "ScaleColor")
            {
                scaleColor = (ScaleColorType)o;

                drawNewBitmap = true;
                Invalidate();
            }
            else if (InfoType == "ElementWidthPixels")
            {
                // Cell size changes need a full relayout, because the picture box size and the
                // scroll range both depend on it.
                elementWidthPixels = (int)o;

                OnSize(null,null);
            }
            else if (InfoType == "ElementHeightPixels")
            {
                elementHeightPixels = (int)o;

                OnSize(null, null);
            }
            else
            {
                MsgLog.LogDebugMessage("MatrixView.SetInfo(" + InfoType + "): Unknown parameter!");
            }
        }
        #endregion //IObjectInfo properties
        #endregion // IObjectInfo

        #region NTR Mode activation and deactivation

        /// <summary>
        /// In local mode the proxies are bound at once, with no transceiver choice. In remote mode,
        /// the first call subscribes to the transceiver list under the server prefix.
        /// NotifyValueChanged then chooses a transceiver and binds the proxies. The zero-cookie
        /// check stops a second subscription.
        /// </summary>
        private void StartSubscription()
        {
            try
            {
                if (locallyActivated)
                {
                    AddBiteParameters();
                    InitiateBiteParameters();
                }
                else if (null != paramServer)
                {
                    string serverNodePath = serverApplicationPrefix + "/";

                    if (0 == subscribeTransceiverCookie)
                    {
                        Int32 error = 4;
                        string activeTransceiverParameterName = serverNodePath + "TransceiverMgr/Transceivers";
                        paramServer.Subscribe_r(activeTransceiverParameterName, this, ref subscribeTransceiverCookie, ref error);
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in StartSubscription" + e.Message);
            }
        }

        /// <summary>
        /// The cookie is reset to zero after unsubscribing, so a later Start can subscribe again.
        /// </summary>
        private void CloseSubscription()
        {
            try
            {
                // Unsubscribe to the ParameterServer.
                if (null != paramServer)
                {
                    Int32 error = 4;
                    string serverNodePath = serverApplicationPrefix + "/";

                    if (0 != subscribeTransceiverCookie)
                    {
                        string activeTransceiverParameterName = serverNodePath + "TransceiverMgr/Transceivers";
                        paramServer.CloseSubscriptionNC_r(activeTransceiverParameterName, subscribeTransceiverCookie, ref error);
                        subscribeTransceiverCookie = 0;
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in CloseSubscription" + e.Message);
            }
        }

        /// <summary>
        /// Registers this control with the data-reception object, which then calls DataReceived
        /// with each frame.
        /// </summary>
        private void StartDataSubscription()
        {
            try
            {
                if (null != communicationObject)
                    communicationObject.Subscribe(this);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in StartDataSubscription" + e.Message);
            }
        }

        private void CloseDataSubscription()
        {
            try
            {
                if (null != communicationObject)
                    communicationObject.Unsubscribe(this);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in CloseDataSubscription" + e.Message);
            }
        }

        /// <summary>
        /// Any existing set is terminated before a new one is made, so proxies from an earlier
        /// transceiver are not left subscribed. Remote paths sit under the chosen transceiver, with
        /// double test-signal proxies and a port proxy. Local paths split between the beam former
        /// and the communication manager, use float test-signal proxies and read the system name
        /// from the server. All paths are relative, and the set is subscribed under
        /// serverApplicationPrefix.
        /// </summary>
        private void AddBiteParameters()
        {
            try
            {
                if (null == paramSet)
                {
                    paramSet = new ParameterProxySet(paramServer);
                }
                else
                {
                    paramSet.Terminate();
                    paramSet = null;
                    paramSet = new ParameterProxySet(paramServer);
                }

                if (!locallyActivated)
                {
                    // Path prefix built from the transceiver chosen in NotifyValueChanged. If none
                    // was chosen, the empty default gives a double slash in the path.
                    string BITEParameterString = "TransceiverMgr/" + transceiver + "/";

                    paramSet.Add(BITEFirstElementSample.Initialize(BITEParameterString + "BITEFirstElementSample"));
                    paramSet.Add(BITELastElementSample.Initialize(BITEParameterString + "BITELastElementSample"));
                    paramSet.Add(BITEDecimationMethod.Initialize(BITEParameterString + "BITEDecimationMethod"));
                    paramSet.Add(BITEDecimationFactor.Initialize(BITEParameterString + "BITEDecimationFactor"));
                    paramSet.Add(SpecialProcessing.Initialize(BITEParameterString + "SpecialProcessing"));
                    paramSet.Add(ElementSampleMethod.Initialize(BITEParameterString + "BITEType"));
                    paramSet.Add(BITEPort.Initialize(BITEParameterString + "BITEPort"));
                    paramSet.Add(ElementNumberX.Initialize(BITEParameterString + "TransducerElementCountX"));
                    paramSet.Add(ElementNumberY.Initialize(BITEParameterString + "TransducerElementCountY"));
                    paramSet.Add(TestSignalAmplitude.Initialize(BITEParameterString + "BITETestSignalAmplitude"));
                    paramSet.Add(TestSignalFrequency.Initialize(BITEParameterString + "BITETestSignalFrequency"));
                    paramSet.Add(txVoltageCurrent.Initialize(BITEParameterString + "BITETxVoltageCurrent"));

                    // In remote mode the system name is not subscribed. It keeps this fixed value,
                    // which selects the reference element in AddComplexSamplesToArray and the
                    // default layout in ElementNumber and CardNumber.
                    systemName.SetValue("ME70");

                    // Only remote mode registers the port proxy, so only it forwards port changes
                    // to the data-reception object.
                    BITEPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(BITEPort_ValueChangeEvent);
                }
                else
                {
                    string BITEParameterString = "BeamFormer/";
                    string SignalTransmitString = "NtrCommunicationManager/";

                    paramSet.Add(BITEFirstElementSample.Initialize(BITEParameterString + "BITEFirstElementSample"));
                    paramSet.Add(BITELastElementSample.Initialize(BITEParameterString + "BITELastElementSample"));
                    paramSet.Add(BITEDecimationMethod.Initialize(BITEParameterString + "BITEDecimationMethod"));
                    paramSet.Add(BITEDecimationFactor.Initialize(BITEParameterString + "BITEDecimationFactor"));
                    paramSet.Add(SpecialProcessing.Initialize(BITEParameterString + "SpecialProcessing"));
                    paramSet.Add(ElementSampleMethod.Initialize(BITEParameterString + "BITEType"));
                    paramSet.Add(ElementNumberX.Initialize(SignalTransmitString + "TransducerElementCountX"));
                    paramSet.Add(ElementNumberY.Initialize(SignalTransmitString + "TransducerElementCountY"));

                    paramSet.Add(TestSignalAmplitudeF.Initialize(SignalTransmitString + "BITETestSignalAmplitude"));
                    paramSet.Add(TestSignalFrequencyF.Initialize(SignalTransmitString + "BITETestSignalFrequency"));
                    paramSet.Add(txVoltageCurrent.Initialize(SignalTransmitString + "BITETxVoltageCurrent"));
                    paramSet.Add(systemName.Initialize(SignalTransmitString + "SystemName"));

                    // Local mode forwards test-signal changes to the tab page and tracks the
                    // system name reported by the server.
                    TestSignalAmplitudeF.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(TestSignalAmplitudeF_ValueChangeEvent);
                    systemName.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(systemName_ValueChangeEvent);
                }

                BITEFirstElementSample.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(BITEFirstElementSampleChanged);
                BITELastElementSample.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(BITELastElementSampleChanged);
                BITEDecimationMethod.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(BITEDecimationMethodChanged);
                BITEDecimationFactor.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(BITEDecimationFactorChanged);

                SpecialProcessing.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(SpecialProcessingChanged);
                ElementSampleMethod.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(ElementSampleMethodChanged);
                ElementNumberX.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(ElementNumber_ValueChangeEvent);
                ElementNumberY.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(ElementNumber_ValueChangeEvent);

                txVoltageCurrent.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(txVoltageCurrent_ValueChangeEvent);


                // Nothing is fetched or subscribed until this call, so the handlers above are
                // attached before any value can arrive.
                paramSet.Subscribe(serverApplicationPrefix);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in AddBiteParameters" + e.Message);
            }
        }

        /// <summary>
        /// Passes the server's current port to the data-reception object, so incoming frames are
        /// read from that port.
        /// </summary>
        void BITEPort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (null != communicationObject)
            {
                communicationObject.BITEReceivePort = BITEPort.GetValue();
            }
        }


        /// <summary>
        /// Unlike the other writers, these Set calls do not check IsValid. Any exception is logged
        /// and ignored.
        /// </summary>
        private void InitiateBiteParameters()
        {
            try
            {
                SpecialProcessing.Set(specialProcessing);
                ElementSampleMethod.Set(elementSampleMethod);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in InitiateBiteParameters" + e.Message);
            }
        }

        /// <summary>
        /// Does nothing in Normal mode. Otherwise it clears the reception state and sends the
        /// window. Example: startSample 100 and sampleRange 8 give first sample 100, decimation
        /// factor 8 and last sample 107.
        /// </summary>
        private void CalculateBITEParameters()
        {
            try
            {
                if (specialProcessing == SpecialProcessingType.Normal)
                    return;

                if (null != communicationObject)
                {
                    // The reception state is reset before the new window is sent, so partial data
                    // from the old window is dropped.
                    communicationObject.ResetAmplitudeSamplesReception();
                }

                if (BITEFirstElementSample.IsValid())
                    BITEFirstElementSample.Set(startSample);
                if (BITEDecimationFactor.IsValid())
                    BITEDecimationFactor.Set(sampleRange);
                if (BITELastElementSample.IsValid())
                    BITELastElementSample.Set(startSample + sampleRange - 1);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("MatrixView: Exception in CalculateBITEParameters" + e.Message);
            }
        }

        /// <summary>
        /// Terminates and drops the set; later IsValid checks on its proxies decide whether writes
        /// still go out.
        /// </summary>
        private void RemoveBiteParameters()
        {
            if (null != paramSet)
            {
                paramSet.Terminate();
                paramSet = null;
            }
        }
        #endregion

        #region ElementAmplitude reception
        /// <summary>
        /// Reuses the existing frame object when there is one, and copies from the frame otherwise.
        /// The element count is taken from the number of elements actually received. The statistics
        /// are then rebuilt over every element and every sample. Example: values 0, 2 and 4 give 1
        /// zero, 2 non-zeroes, minimum 2, maximum 4 and average 3.
        /// </summary>
        void AddSamplesToArray(object o)
        {
            ElementAmplitudeData newData = o as ElementAmplitudeData;

            if (newData != null)
            {
                if (sampleArray != null)
                {
                    sampleArray.Set(newData);
                }
                else
                {
                    sampleArray = new ElementAmplitudeData(newData);
                }

                sampleArray.NumberOfElements = newData.ElementsReceived;

                // Statistics are reset for each frame, so they never mix values from earlier
                // frames.
                zeroValuesReceived = 0;
                nonZeroValuesReceived = 0;
                smallestNonZeroValueReceived = 0;
                largestValueReceived = 0;
                averageValueReceived = 0.0;
                
                for (int element = 0; element < sampleArray.NumberOfElements; element++)
                {
                    for (int sample = 0; sample < sampleArray.NoOfSamples; sample++)
                    {
                        double value = sampleArray.f[element, sample];

                        if (value == 0.0)
                        {
                            zeroValuesReceived++;
                        }
                        else 
                        {
                            nonZeroValuesReceived++;

                            // Zero serves as the marker for no minimum yet, so the first non-zero
                            // value always replaces it.
                            if ((value < smallestNonZeroValueReceived) || (smallestNonZeroValueReceived == 0.0))
                                smallestNonZeroValueReceived = value;

                            // The maximum starts at 0, so only positive values can raise it.
                            if (value > largestValueReceived)
                                largestValueReceived = value;

                            averageValueReceived = averageValueReceived + value;
                        }
                    }
                }

                // The neighbour deviation is computed from sampleArray alone, so running it before
                // the average is finished does not change its result.
                CalculateDeviation();

                if (nonZeroValuesReceived > 0)
                {
                    // The average covers non-zero values only; zeroes are counted but left out.
                    averageValueReceived = averageValueReceived / nonZeroValuesReceived;
                }

                drawNewBitmap = true;
                Invalidate();
            }
        }

        /// <summary>
        /// Turns each element's I/Q pair into a phase in degrees, measured against the reference
        /// element's first sample and wrapped into [-180, 180]. In the source frame, f[element, 0,
        /// sample] is the real part and f[element, 1, sample] the imaginary part. The result goes
        /// into sampleArray so that drawing, tooltips and statistics work as they do for amplitude
        /// frames.
        /// </summary>
        void AddComplexSamplesToArray(object o)
        {
            ElementComplexData newData = o as ElementComplexData;

            if (newData != null)
            {
                if (sampleArray != null)
                {
                    sampleArray.Reset();
                }
                else
                {
                    sampleArray = new ElementAmplitudeData();
                }

                sampleArray.ElementsReceived = newData.ElementsReceived;
                sampleArray.NoOfSamples = newData.NoOfSamples;
                sampleArray.DecimationFactor = newData.DecimationFactor;
                sampleArray.FirstElementSample = newData.FirstElementSample;

                sampleArray.NumberOfElements = newData.ElementsReceived;

                zeroValuesReceived = 0;
                nonZeroValuesReceived = 0;
                smallestNonZeroValueReceived = 0;
                largestValueReceived = 0;
                averageValueReceived = 0.0;

                int refElement = 0;
                // Reference element is 0 unless the system name is the value fixed in remote mode.
                // In that case it is half the element count plus half a column. Example: 800
                // elements and 20 rows give 400 + 10 = 410.
                if (systemName.GetValue() == "ME70")
                    refElement = sampleArray.NumberOfElements / 2 + tdElementVertical / 2;  // middle element = first active element in middle column

                double RI = newData.f[refElement, 0, 0];
                double QI = newData.f[refElement, 1, 0];
                double arctanAngleForOffset = System.Math.Atan2(QI, RI);
                // 360 / 2 is integer 180, and dividing by pi gives about 57.2958 degrees per
                // radian.
                double radToDeg = 360 / 2 / System.Math.PI;

                for (int sample = 0; sample < sampleArray.NoOfSamples; sample++)
                {
                    for (int element = 0; element < sampleArray.NumberOfElements; element++)
                    {
                        double RealPart = newData.f[element, 0, sample];
                        double ImagPart = newData.f[element, 1, sample];

                        // An element with both parts zero has no defined angle. It is counted as a
                        // zero and its phase is not written.
                        if ((RealPart == 0.0) && (ImagPart == 0.0))
                        {
                            zeroValuesReceived++;
                        }
                        else
                        {
                            // Example: reference at 170 degrees and element at -170 degrees give
                            // -340, and the wrap below turns that into 20.
                            double arctanAngle = radToDeg * (System.Math.Atan2(ImagPart, RealPart) - arctanAngleForOffset);

                            // Each Atan2 lies in (-pi, pi], so the difference lies within (-360,
                            // 360). One subtraction or addition of 360 is always enough.
                            if (arctanAngle > 180)
                                arctanAngle -= 360;

                            if (arctanAngle < -180)
                                arctanAngle += 360;

                            sampleArray.f[element, sample] = (float)arctanAngle;

                            nonZeroValuesReceived++;

                            if ((arctanAngle < smallestNonZeroValueReceived) || (smallestNonZeroValueReceived == 0.0))
                                smallestNonZeroValueReceived = arctanAngle;

                            if (arctanAngle > largestValueReceived)
                                largestValueReceived = arctanAngle;
                        }
                    }
                }

                drawNewBitmap = true;
                Invalidate();
            }
        }
        #endregion

        #region BITEFields

        /// <summary>
        /// These handlers are attached so their parameters are subscribed, but they take no action
        /// on changes.
        /// </summary>
        public void BITEFirstElementSampleChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void BITELastElementSampleChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void BITEDecimationMethodChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void BITEDecimationFactorChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void SpecialProcessingChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        public void ElementSampleMethodChanged(Object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        #endregion

        #region NTRFields
        /// <summary>
        /// Both element-count proxies share this handler, and each call rereads both values. The
        /// horizontal count comes from Y and the vertical from X. Attribute-only changes are
        /// ignored. The new counts are not laid out until the next resize or redraw.
        /// </summary>
        private void ElementNumber_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType != ParameterProxy.ChangeType.ATTRIBUTE_CHANGED)
            {
                tdElementHorizontal = ElementNumberY.GetValue();
                tdElementVertical = ElementNumberX.GetValue();
            }
        }

        /// <summary>
        /// Passes value changes of the transmit voltage/current setting to the tab page.
        /// Attribute-only changes are ignored.
        /// </summary>
        void txVoltageCurrent_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType != ParameterProxy.ChangeType.ATTRIBUTE_CHANGED)
            {
                if (parentPage != null)
                    parentPage.SetTransmitPulse(txVoltageCurrent.GetValue());
            }
        }

        /// <summary>
        /// Only amplitude changes trigger this, and the frequency is read with it, so the page
        /// always gets a matching pair.
        /// </summary>
        private void TestSignalAmplitudeF_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType != ParameterProxy.ChangeType.ATTRIBUTE_CHANGED)
            {
                if (parentPage != null)
                    parentPage.SetTestSignal(TestSignalAmplitudeF.GetValue(), TestSignalFrequencyF.GetValue());
            }
        }

        private void systemName_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
        }

        #endregion
        #region PictureBox
        /// <summary>
        /// The label text is drawn on the control itself; the picture box covers the image area.
        /// Without a frame, the picture box is hidden and a white box with both diagonals is drawn
        /// where it sits.
        /// </summary>
        private void OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (drawNewBitmap)
                DrawMatrixBitMap();

            DrawCoordinateSystem(e);

            if ((sampleArray == null) || (sampleArray.NoOfSamples <= 0))
            {
                // If the picture box has zero size, the empty box is skipped and control falls
                // through to showing the picture box.
                if ((pictureBox1.Height > 0) && (pictureBox1.Width > 0))
                {
                    pictureBox1.Visible = false;
                    Graphics g = e.Graphics;

                    Pen whitePen = new Pen(Color.White);
                    whitePen.Width = 2;

                    // 41 and 11 are the picture box offsets plus one, so the box lines fall inside
                    // the image area.
                    Point pointTopLeft = new Point(41, 11);
                    Point pointTopRight = new Point(pictureBoxStartOffsetX + pictureBox1.Width - 1, 11);
                    Point pointBottomRight = new Point(pictureBoxStartOffsetX + pictureBox1.Width - 1, pictureBoxStartOffsetY + pictureBox1.Height - 1);
                    Point pointBottomLeft = new Point(41, pictureBoxStartOffsetY + pictureBox1.Height - 1);

                    g.DrawLine(whitePen, pointTopLeft, pointBottomRight);
                    g.DrawLine(whitePen, pointTopRight, pointBottomLeft);

                    g.DrawLine(whitePen, pointTopLeft, pointTopRight);
                    g.DrawLine(whitePen, pointTopRight, pointBottomRight);
                    g.DrawLine(whitePen, pointBottomRight, pointBottomLeft);
                    g.DrawLine(whitePen, pointBottomLeft, pointTopLeft);
                    whitePen.Dispose();
                    return;
                }
            }

            pictureBox1.Visible = true;
        }

        /// <summary>
        /// Does nothing without data or with an empty picture box. The row under the scroll bar
        /// holds the first and last visible column indices. The left margin holds the top row
        /// index, a bottom "0" and a rotated "Height". Below come the scale line, the statistics
        /// line, the deviation line when the scale is logarithmic, and the average level. Any
        /// drawing error is swallowed.
        /// </summary>
        private void DrawCoordinateSystem(System.Windows.Forms.PaintEventArgs e)
        {
            try
            {
                if ((sampleArray == null) || (sampleArray.NoOfSamples <= 0) || (pictureBox1.Height <= 0) || (pictureBox1.Width <= 0))
                    return;

                const int offsetX = pictureBoxStartOffsetX;
                const int offsetY = pictureBoxStartOffsetY;

                Graphics g = e.Graphics;
                SizeF size;
                string text;
                PointF point;
                Font stdFont = Control.DefaultFont;
                SolidBrush blackBrush = new SolidBrush(Control.DefaultForeColor);

                // H line read-out
                text = firstElementShownH.ToString();
                point = new PointF(offsetX, offsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY);
                g.DrawString(text, stdFont, blackBrush, point);

                text = "Width";
                size = g.MeasureString(text, stdFont);
                point = new PointF(offsetX + (pictureBox1.Width - (int)size.Width) / 2, offsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY);
                g.DrawString(text, stdFont, blackBrush, point);

                // Example: 40 columns, first shown 30 and 11 columns counted with a partial one
                // gives 40, which is then reduced to the last real index, 39.
                int rightHSide = firstElementShownH + noOfElementsShownH - 1;
                if (rightHSide == tdElementHorizontal)
                    rightHSide -= 1;

                text = rightHSide.ToString();
                size = g.MeasureString(text, stdFont);
                point = new PointF(offsetX + pictureBox1.Width - (int)size.Width, offsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY);
                g.DrawString(text, stdFont, blackBrush, point);

                // Index of the top visible row. Example: height 600 and 30-pixel cells give 628 /
                // 30 - 1 = 19.
                int noOfVisibleBarsV = (pictureBox1.Height + elementHeightPixels - 2) / elementHeightPixels - 1;

                text = noOfVisibleBarsV.ToString();
                size = g.MeasureString(text, stdFont);
                point = new PointF((offsetX - size.Width) / 2, offsetY);
                g.DrawString(text, stdFont, blackBrush, point);

                text = "0";
                size = g.MeasureString(text, stdFont);
                point = new PointF((offsetX - size.Width) / 2, offsetY + pictureBox1.Height - stdFont.GetHeight());
                g.DrawString(text, stdFont, blackBrush, point);

                text = "Height";
                size = g.MeasureString(text, stdFont);
                // After rotating the axes by 90 degrees, X runs down the control. The negative Y
                // value becomes a positive horizontal offset into the left margin, centring the
                // text beside the image.
                point = new PointF(offsetY + (pictureBox1.Height - size.Width) / 2, -(offsetX + stdFont.GetHeight()) / 2);
                g.RotateTransform(90);
                g.DrawString(text, stdFont, blackBrush, point);
                // The rotation is undone so that the information lines below are drawn
                // horizontally.
                g.RotateTransform(-90);

                // dB values are added only for positive limits, because log scales are defined
                // only for positive values.
                text = ((scaleMethodShown == Double2LevelConverter.ScaleMethodType.Logarithmic) ? "Logarithmic" : "Linear") + " scale from " +
                    scaleMinShown.ToString("g3") + ((scaleMinShown > 0) ? (" (" + Double2LevelConverter.dB(scaleMinShown).ToString("f2") + " dB)") : "") +
                    " to " + scaleMaxShown.ToString("g3") + ((scaleMaxShown > 0) ? (" (" + Double2LevelConverter.dB(scaleMaxShown).ToString("f2") + " dB)") : "");
                point = new PointF(offsetX, offsetY + pictureBox1.Height + hScrollBarStartOffsetY + hScrollBarHeight + elementTextStartOffsetY + stdFont.GetHeight() + infoTextsSpacingY);
                g.DrawString(text, stdFont, blackBrush, point);

                text = "Min.non-zero:" + smallestNonZeroValueReceived.ToString("g3") + ((smallestNonZeroValueReceived > 0) ? 
                    " (" + Double2LevelConverter.dB(smallestNonZeroValueReceived).ToString("f2") + " dB)" : "") +
                    " Max.:" + largestValueReceived.ToString("g3") + ((largestValueReceived > 0) ?
                    " (" + Double2LevelConverter.dB(largestValueReceived).ToString("f2") + " dB)" : "") +
                    " Non-zeroes:" + nonZeroValuesReceived.ToString() + " Zeroes:" + zeroValuesReceived.ToString();
                point = new PointF(point.X, point.Y + stdFont.GetHeight() + infoTextsSpacingY);
                g.DrawString(text, stdFont, blackBrush, point);

                // Matches CalculateDeviation, which computes a deviation only for logarithmic
                // scaling.
                if (scaleMethod == Double2LevelConverter.ScaleMethodType.Logarithmic)
                {
                    text = "Max. deviation between neighbor elements: " + maximumDeviationValue.ToString("f2") + "dB. Element " + maximumDeviationElement.ToString();
                    point = new PointF(point.X, point.Y + stdFont.GetHeight() + infoTextsSpacingY);
                    g.DrawString(text, stdFont, blackBrush, point);
                }
                text = "Average signal level: " + averageValueReceived.ToString("g3") + "V.";
                // Remote mode adds a noise-equivalent level, found by adding a fixed 162 to the dB
                // value.
                if (!locallyActivated)
                    text = text + "Noise equivalent " + (Double2LevelConverter.dB(averageValueReceived) + 162).ToString("f1") + "dB rel 1μPa/√Hz)";
                point = new PointF(point.X, point.Y + stdFont.GetHeight() + infoTextsSpacingY);
                g.DrawString(text, stdFont, blackBrush, point);
                blackBrush.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Chooses the scale limits, maps column 0 of each visible element through a 256-level
        /// converter to a palette index, and fills whole cells bottom-up. It then attaches the
        /// chosen palette and hands the bitmap to the picture box. Any exception leaves
        /// drawNewBitmap set, so the next paint tries again.
        /// </summary>
        unsafe private void DrawMatrixBitMap()
        {
            try
            {
                if ((sampleArray == null) || (sampleArray.NoOfSamples <= 0) || (pictureBox1.Height <= 0) || (pictureBox1.Width <= 0))
                    return;

                scaleMethodShown = scaleMethod;
                
                // Manual limits are used as given when min is below max and either min is positive
                // or the scale is linear. Example in auto mode: all non-zero values equal to 0.5
                // give 0.05 to 5.
                if (!autoScale && ((manualScaleMin > 0) || (scaleMethodShown == Double2LevelConverter.ScaleMethodType.Linear)) && (manualScaleMin < manualScaleMax))
                {
                    scaleMinShown = manualScaleMin;
                    scaleMaxShown = manualScaleMax;
                }
                else if (!autoScale && manualScaleMin <= 0)
                {
                    // A manual minimum of zero or below is replaced by the smallest positive
                    // float, so a log scale still has a positive lower limit. The maximum falls
                    // back to 1 when it is not above the minimum.
                    scaleMinShown = float.Epsilon;
                    if (manualScaleMin < manualScaleMax)
                        scaleMaxShown = manualScaleMax;
                    else
                        scaleMaxShown = 1;
                }
                else if (!autoScale && manualScaleMin >= manualScaleMax)
                {
                    // A positive manual minimum not below the maximum gives a range spanning a
                    // factor of 1000.
                    scaleMinShown = manualScaleMin;
                    scaleMaxShown = manualScaleMin * 1000;
                }
                else if (nonZeroValuesReceived == 0)
                {
                    // With no non-zero data, a fixed 0.1 to 1 range is used.
                    scaleMinShown = 0.1;
                    scaleMaxShown = 1.0;

                }
                else if (smallestNonZeroValueReceived == largestValueReceived)
                {
                    scaleMinShown = largestValueReceived / 10;
                    scaleMaxShown = largestValueReceived * 10;
                }
                else
                {
                    scaleMinShown = smallestNonZeroValueReceived;
                    scaleMaxShown = largestValueReceived;
                }

 
                // The 256 levels match the 256 entries of each palette, so a level can be used
                // directly as a pixel value.
                Double2LevelConverter converter = new Double2LevelConverter(scaleMethodShown, 256, scaleMinShown, scaleMaxShown);

                // The bitmap is recreated only when the picture box size changes. The picture box
                // lets go of the old image before it is disposed.
                if ((m_bmBScan == null) || (m_bmBScan.Height != pictureBox1.Height) || (m_bmBScan.Width != pictureBox1.Width))
                {
                    // A bitmap of the old size is let go by the picture box and disposed.
                    pictureBox1.BackgroundImage = null;
                    if (m_bmBScan != null)
                        m_bmBScan.Dispose();
                    m_bmBScan = new Bitmap(pictureBox1.Width, pictureBox1.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                }

                Size windowSize = new Size(pictureBox1.Width, pictureBox1.Height);
                Point upperLeft = new Point(0, 0);
                Rectangle windowRect = new Rectangle(upperLeft, windowSize);

                BitmapData bitmapData;
                Byte* pointer;

                // An 8-bit indexed lock gives one byte per pixel. Stride can be larger than the
                // width, so rows are addressed through Stride.
                bitmapData = m_bmBScan.LockBits(windowRect, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
                try
                {
                    pointer = (Byte*)bitmapData.Scan0.ToPointer();

                    // The scroll position is captured here, so the labels and the tooltip refer to
                    // the same first column as this image.
                    firstElementShownH = hScrollBar1.Value;

                    // Each element row is drawn upwards from the bottom of the image. Drawing
                    // stops when the image height is full or every row has been drawn.
                    for (int element_vertical = 0, pixel_vertical = 0;
                        (pixel_vertical < pictureBox1.Height) && (element_vertical < tdElementVertical);
                        element_vertical++)
                    {
                        // Each element row is repeated for elementHeightPixels pixel rows, so
                        // cells are solid blocks.
                        for (int pixelHighV = 0; // Pixels for each element in the vertical direction
                            ((pixelHighV < elementHeightPixels) && (pixel_vertical < pictureBox1.Height));
                            pixelHighV++, pixel_vertical++)
                        {
                            int element = firstElementShownH;
                            // Recounted on every pixel row. All rows cover the same width, so the
                            // final count is the number of columns in the image.
                            noOfElementsShownH = 0;

                            // The element advances once per cell, while pixel_horizontal advances
                            // inside the cell loop. A cell cut off at the right edge still counts
                            // as shown.
                            for (int pixel_horizontal = 0; pixel_horizontal < pictureBox1.Width; noOfElementsShownH++, element++)
                            {
                                Byte elementValue = 0;  // The amplitude value for a given element
                                int ElementNo = ElementNumber(element, element_vertical);   // value indicates the element in the sampleArray.f[noOfElements][sampleLength]

                                // Cells whose element number is not below the received element count,
                                // or is negative past the last SP90 column, keep level 0, the first
                                // palette colour.
                                if (ElementNo < sampleArray.NumberOfElements && ElementNo >= 0)
                                {
                                    // Only the first sample of each element is displayed.
                                    elementValue = (Byte)(converter.Level(sampleArray.f[ElementNo,0]));
                                }

                                for (int pixelWideH = 0; // Pixels for each element in the horizontal direction
                                    ((pixelWideH < elementWidthPixels) && (pixel_horizontal < pictureBox1.Width));
                                    pixelWideH++, pixel_horizontal++)
                                {
                                    // The coordinate system 
                                    pointer[((pictureBox1.Height - pixel_vertical - 1) * bitmapData.Stride) + pixel_horizontal] = elementValue;

                                } // For each element width
                            }
                        }
                    } // For each element number in vertical direction

                    // The palette is chosen after filling. Pixel values stay levels, and only
                    // their colours depend on this choice.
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
                    m_bmBScan.UnlockBits(bitmapData);
                }

              
                // Clearing first makes the assignment a real change even when the same bitmap
                // object is reused, so the picture box shows the new content.
                pictureBox1.BackgroundImage = null;
                pictureBox1.BackgroundImage = m_bmBScan;

                drawNewBitmap = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps grid column H and row V, with row 0 at the bottom, to an index into sampleArray.
        /// The default is column-major order. Example with 20 rows: (3, 5) gives 65.
        /// </summary>
        private int ElementNumber(int elementH, int elementV)
        {
            if (systemName.GetValue() == "SP90")
            {
                // For the first system name tested, columns and rows are both reversed. Example
                // with 40 by 20: (0, 0) gives 799 and (39, 19) gives 0. A column past the last
                // one, such as a partly visible column 40, gives negative numbers, and the drawing
                // and hit-test checks reject them.
                int number = (tdElementHorizontal - elementH) * tdElementVertical - (elementV + 1);
                return number;
            }
            else if (systemName.GetValue() == "SH90")
            {
                // For the second system name, a 32-element array keeps the default order.
                if (tdElementHorizontal * tdElementVertical == 32)
                {
                    return elementH * tdElementVertical + elementV;
                }
                else
                {
                    // Larger arrays with the second system name reverse the rows within each
                    // column. Example with 60 rows: (2, 0) gives 179.
                    int number = elementH * tdElementVertical + (tdElementVertical - elementV - 1);
                    return number;
                }
            }
            else
            {
                int number = elementH * tdElementVertical + elementV;
                return number;
            }
        }

        /// <summary>
        /// Card number shown in the tooltip for an element index. Example for the first system name
        /// with 20 rows: element 85 gives 7 - 85 / 80 = 6.
        /// </summary>
        private int CardNumber(int element)
        {
            if (systemName.GetValue() == "SP90")
            {
                int card_no = 7 - element / (4 * tdElementVertical);
                return card_no;
            }
            else if (systemName.GetValue() == "SH90")
            {
                if (tdElementHorizontal * tdElementVertical == 32)
                {
                    // A 32-element array with the second system name reports every element on card
                    // 0.
                    return 0;
                }

                int card_no = 0;
                // for a 64x60 system:
                card_no = ((11 - element / (60)) % 8) * 2 + (element / 30) % 2;

                return card_no;
            }
            // for a 50x50 system:


            int pure_card_no = element / tdElementVertical / 8 * tdElementVertical / 4;
            // Integer operations run left to right. Each group of 8 columns adds rows/4 cards, and
            // each card spans 4 rows of a column. Example with 20 rows: element 345 gives 17 / 8 *
            // 20 / 4 = 10, plus 5 / 4 = 1, for card 11.
            pure_card_no += (element % tdElementVertical) / 4;

            return pure_card_no;
        }
        #endregion

        /// <summary>
        /// Places the picture box at the fixed offsets and limits its size to the full grid.
        /// Scrolling is enabled when the grid does not fit the width. It also resends the sample
        /// window and marks the image for redrawing. SetInfo calls this directly with null
        /// arguments when the cell size changes.
        /// </summary>
        private void OnSize(object sender, System.EventArgs e)
        {
            pictureBox1.Location = new System.Drawing.Point(pictureBoxStartOffsetX, pictureBoxStartOffsetY);

            int newWidth = this.Width - pictureBoxStartOffsetX - pictureBoxStopOffsetX;
            int newHeight = this.Height - pictureBoxStartOffsetY - pictureBoxStopOffsetY;

            bool hScrollBarEnabled = true;

            // If all columns fit, the width shrinks to exactly the grid width and the scroll bar
            // is disabled.
            if (newWidth >= tdElementHorizontal * elementWidthPixels)
            {
                newWidth = tdElementHorizontal * elementWidthPixels;
                hScrollBarEnabled = false;
            }

            if (newHeight >= tdElementVertical * elementHeightPixels)
            {
                newHeight = tdElementVertical * elementHeightPixels;
            }

            pictureBox1.Width = newWidth;
            pictureBox1.Height = newHeight;

            hScrollBar1.Location = new System.Drawing.Point(pictureBoxStartOffsetX, pictureBoxStartOffsetY + pictureBox1.Height + hScrollBarStartOffsetY);
            hScrollBar1.Size = new System.Drawing.Size(newWidth, hScrollBarHeight);
            // Every relayout scrolls back to the first column.
            hScrollBar1.Value = 0;
            if (hScrollBarEnabled)
            {
                hScrollBar1.Enabled = true;
                // This local is used only for the scroll range. The field of the same name is set
                // by DrawMatrixBitMap.
                int noOfElementsShownH = newWidth / elementWidthPixels;
                int h = tdElementHorizontal - noOfElementsShownH;
                if (h / 5 < 2)
                {
                    hScrollBar1.LargeChange = 2;
                }
                else
                {
                    hScrollBar1.LargeChange = h / 5;
                }
                // The largest value a WinForms scroll bar can reach is Maximum - LargeChange + 1,
                // which here equals the number of hidden columns. Example: 40 columns of 15 pixels
                // in 400 pixels shows 26, hides 14, gives LargeChange 2 and Maximum 15, and lets
                // the first column go up to 14.
                hScrollBar1.Maximum = h + hScrollBar1.LargeChange - 1;
            }
            else
            {
                hScrollBar1.Maximum = 799;
                hScrollBar1.Enabled = false;
            }

            // In BITE modes this resets reception and resends the window. In Normal mode it does
            // nothing.
            CalculateBITEParameters();

            drawNewBitmap = true;
            Invalidate();
        }


        /// <summary>
        /// Makes a special 256 colour palette for the bitmap use in the added picture box
        /// for the element amplitude display.
        /// </summary>
        private void MakeColor256Palette()
        {
            // A temporary indexed bitmap is used only to obtain a ColorPalette object to fill. The
            // palette is later set on m_bmBScan in DrawMatrixBitMap.
            Bitmap tempBm = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            m_cpColor256BScan = tempBm.Palette;
            tempBm.Dispose();

            //Dark Blue
            for (int i = 0; i < 85; i++)
            {
                // Entries 0 to 84 brighten mostly in blue. Entry 84 is (42, 42, 252).
                m_cpColor256BScan.Entries[i] = Color.FromArgb((i / 2), (i / 2), i * 3);
            }

            //Light Blue
            for (int i = 0; i < 85; i++)
            {
                // Entries 85..169: red and green start at 40, and blue falls from 255.
                m_cpColor256BScan.Entries[i + 85] = Color.FromArgb(40 + (i / 2), Math.Min(255, 40 + i * 3), 255 - i * 3);
            }

            //Green Change to Red
            for (int i = 0; i < 86; i++)
            {
                // Entries 170 to 255 run from (80, 255, 0) to (255, 0, 0). With the two earlier
                // bands of 85, this fills all 256 entries.
                m_cpColor256BScan.Entries[i + 170] = Color.FromArgb(Math.Min(255, 80 + i * 3), 255 - i * 3, 0);
            }
        }

        /// <summary>
        /// Makes a special 64 colour palette for the bitmap use in the added picture box
        /// for the element amplitude display.
        /// </summary>
        private void MakeColor64Palette()
        {

            // Same three colour bands as the 256-colour palette, but each colour fills four
            // entries in a row. That gives 64 distinct steps: 21, 21 and 22 groups covering 84, 84
            // and 88 entries.
            Bitmap tempBm = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            m_cpColor64BScan = tempBm.Palette;
            tempBm.Dispose();

            //Dark Blue
            for (int i = 0; i < 84; i += 4)
            {
                m_cpColor64BScan.Entries[i] = Color.FromArgb((i / 2), (i / 2), i * 3);
                m_cpColor64BScan.Entries[i + 1] = Color.FromArgb((i / 2), (i / 2), i * 3);
                m_cpColor64BScan.Entries[i + 2] = Color.FromArgb((i / 2), (i / 2), i * 3);
                m_cpColor64BScan.Entries[i + 3] = Color.FromArgb((i / 2), (i / 2), i * 3);
            }

            //Light Blue
            for (int i = 0; i < 84; i += 4)
            {
                // Colours are sampled every fourth step, so the second band ends at i = 80 with
                // (80, 255, 15).
                m_cpColor64BScan.Entries[i + 84] = Color.FromArgb(40 + (i / 2), Math.Min(255, 40 + i * 3), 255 - i * 3);
                m_cpColor64BScan.Entries[i + 84 + 1] = Color.FromArgb(40 + (i / 2), Math.Min(255, 40 + i * 3), 255 - i * 3);
                m_cpColor64BScan.Entries[i + 84 + 2] = Color.FromArgb(40 + (i / 2), Math.Min(255, 40 + i * 3), 255 - i * 3);
                m_cpColor64BScan.Entries[i + 84 + 3] = Color.FromArgb(40 + (i / 2), Math.Min(255, 40 + i * 3), 255 - i * 3);
            }

            //Green Change to Red
            for (int i = 0; i < 88; i += 4)
            {
                // The last group, at i = 84, is (252, 3, 0) and fills entries 252 to 255.
                m_cpColor64BScan.Entries[i + 168] = Color.FromArgb(Math.Min(255, 80 + i * 3), 255 - i * 3, 0);
                m_cpColor64BScan.Entries[i + 168 + 1] = Color.FromArgb(Math.Min(255, 80 + i * 3), 255 - i * 3, 0);
                m_cpColor64BScan.Entries[i + 168 + 2] = Color.FromArgb(Math.Min(255, 80 + i * 3), 255 - i * 3, 0);
                m_cpColor64BScan.Entries[i + 168 + 3] = Color.FromArgb(Math.Min(255, 80 + i * 3), 255 - i * 3, 0);
            }
        }

        /// <summary>
        /// 256 colours - greyscale
        /// </summary>
        private void MakeGreyPalette()
        {
            // Level i is shown as grey (i, i, i), so brightness rises linearly with the level.
            Bitmap tempBm = new Bitmap(this.Width, this.Height, System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            m_cpGreyBScan = tempBm.Palette;
            tempBm.Dispose();

            for (int i = 0; i < 256; i++)
            {
                m_cpGreyBScan.Entries[i] = Color.FromArgb(i, i, i);
            }
        }

        /// <summary>
        /// Hit-tests the cursor against the last drawn grid. The row counts up from the bottom, and
        /// the column adds the scroll offset captured at draw time. Example: height 600, 30-pixel
        /// cells and Y = 0 give row 599 / 30 = 19, the top row. The tooltip shows the element, card
        /// and sample-0 value, with dB when the value is positive. Positions outside real elements
        /// show "&lt;Empty&gt;".
        /// </summary>
        private void pictureBox1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (sampleArray != null)
            {
                const int fromBottom = 1;
                int targetElementV = (pictureBox1.Height - e.Y - fromBottom) / elementHeightPixels;
                int targetElementH = firstElementShownH + e.X / elementWidthPixels;
                int targetElement = ElementNumber(targetElementH, targetElementV);

                // Both the row range and the mapped index are checked, because ElementNumber can
                // give negative or too-large indices for cells beyond the grid.
                if ((targetElementV >= 0) && (targetElementV < tdElementVertical) && (targetElement >= 0) && (targetElement < sampleArray.NumberOfElements))
                {
                    float amplitude = sampleArray.f[targetElement,0];
                    int card_no = CardNumber(targetElement);

                    if (locallyActivated)
                    {
                        toolTip1.SetToolTip(this.pictureBox1, "Element:" + targetElement.ToString() + " Card:" + card_no.ToString() +
                                                              " Value:" + amplitude.ToString() + ((amplitude > 0) ? (" (" + Double2LevelConverter.dB(amplitude).ToString("f2") + " dB)") : ""));
                    }
                    else
                    {
                        // Remote mode also shows the level with the same fixed 162 offset used in
                        // the average line.
                        toolTip1.SetToolTip(this.pictureBox1, "Element:" + targetElement.ToString() + " Card:" + card_no.ToString() +
                                                      " Value:" + amplitude.ToString() + ((amplitude > 0) ? (" (" + Double2LevelConverter.dB(amplitude).ToString("f2") + " dB) (" + (Double2LevelConverter.dB(amplitude) + 162).ToString("f1") + "dB rel 1μPa/√Hz)") : ""));
                    }
                }
                else
                {
                    toolTip1.SetToolTip(this.pictureBox1, "<Empty>");
                }
            }
        }

        /// <summary>
        /// Scrolling only marks the image for redrawing; the new first column is read when the
        /// bitmap is redrawn.
        /// </summary>
        private void hScrollBar1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
        {
            drawNewBitmap = true;
            Invalidate();
        }

        /// <summary>
        /// Only for logarithmic scaling. Finds the largest absolute dB difference between an
        /// element and any of its up to eight grid neighbours. Only pairs where both values are
        /// positive are compared. sampleArray.f must hold at least horizontal times vertical
        /// elements, and ElementNumber must map each grid cell inside that range.
        /// </summary>
        private void CalculateDeviation()
        {
            maximumDeviationValue = 0.0;
            maximumDeviationElement = -1;

            if (scaleMethod == Double2LevelConverter.ScaleMethodType.Linear)
                return;


            // dB values are stored by element number, not grid position, so neighbours found
            // through ElementNumber can be looked up directly.
            double[] logValues = new double[tdElementHorizontal * tdElementVertical];

            for (int ix = 0; ix < tdElementHorizontal * tdElementVertical; ix++)
            {
                logValues[ix] = Double2LevelConverter.dB(sampleArray.f[ix, 0]);
            }

            for (int ixH = 0; ixH < tdElementHorizontal; ixH++)
            {
                for (int ixV = 0; ixV < tdElementVertical; ixV++)
                {
                    int el = ElementNumber(ixH, ixV);

                    // Non-positive centre cells are skipped, and each neighbour test also requires
                    // a positive neighbour, so dB values of zero or negative samples are never
                    // compared.
                    if (sampleArray.f[el, 0] > 0)
                    {
                        if (ixH > 0)//check left
                        {
                            int testEl = ElementNumber(ixH - 1, ixV);

                            // The strict greater-than keeps the first maximum found. Each pair is
                            // tested from both sides, and the reverse test is not greater, so the
                            // element recorded is the centre cell met first: lower column first,
                            // then lower row.
                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }
                        if (ixH < (tdElementHorizontal - 1))//check right
                        {
                            int testEl = ElementNumber(ixH + 1, ixV);

                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }

                        if (ixV > 0)//check down
                        {
                            int testEl = ElementNumber(ixH, ixV - 1);

                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }
                        if (ixV < (tdElementVertical - 1))//check up
                        {
                            int testEl = ElementNumber(ixH, ixV + 1);

                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }

                        if ((ixH > 0) && (ixV > 0))//check left and down
                        {
                            int testEl = ElementNumber(ixH - 1, ixV - 1);

                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }
                        if ((ixH < (tdElementHorizontal - 1)) && (ixV > 0))//check right and down
                        {
                            int testEl = ElementNumber(ixH + 1, ixV - 1);

                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }

                        if ((ixH > 0) && (ixV < (tdElementVertical - 1)))//check left and up
                        {
                            int testEl = ElementNumber(ixH - 1, ixV + 1);

                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }
                        if ((ixH < (tdElementHorizontal - 1)) && (ixV < (tdElementVertical - 1)))//check right and up
                        {
                            int testEl = ElementNumber(ixH + 1, ixV + 1);

                            if ((System.Math.Abs(logValues[el] - logValues[testEl]) > maximumDeviationValue) && (sampleArray.f[testEl, 0] > 0))
                            {
                                maximumDeviationValue = System.Math.Abs(logValues[el] - logValues[testEl]);
                                maximumDeviationElement = el;
                            }
                        }
                    }
                }
            }
        }
    }
}
