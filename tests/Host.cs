using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HostStandIns;
using Lornevia.PerformancePrediction.TdElementInfo;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's services on the stand-ins, joined as example/Program.cs joins them; the devices
/// are not started, so the tests hand in the datagrams themselves.
/// </summary>
public sealed class Host : IDisposable
{
    public readonly ParameterServer Server = new ParameterServer();
    public readonly CommunicationManager Communication = new CommunicationManager();
    public readonly ConfigurationStorage Storage = new ConfigurationStorage();
    public object RunContext;

    public static Host Local()
    {
        Host host = new Host();
        new BeamFormer(host.Server, host.Communication);
        host.RunContext = new RunContext(host.Server, host.Communication);
        return host;
    }

    public static Host Remote(int port, params string[] transceivers)
    {
        Host host = new Host();
        RemoteApplication application = new RemoteApplication("R");
        new Transceiver(host.Server, application.UniqueName, transceivers, port);
        host.RunContext = new RunContext(host.Server, host.Communication, new DataSourceManager(application));
        return host;
    }

    public BiteActivator Activator()
    {
        BiteActivator activator = (BiteActivator)Program.CreateObject("Lornevia.TdElementInfo.BiteActivator");
        activator.AcquireServices(RunContext);
        activator.LoadConfiguration(Storage);
        return activator;
    }

    /// <summary>
    /// The debug view that StartDebug opens.
    /// </summary>
    public ElementViewManager StartDebug(BiteActivator activator)
    {
        activator.StartDebug();
        return Application.OpenForms.OfType<ElementViewManager>().Last();
    }

    public ElementViewManager Viewer(params object[] parameters)
    {
        ElementViewManager viewer = (ElementViewManager)Program.CreateObject("Lornevia.TdElementInfo.ElementViewer");
        viewer.Initialize(new object[] { RunContext, Storage }.Concat(parameters).ToArray());
        viewer.Activate(0);
        return viewer;
    }

    public int Value(string path)
    {
        return Convert.ToInt32(Server.Get(path));
    }

    public static T Find<T>(Control root, string name) where T : Control
    {
        return (T)root.Controls.Find(name, true).Single();
    }

    /// <summary>
    /// Types into a text box and leaves it, which validates the entry.
    /// </summary>
    public static void Type(TextBox box, string text)
    {
        box.Text = text;
        typeof(Control).GetMethod("OnValidated", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// Picks an entry of a list as the user does, which commits the choice.
    /// </summary>
    public static void Choose(ComboBox box, int index)
    {
        box.SelectedIndex = index;
        typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { EventArgs.Empty });
    }

    /// <summary>
    /// Lets the window handle what is queued, such as paints.
    /// </summary>
    public static void Pump()
    {
        for (int i = 0; i < 5; i++)
            Application.DoEvents();
    }

    /// <summary>
    /// A BITE datagram; values holds, for each element, its samples (complex: the real parts,
    /// then the imaginary parts).
    /// </summary>
    public static byte[] Datagram(int type, int number, int count, int firstElement, int firstSample, int factor, int samples, float[][] values)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(type);
        writer.Write(7);
        writer.Write(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc).Ticks);
        foreach (int field in new[] { number, count, firstElement, values.Length, firstSample, factor, samples })
            writer.Write(field);
        foreach (float value in values.SelectMany(v => v))
            writer.Write(value);
        return stream.ToArray();
    }

    public void Dispose()
    {
        foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            form.Close();
    }
}
