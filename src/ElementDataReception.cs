/*
 * Receives BITE datagrams and hands each one to ProcessMessage, either from its own UDP socket
 * thread or through the DataReceivedFrom callback. It then publishes the amplitude and complex
 * element buffers to registered IBiteCommunication subscribers. When it is not locally activated,
 * Start subscribes to a transceiver ping-status parameter: status 1 clears both buffers and their
 * counters, and status 0 publishes the buffers that hold elements. When it is locally activated,
 * Start subscribes to BITE through the communication manager instead. SetLocal must come before
 * AcquireServices and Start, because both branch on locallyActivated, and Stop must come before
 * ReleaseServices, because it still uses the parameter server.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Lornevia.CommonAndInterfaces.Interop;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.NotifyCommunication;
using Lornevia.CommonAndInterfaces.Interop.Communication;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;

namespace Lornevia.PerformancePrediction.TdElementInfo
{
    /// <summary>
    /// A UdpClient that binds to a given local address, or to any address, and exposes its socket.
    /// </summary>
    public class MyUdpClientDerivedClass : UdpClient
    {
        public MyUdpClientDerivedClass(string ip, int port)            
        {
            IPEndPoint EPlocal;
            // A null or empty IP binds to every local address. Any other text goes to
            // IPAddress.Parse, which throws on text it cannot read.
            if (string.IsNullOrEmpty(ip))
            {
                EPlocal = new IPEndPoint(IPAddress.Any, port);
            }
            else
            {
                EPlocal = new IPEndPoint(IPAddress.Parse(ip), port);
            }
            
            // Binding here means a port already in use surfaces as a SocketException inside
            // ReceiveBITEThread.
            Client.Bind(EPlocal);
            
            //Set input buffer to 8Mbytes
            // An 8,000,000-byte receive buffer lets the socket hold more queued datagrams before
            // they are dropped while ProcessMessage runs.
            Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 8000000);
            
        }
        public Socket GetSocket()
        {
            return Client;
        }
    }

    public partial class ElementDataReception : IObjectRunControl, IParameterSubscriber2, ICommNotify6
    {
        /// <summary>
        /// This port is used until BITEReceivePort is set.
        /// </summary>
        private int biteReceivePort = 23400;
        private ElementAmplitudeData eAD = new ElementAmplitudeData();
        private ElementComplexData eCD = new ElementComplexData();
        
        /// <summary>
        /// Only IBiteCommunication instances are added, so the cast in Publish always yields a
        /// usable subscriber.
        /// </summary>
        private ArrayList subscribers = new ArrayList();

        private Thread receiveBITEThread = null;
        private MyUdpClientDerivedClass receiveBITEUdpClient = null;

        /// <summary>
        /// Prefix of the ping-status parameter path. AcquireServices replaces it with the remote
        /// application's name when the object is not locally activated.
        /// </summary>
        private string serverApplicationPrefix = "Local";
                       
        /// <summary>
        /// Per-element received-sample counters; the Reset methods below clear them.
        /// </summary>
        private int[] AmplitudeSamplesReceived = new int[ElementAmplitudeData.MaxNumberOfElements];
        private int[] ComplexSamplesReceived = new int[ElementComplexData.NumberOfElements];
        /// <summary>
        /// These datagram counters also act as dirty flags, because the Reset methods skip clearing
        /// while they are zero.
        /// </summary>
        private int NoOfLastAmplitudeSamplesDatagramReceived = 0;
        private int NoOfLastComplexSamplesDatagramReceived = 0;
        
        int m_iBiteSubscriberID = 0;
        IParameterServerDN paramServer;
        int statusCookie = 0;
        int pingStatus;
        int debugFlag = 0;
        bool locallyActivated = false;
      
        IWinsonCommunicationManager winsonCommMgr;
        
        bool localExceptionReported = false;
        private IInformation topLevel;


        /// <summary>
        /// The resets return at once here because both counters start at zero. topLevel is null
        /// when the owner is not IInformation, and Publish checks for that.
        /// </summary>
        public ElementDataReception(object _topLevel)
        {
            ResetAmplitudeSamplesReception();
            ResetComplexSamplesReception();
            topLevel = _topLevel as IInformation;
        }

        public void SetLocal()
        {
            locallyActivated = true;
        }

        
        /// <summary>
        /// Each set calls StartLocalThread, but a thread is created only when none exists, so a
        /// later port change does not rebind a running socket.
        /// </summary>
        public int BITEReceivePort
        {
            get
            {
                return biteReceivePort;
            }
            set
            {
                biteReceivePort = value;
                StartLocalThread();
            }
        }

        /// <summary>
        /// The thread reads this when it creates its client, so it takes effect only if it is set
        /// before BITEReceivePort starts the thread.
        /// </summary>
        public string BITEReceiveIP { get; set; }
        
        /////////////////////////// IObjectRunControl //////////////////////
        
        public void Start()
        {
            if (!locallyActivated)
            {
                // lRet starts at -20 so that a call which leaves it untouched counts as a failure.
                int lRet = -20;
                // With the default prefix the path is "Local/TransceiverMgr/PingStatus". The
                // returned statusCookie identifies notifications in NotifyValueChanged and is
                // closed in Stop.
                paramServer.Subscribe_r(serverApplicationPrefix + "/TransceiverMgr/PingStatus", this, ref statusCookie, ref lRet);
                if (lRet < 0)
                    MsgLog.LogWarningMessage("Element data reception: Failed to subscribe on ping status, received " + lRet);
            }
            else
            {
                // When no manager was found, m_iBiteSubscriberID stays 0 and the warning below is
                // not logged, since it checks for values below zero.
                if (null != winsonCommMgr)
                {
                    winsonCommMgr.SubscribeBITE(this, ref m_iBiteSubscriberID);
                }
                if (m_iBiteSubscriberID < 0)
                    MsgLog.LogWarningMessage("Element data reception: Failed to subscribe on BITE from WinsonCommMgr, received " + m_iBiteSubscriberID);
            }
        }
        
        private void StartLocalThread()
        {
            if (null == receiveBITEThread)
            {
                receiveBITEThread = new Thread(ReceiveBITEThread);
                receiveBITEThread.Name = "Receive BITE thread";
                // A background thread does not keep the process alive.
                receiveBITEThread.IsBackground = true;
                receiveBITEThread.Start();
            }
        }

        public void LoadConfiguration(object pUnkConfigManager)
        {
            ParamStg ParStg = null;
            try
            {
                ParStg = new ParamStg(pUnkConfigManager);
                // DebugFlag falls back to 0 when it is not configured.
                debugFlag = ParStg.GetLongValue("DebugFlag", 0);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Element data reception: Exception in LoadConfiguration" + e.Message);
            }           
        }

        public void AcquireServices(object pUnkRunContext)
        {
            try
            {
                ServiceLocator serviceLocator = new ServiceLocator(pUnkRunContext);
                paramServer = serviceLocator.LocateService(typeof(Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServerDN)) as Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterServerDN;
                if (locallyActivated)
                    winsonCommMgr = serviceLocator.LocateService(typeof(IWinsonCommunicationManager)) as IWinsonCommunicationManager;
                else
                {
                    // The active data source's unique name becomes the parameter path prefix,
                    // which Start then uses.
                    var v = ServiceLocator.LocateService<IDataSourceManager>(pUnkRunContext);
                    if (null != v)
                    {
                        var app = v.ActiveDataSource as IRemoteApplication;
                        if (null != app)
                            serverApplicationPrefix = app.UniqueName;
                    }                       
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Element data reception: Exception in AcquireServices" + e.Message);
            }            
        }
        
        public void ReleaseServices()
        {                        
            // Stop reads paramServer when a status subscription is open, so it has to run before
            // this method.
            paramServer = null;
            winsonCommMgr = null;
        }
        
        public void Stop()
        {
            if (receiveBITEThread != null)
            {
                // Abort raises ThreadAbortException in the receive thread. That exception is
                // caught there, and the thread's finally block then closes its own client.
                receiveBITEThread.Abort();
                receiveBITEThread = null;
            }
            
            // Closing the socket here also ends a Receive call that is blocked waiting.
            if (receiveBITEUdpClient != null)
                receiveBITEUdpClient.Close();
            receiveBITEUdpClient = null;

            //Unsubscribe current transceiver
            int lRet = -20;
            // A cookie of 0 means no subscription is open. Setting it back to 0 lets a second Stop
            // skip this block.
            if (statusCookie != 0)
            {
                paramServer.CloseSubscriptionNC_r(serverApplicationPrefix + "/TransceiverMgr/PingStatus", statusCookie, ref lRet);
                statusCookie = 0;
            }
            try
            {
                if (null != winsonCommMgr)
                {
                    // Only positive ids are unsubscribed, so an id of 0 from a manager that was
                    // never reached is logged as a warning.
                    if (m_iBiteSubscriberID > 0)
                    {
                        winsonCommMgr.UnsubscribeBITE(this, ref m_iBiteSubscriberID);
                    }
                    else
                    {
                        MsgLog.LogWarningMessage("Not able to Unscribe on BITE. Subscribtion id = " + m_iBiteSubscriberID);
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogErrorMessage("Exception when trying to unsubscribe BITE ID " + m_iBiteSubscriberID
                    + " This = " + ToString() + ". Exception = " + e.ToString());
            }


        }
        
        public void Subscribe(Object DataProcessor)
        {
            // Other objects are silently ignored. ArrayList allows duplicates, so a processor
            // added twice receives each publish twice, and Remove takes out only one entry.
            if (DataProcessor is IBiteCommunication)
            {
                subscribers.Add(DataProcessor);
            }            
        }
        public void Unsubscribe(Object DataProcessor)
        {
            if (DataProcessor is IBiteCommunication)
            {
                subscribers.Remove(DataProcessor);
            }
        }
        private void Publish(object Data)
        {
            try
            {
                IBiteCommunication Subscriber;
                // An exception from any subscriber ends the loop, so the remaining subscribers and
                // the SetTime call are skipped and the exception is only logged.
                for (int i = 0; i < subscribers.Count; ++i)
                {
                    Subscriber = subscribers[i] as IBiteCommunication;
                    Subscriber.DataReceived(Data);
                }

                if (topLevel != null)
                    topLevel.SetInfo("SetTime", null);

            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("BITE: exception processing BITE data: " + e.ToString());
            }
        }

        public void ResetAmplitudeSamplesReception()
        {
            // A zero datagram counter means the counters are already clear.
            if (NoOfLastAmplitudeSamplesDatagramReceived == 0)
                return;
            for (int i = 0; i < AmplitudeSamplesReceived.Length; ++i)
                AmplitudeSamplesReceived[i] = 0;
            NoOfLastAmplitudeSamplesDatagramReceived = 0;
        }

        /// <summary>
        /// Clears counters from start up to but excluding stop, yet always zeroes the datagram
        /// counter, even when only part of the range was cleared.
        /// </summary>
        private void ResetAmplitudeSamplesReceptionEx(int start, int stop)
        {
            for(int i = start; i < AmplitudeSamplesReceived.Length && i < stop; ++i)
                AmplitudeSamplesReceived[i] = 0;
            NoOfLastAmplitudeSamplesDatagramReceived = 0;
        }

        private void ResetComplexSamplesReception()
        {
            if (NoOfLastComplexSamplesDatagramReceived == 0)
                return;
            for (int i = 0; i < ComplexSamplesReceived.Length; i++)
                ComplexSamplesReceived[i] = 0;
            NoOfLastComplexSamplesDatagramReceived = 0;
        }


        public void ReceiveBITEThread()
        {
            MyUdpClientDerivedClass client = null;
            try
            {
                // The client is stored in the field so that Stop can close it from another thread.
                receiveBITEUdpClient = client = new MyUdpClientDerivedClass(BITEReceiveIP, BITEReceivePort);
                IPEndPoint RemoteIpEndPoint = null;

                while (true)
                {
                    // Receive blocks until a datagram arrives and fills RemoteIpEndPoint with its
                    // sender.
                    Byte[] receiveBytes = client.Receive(ref RemoteIpEndPoint);
                    // Datagrams shorter than the header are dropped, so on this path ProcessMessage
                    // never sees fewer bytes.
                    if (receiveBytes.Length < BITEHeaderLength)
                        continue;
                    ProcessMessage(receiveBytes);
                }
            }
            catch (SocketException Se)
            {
                // Error code 10048 is reported as the address already being in use. The thread
                // ends here, and the finally block still runs.
                if (Se.ErrorCode == 10048)
                {
                    MsgLog.LogWarningMessage(Thread.CurrentThread.Name + " : Socket address " + BITEReceivePort.ToString() + " already in use");
                    return;
                }
                else
                {
                    MsgLog.LogWarningMessage(Se.ToString());
                }
            }
            catch (ThreadAbortException)
            {
                // Stopped thread
            }
            catch (Exception ex)
            {
                MsgLog.LogDebugMessage(ex.ToString());
            }
            finally
            {
                // Only this thread's own client: after Stop, a new thread may hold the field.
                if (client != null)
                    client.Close();
                // Clears the field only if it still holds this thread's client.
                Interlocked.CompareExchange(ref receiveBITEUdpClient, null, client);
            }
        }                     

        public void NotifyAttributeChanged(int lCookie, string bstrAttribName, object vAttribValue, object pIUnkParam)
        {
        }

        public void NotifyValueChanged(int lCookie, object vPar, ulong dwlTime, object pIUnkParam)
        {
            // Only notifications for the ping-status subscription are handled.
            if (lCookie == statusCookie)
            {
                pingStatus = (int)vPar;

                // Status 1 clears both buffers and their counters, and status 0 publishes each
                // buffer that holds at least one element. Any other status is ignored.
                if (1 == pingStatus)
                {
                    eAD.Reset();
                    ResetAmplitudeSamplesReception();
                    eCD.Reset();
                    ResetComplexSamplesReception();
                }
                else
                    if (pingStatus == 0)
                    {
                        if (eAD.ElementsReceived > 0)
                            Publish(eAD);
                        if (eCD.ElementsReceived > 0)
                            Publish(eCD);
                    }
            }
        }

        /// <summary>
        /// Only pData is used, and it is passed whole, so nLength and the sender's address and port
        /// play no part.
        /// </summary>
        public void DataReceivedFrom(int nLength, byte[] pData, uint dwIP, ushort usPort)
        {
            try
            {
                ProcessMessage(pData);
                localExceptionReported = false;
            }
            catch (Exception e)
            {
                // Only the first exception in a run of failures is logged. A successful datagram
                // clears the flag, so with three failures in a row followed by a good one, one
                // message is logged and the next failure logs again.
                if (!localExceptionReported)
                {
                    MsgLog.LogExMessage("ElementDataReception: exception in DataReceivedFrom: " + e.Message, e, MessageType.DExclam, true);
                    localExceptionReported = true;
                }
            }
        }
       
    }
}
