// Stand-in for the host framework's interfaces: only the members that the plug-in and the
// stand-ins beside this file call.
using System;

namespace Lornevia.CommonAndInterfaces.Interop.Object
{
    public interface IObjectRunControl
    {
        void AcquireServices(object pUnkRunContext);
        void LoadConfiguration(object pUnkConfigManager);
        void ReleaseServices();
        void Start();
        void Stop();
    }

    public interface IObjectInfo
    {
        string CLSID { get; }
        string Description { get; set; }
        void EnumSubObjects(out object ppIUnkEnum);
        int ID { get; set; }
        object MetaObject { get; }
        string Name { get; set; }
        object Owner { get; }
        int SubObjectsCount { get; }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.ComponentManagement
{
    /// <summary>
    /// The run context that the host hands to its components; it holds the host's services.
    /// </summary>
    public interface IComponentIntegrator
    {
        object QueryService(Type serviceType);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.DebugComponent
{
    public interface IDebugComponent
    {
        void StartDebug();
        void StopDebug();
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.MmiManagement
{
    public interface IFormControl
    {
        void Initialize(object param);
        UInt32 Activate(int lModeless);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
    public interface IStructuredParameterStorage
    {
        /// <summary>
        /// The sub-storage of that name, made when missing.
        /// </summary>
        object OpenKey(string name);
        /// <summary>
        /// The value of that name, or null when there is none.
        /// </summary>
        object GetValue(string name);
        void SetValue(string name, object value);
    }

    public interface IStructuredParameterStorage2 : IStructuredParameterStorage
    {
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
    public interface IParameterSubscriber2
    {
        void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam);
        void NotifyValueChanged(int lCookie, object vPar, UInt64 dwlTime, object pIUnkParam);
    }

    public interface IParameterServerDN
    {
        void Subscribe_r(string parameterName, object subscriber, ref int cookie, ref int error);
        void CloseSubscriptionNC_r(string parameterName, int cookie, ref int error);
        void GetParameter_r(string parameterName, out object parameterValue, out int result);
        void SetParameter_r(string parameterName, object parameterValue, out int result);
    }

    public interface IParameterProviderDN
    {
        void CloseSubscriptionEx_r(string parameterName, int cookie, out int result);
        void EnumParameters_r(out object enumerator, out int result);
        void FindParameter_r(string parameterName, out object Parameter, out int result);
        void GetErrorInformation(out string info);
        void GetFirstParameter_r(out string parameterName, out int result);
        void GetNextParameter_r(out string parameterName, out int result);
        void GetParameterAttribute_r(string parameterName, string attributeName, out object attribute, out int result);
        void GetParameterByTime_r(string parameterName, ulong time, out object parameterValue, out int result);
        void GetParameterCount_r(out int count, out int result);
        void GetParameter_r(string parameterName, out object parameterValue, out int result);
        void SerializeParameterInfo_r(string parameterName, object storage, out int result);
        void SetParameterAttribute_r(string parameterName, string attributeName, object attributeValue, out int result);
        void SetParameterByTime_r(string parameterName, object parameterValue, ulong time, out int result);
        void SetParameter_r(string parameterName, object parameterValue, out int result);
        void SubscribeEx1_r(string parameterName, object notificationCallback, out int cookie, out object parameterValue, out int result);
        void SubscribeEx_r(string parameterName, object notificationCallback, int cookie, out int result);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.NotifyCommunication
{
    public interface ICommNotify6
    {
        void DataReceivedFrom(int nLength, byte[] pData, uint dwIP, ushort usPort);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.Communication
{
    public interface IWinsonCommunicationManager
    {
        void SubscribeBITE(object subscriber, ref int id);
        void UnsubscribeBITE(object subscriber, ref int id);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement
{
    public interface IDataSourceManager
    {
        object ActiveDataSource { get; }
    }

    public interface IRemoteApplication
    {
        string UniqueName { get; }
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.RemoteCommand
{
    public enum BITETransmitPulseType { Voltage, Current }
}
