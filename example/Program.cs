// The host's part, and no more: builds the services on the stand-ins, creates the plug-in's
// classes by ProgId and drives them until the viewer window is closed.
//   Example.exe [local]                 the debug view on the local beam former
//   Example.exe remote [transceiver]    the element viewer for a remote transceiver
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using HostStandIns;
using Lornevia.CommonAndInterfaces.Interop.DebugComponent;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.Object;

public static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        ParameterServer server = new ParameterServer();
        CommunicationManager communication = new CommunicationManager();
        ConfigurationStorage storage = new ConfigurationStorage("TdElementInfo.cfg");
        BiteDevice device;

        if (args.Length > 0 && args[0] == "remote")
        {
            RemoteApplication application = new RemoteApplication("Remote");
            device = new Transceiver(server, application.UniqueName, new[] { "MBESTransceiver", "SMSTransceiver" }, 23400);
            RunContext runContext = new RunContext(server, communication, new DataSourceManager(application));
            IFormControl viewer = (IFormControl)CreateObject("Lornevia.TdElementInfo.ElementViewer");
            viewer.Initialize(args.Length > 1 ? new object[] { runContext, storage, args[1] } : new object[] { runContext, storage });
            viewer.Activate(0);
        }
        else
        {
            device = new BeamFormer(server, communication);
            object activator = CreateObject("Lornevia.TdElementInfo.BiteActivator");
            ((IObjectRunControl)activator).AcquireServices(new RunContext(server, communication));
            ((IObjectRunControl)activator).LoadConfiguration(storage);
            ((IDebugComponent)activator).StartDebug();
        }
        device.Start();
        Application.Run(Application.OpenForms[0]);
        device.Dispose();
        storage.Save();
    }

    /// <summary>
    /// Creates the plug-in's class of that ProgId, as a host's CreateObject would.
    /// </summary>
    public static object CreateObject(string progId)
    {
        return Activator.CreateInstance(Assembly.Load("TdElementInfo").GetTypes().First(type =>
            type.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(a => a.Value == progId)));
    }
}
