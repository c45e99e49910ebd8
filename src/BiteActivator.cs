/*
 * Exposes a COM component that a host drives through run-control, debug and parameter-provider
 * calls. AcquireServices and LoadConfiguration store the integrator and configuration storage
 * taken from the host's objects, and StartDebug later passes both, together with this component,
 * into a lazily created ElementViewManager and shows it. Those two calls should come before the
 * first StartDebug, or the manager is initialized with null services. The manager reference is
 * dropped either by StopDebug or by a SetParameter_r call named "ViewClosing", so the next
 * StartDebug builds and activates a fresh one.
 */
using System;
using System.Runtime.InteropServices;

using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Interop.DebugComponent;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;



namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// COM clients can create the component from this ProgId or from the Guid below, and
    /// ComVisible(true) is what exposes the class to them.
    /// </summary>
    [ProgId("Lornevia.TdElementInfo.BiteActivator")]
    [ComVisible(true)]
    [Guid("D6AF0A78-210C-4ce2-B7F2-3E38266FC10D")]
    public class BiteActivator : IObjectRunControl, IObjectInfo, IDebugComponent, IParameterProviderDN
    {
        public BiteActivator()
        {
        }
        /// <summary>
        /// Both service fields stay null until the host calls LoadConfiguration and
        /// AcquireServices, and ReleaseServices sets them back to null.
        /// </summary>
        IStructuredParameterStorage2 configStorage;
        IComponentIntegrator integrator;
        /// <summary>
        /// Holds the view manager between StartDebug calls; null means the next StartDebug creates,
        /// initializes and activates a new one.
        /// </summary>
        ElementViewManager elementViewManager;

        #region IObjectRunControl Members

        public void AcquireServices(object pUnkRunContext)
        {
            // The "as" cast yields null rather than throwing when the context object does not
            // implement IComponentIntegrator, so a wrong object shows up only later as a null
            // integrator.
            integrator = pUnkRunContext as IComponentIntegrator;
        }

        public void LoadConfiguration(object pUnkConfigManager)
        {
            // As with the integrator, a config manager that does not implement
            // IStructuredParameterStorage2 leaves configStorage null instead of raising an error.
            configStorage = pUnkConfigManager as IStructuredParameterStorage2;
        }

        /// <summary>
        /// Only the two service fields are cleared here; elementViewManager keeps whatever it was
        /// given in Initialize.
        /// </summary>
        public void ReleaseServices()
        {
            configStorage = null;
            integrator = null;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        #endregion

        #region IObjectInfo Members

        public string CLSID
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        public string Description
        {
            get
            {
                throw new Exception("The method or operation is not implemented.");
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public void EnumSubObjects(out object ppIUnkEnum)
        {

            ppIUnkEnum = null;
        }

        /// <summary>
        /// Plain backing field for ID, so it reads 0 until the host assigns a value.
        /// </summary>
        int infoID;
        public int ID
        {
            get
            {
                return infoID;
            }
            set
            {
                infoID = value;
            }
        }

        public object MetaObject
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        string name = "BiteActivator";
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
            }
        }

        public object Owner
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Agrees with EnumSubObjects, which hands back a null enumerator.
        /// </summary>
        public int SubObjectsCount
        {
            get { return 0; }
        }

        #endregion

        #region IDebugComponent Members

        public void StartDebug()
        {
            // The view is built only once per StartDebug/StopDebug cycle; repeated StartDebug
            // calls just make the existing one visible again.
            if (elementViewManager == null)
            {
                elementViewManager = new ElementViewManager();
                // The argument order is integrator, configuration storage, this component, then
                // null; this component is the provider whose SetParameter_r accepts "ViewClosing".
                elementViewManager.Initialize(new object[] { integrator,  configStorage,  this, null });
                // Activate runs only on first creation, so a view that already exists is not
                // activated a second time.
                elementViewManager.Activate(0);
            }
            elementViewManager.Visible = true;
        }

        public void StopDebug()
        {
            // Drops the reference without setting Visible to false, so the next StartDebug works
            // with a new manager.
            elementViewManager = null;
        }

        #endregion

        #region IParameterProviderDN Members

        public void CloseSubscriptionEx_r(string parameterName, int cookie, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void EnumParameters_r(out object enumerator, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void FindParameter_r(string parameterName, out object Parameter, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetErrorInformation(out string info)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetFirstParameter_r(out string parameterName, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetNextParameter_r(out string parameterName, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Each BiteActivator creates its own ParameterProvider when it is constructed, and the
        /// count query is forwarded to it unchanged.
        /// </summary>
        ParameterProvider paramProv = new ParameterProvider();
        public void GetParameterCount_r(out int count, out int result)
        {
            paramProv.GetParameterCount_r(out count, out result);
        }

        public void GetParameter_r(string parameterName, out object parameterValue, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SerializeParameterInfo_r(string parameterName, object storage, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetParameter_r(string parameterName, object parameterValue, out int result)
        {
            // Every name other than "ViewClosing" leaves -5 in result and changes nothing. The
            // string == test is ordinal and case-sensitive, so "ViewClosing" yields 0 and clears
            // the manager, while "viewclosing" still yields -5.
            result = -5;
            if ("ViewClosing" == parameterName)
            {
                elementViewManager = null;
                result = 0;
            }
        }

        public void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SubscribeEx_r(string parameterName, object notificationCallback, int cookie, out int result)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
