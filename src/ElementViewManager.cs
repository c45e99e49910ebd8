/*
 * Provides a COM-visible Windows Forms window that hosts B-Scan and Matrix tab pages and an
 * ElementDataReception object. Each lifecycle call — LoadConfiguration, AcquireServices, Start,
 * Stop and ReleaseServices — is forwarded to all three, and Initialize runs the setup steps in
 * order from a parameter array. Through IInformation the children reach one another: the reception
 * object asks for a title refresh after publishing, and each tab page switches the other to None
 * when it becomes active. Closing the window stops and releases everything and tells the local
 * activator.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// The Guid and ProgId are the identities under which COM clients create this form.
    /// </summary>
    [Guid("E7F97A0F-5C80-4c8c-A2BC-A8F7C2CFE35D")]
    [ComVisible(true),
    ProgId("Lornevia.TdElementInfo.ElementViewer")]
    public class ElementViewManager : Form, IObjectRunControl, Lornevia.PerformancePrediction.TdElementInfo.IInformation, IFormControl
    {
        public delegate void NewDataEventHandler(object sender);
        /// <summary>
        /// Raised only through BeginInvoke in SetInfo, and attached only between Start and Stop.
        /// </summary>
        public event NewDataEventHandler NewDataEvent;

        private BScanTabPage BScanPage;
        private IParameterProviderDN localActivator;
        private TabControl ElementTabControl;
        private MatrixTabPage MatrixPage;
        private System.ComponentModel.Container components;
        private ElementDataReception ElementDataReception;

        public ElementViewManager()
        {
            InitializeComponent();
            // The views bind their parameters in Start, before Activate shows the form, and
            // BeginInvoke from their change handlers needs the form's window handle by then.
            CreateHandle();
            AddTabPages();

            // Passing the form lets the reception object reach SetInfo through IInformation.
            ElementDataReception = new ElementDataReception(this);

            // Sets the initial title directly, before any handler is attached.
            ElementViewManager_NewDataEvent(this);          
            TopMost = false;
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ElementViewManager));
            this.ElementTabControl = new System.Windows.Forms.TabControl();
            this.SuspendLayout();
            // 
            // ElementTabControl
            // 
            resources.ApplyResources(this.ElementTabControl, "ElementTabControl");
            this.ElementTabControl.Name = "ElementTabControl";
            this.ElementTabControl.SelectedIndex = 0;
            // 
            // ElementViewManager
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.ElementTabControl);
            this.Name = "ElementViewManager";
            this.SizeChanged += new System.EventHandler(this.OnSize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.ElementViewManager_Closing);
            this.ResumeLayout(false);
        }
  

        public void Start()
        {            
            // Attached in Start, before reception can call SetInfo, and removed in Stop. Delegate
            // equality lets the new delegate in Stop remove this handler.
            NewDataEvent += new NewDataEventHandler(ElementViewManager_NewDataEvent);

            // The reception object starts before the pages, and Stop stops the pages first.
            if (ElementDataReception != null)
                ElementDataReception.Start();            
            if (BScanPage != null) 
                BScanPage.Start();          
            if (MatrixPage != null) 
                MatrixPage.Start();
        }

        private void ElementViewManager_NewDataEvent(object sender)
        {
            // Shows the UTC time with the day unpadded, a two-digit month, a four-digit year and
            // 24-hour time.
            Text = DateTime.UtcNow.ToString("BITE  d.MM.yyyy HH:mm:ss");
        }		
       
		public void LoadConfiguration(object pUnkConfigManager)
		{
            if (ElementDataReception != null)
                ElementDataReception.LoadConfiguration(pUnkConfigManager);

            if (BScanPage != null) 
                BScanPage.LoadConfiguration(pUnkConfigManager);
			
            if (MatrixPage != null)
                MatrixPage.LoadConfiguration(pUnkConfigManager);
		}		
		
		public void AcquireServices(object pUnkRunContext)
		{
            if (ElementDataReception != null)
                ElementDataReception.AcquireServices(pUnkRunContext);
			
            if (BScanPage != null)
                BScanPage.AcquireServices(pUnkRunContext);

			if (MatrixPage != null)
                MatrixPage.AcquireServices(pUnkRunContext);            
		}

        /// <summary>
        /// Pages are released before the reception object, in the same order Stop uses.
        /// </summary>
        public void ReleaseServices()
		{
			if (BScanPage != null)
                BScanPage.ReleaseServices();

			if (MatrixPage != null)
                MatrixPage.ReleaseServices();

            if (ElementDataReception != null)
                ElementDataReception.ReleaseServices();
		}
		
        public void Stop()
		{
            if (BScanPage != null)
                BScanPage.Stop();

			if (MatrixPage != null)
                MatrixPage.Stop();
			
            if (ElementDataReception != null)
                ElementDataReception.Stop();

            // Detaching here means later SetTime requests have no handler on this form.
            NewDataEvent -= new NewDataEventHandler(ElementViewManager_NewDataEvent);
		}
		
        private void AddTabPages()
		{
			BScanPage = new BScanTabPage(this);
			MatrixPage = new MatrixTabPage(this);
			
			if (BScanPage != null) 
			{
				BScanPage.Text = "B-Scan";
				ElementTabControl.TabPages.Add(BScanPage);
			}
			if (MatrixPage != null)
			{
				MatrixPage.Text = "Matrix";
				ElementTabControl.TabPages.Add(MatrixPage);
			}
		}
		
        /// <summary>
        /// Fills the client area with the tab control. Activate calls it with null arguments, which
        /// it does not use.
        /// </summary>
        private void OnSize(object sender, EventArgs e)
		{
			ElementTabControl.Width = ClientSize.Width;	
			ElementTabControl.Height = ClientSize.Height; 
		}
		
        /// <summary>
        /// The close is not cancelled. Stop runs before ReleaseServices because reception's Stop
        /// still needs the parameter server.
        /// </summary>
        private void ElementViewManager_Closing(object sender, CancelEventArgs e)
		{
			Stop();
			ReleaseServices();
            if (localActivator != null)
            {
                int retVal = -20;
                // Reports "ViewClosing" to the activator once, then drops the reference so a
                // second close does not report again.
                localActivator.SetParameter_r("ViewClosing", null, out retVal);
                localActivator = null;
            }
		}


        ////////////// IInformation /////////////
        public void GetInfo(string s, out object o)
        {
            // Only the "CommunicationObject" key is answered; every other key yields null.
            if (s == "CommunicationObject") o = ElementDataReception;
            else o = null;
        }
        public void SetInfo(string s, object o)
        {
            if (s == "SetTime")
            {
                // BeginInvoke queues the title update on the form's thread, using the window
                // handle made in the constructor, so a caller on another thread does not set Text
                // directly.
                BeginInvoke(NewDataEvent, this);
            }
            else if (s == "MatrixActive")
            {
                // Any Matrix mode other than None switches the B-Scan page to None, and the next
                // branch does the reverse, so the two pages do not run a mode at the same time.
                BITEModeType m = (BITEModeType)o;
                if (m != BITEModeType.None) 
                    BScanPage.NoneRadioButton.Checked = true;     
            }
            else if (s == "BScanActive")
            {
                BITEModeType m = (BITEModeType)o;
                if (m != BITEModeType.None) 
                    MatrixPage.radioButtonNone.Checked = true;                    
            }
        }


        //////////// IFormControl ////////////
        public void Initialize(object param)
        {
            try
            {
                // Expected layout: [0] the run context, [1] the configuration manager, and [2]
                // either a local activator or a preferred transceiver name. A param that is not an
                // array becomes null, and the exception that follows is caught and logged, so
                // nothing starts.
                Object[] parameters = param as Object[];

                if (parameters.Length > 2)
                {
                    localActivator = parameters[2] as IParameterProviderDN;
                    if (localActivator != null)
                    {
                        // SetLocal must precede AcquireServices and Start, because both branch on
                        // the local flag.
                        if (ElementDataReception != null)
                            ElementDataReception.SetLocal();

                        if (BScanPage != null)
                            BScanPage.SetLocal();

                        if (MatrixPage != null)
                            MatrixPage.SetLocal();                        
                    }

                }

                if(parameters.Length > 1)
                    LoadConfiguration(parameters[1]);

                // A string in slot 2 means the form is not locally activated, and that string
                // names the transceiver both pages should prefer.
                if (localActivator == null && parameters.Length > 2 && parameters[2] is string)
                {
                    BScanPage.SetPreferredTransceiver((string)parameters[2]);
                    MatrixPage.SetPreferredTransceiver((string)parameters[2]);
                }

                if (parameters.Length > 0)
                    AcquireServices(parameters[0]);

                // Start runs last, after configuration and services are in place.
                Start();

            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("ElementViewManager failed to Initialize" + e.Message);
            }
        }

        /// <summary>
        /// lModeless is not used, and 0 is returned even when showing the form fails.
        /// </summary>
        public UInt32 Activate(int lModeless)
        {
            try
            {
                Show();
                if (WindowState == FormWindowState.Minimized)
                    WindowState = FormWindowState.Normal;

                // Called directly because a form restored from minimized may not have resized its
                // tab control yet.
                OnSize(null, null);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("ElementViewManager failed to Activate" + e.Message);
            }
            return (0);
        }


    }
}
