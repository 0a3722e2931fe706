// Stand-in for Revit's API (Autodesk.Revit.UI): Revit can't be had here. Only the members the add-in
// calls; the host's plain work (the external-event queue, the dockable panes) done for real.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI;

public class UIDocument
{
    public UIDocument(Document document)
    {
        Document = document;
    }

    public Document Document { get; }
    public Selection.Selection Selection { get; } = new();
}

/// <summary>The running session: the application, the active document and the registered panes.</summary>
public class UIApplication
{
    internal Dictionary<DockablePaneId, DockablePane> Panes { get; } = new();

    public UIApplication(ApplicationServices.Application application)
    {
        Application = application;
    }

    public ApplicationServices.Application Application { get; }
    public UIDocument ActiveUIDocument { get; set; }
    public IntPtr MainWindowHandle { get; set; }

    /// <summary>The registered pane, or null when none is registered under the id.</summary>
    public DockablePane GetDockablePane(DockablePaneId id) => Panes.GetValueOrDefault(id);

    /// <summary>Raised by Revit's idle loop (ExternalEvent.RunQueued here), with this session as sender.</summary>
    public event EventHandler<IdlingEventArgs> Idling;

    internal void RaiseIdling() => Idling?.Invoke(this, new IdlingEventArgs());
}

/// <summary>The session as an application sees it at start-up.</summary>
public class UIControlledApplication
{
    private readonly UIApplication application;

    private readonly List<RibbonPanel> panels = new();

    public UIControlledApplication(UIApplication application)
    {
        this.application = application;
    }

    public ControlledApplication ControlledApplication { get; } = new();

    public event EventHandler<IdlingEventArgs> Idling
    {
        add => application.Idling += value;
        remove => application.Idling -= value;
    }

    public RibbonPanel CreateRibbonPanel(string panelName)
    {
        var panel = new RibbonPanel(panelName);
        panels.Add(panel);
        return panel;
    }

    public List<RibbonPanel> GetRibbonPanels() => panels.ToList();

    /// <summary>Keeps the provider; the pane's content is built when the pane is first shown.</summary>
    public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
    {
        if (application.Panes.ContainsKey(id))
            throw new InvalidOperationException($"A pane is already registered under {id.Guid}.");
        application.Panes[id] = new DockablePane(title, provider);
    }
}

public class DockablePaneId : IEquatable<DockablePaneId>
{
    public DockablePaneId(Guid guid)
    {
        Guid = guid;
    }

    public Guid Guid { get; }

    public bool Equals(DockablePaneId other) => other is not null && other.Guid == Guid;
    public override bool Equals(object obj) => Equals(obj as DockablePaneId);
    public override int GetHashCode() => Guid.GetHashCode();
}

public interface IDockablePaneProvider
{
    void SetupDockablePane(DockablePaneProviderData data);
}

public class DockablePaneProviderData
{
    public System.Windows.FrameworkElement FrameworkElement { get; set; }
}

public class DockablePane
{
    private readonly IDockablePaneProvider provider;
    private DockablePaneProviderData data;
    private bool shown;

    internal DockablePane(string title, IDockablePaneProvider provider)
    {
        Title = title;
        this.provider = provider;
    }

    public string Title { get; }

    public bool IsShown() => shown;

    public void Show()
    {
        if (data == null)
        {
            var newData = new DockablePaneProviderData();
            provider.SetupDockablePane(newData);
            data = newData;
        }
        shown = true;
    }

    public void Hide() => shown = false;
}

public interface IExternalEventHandler
{
    void Execute(UIApplication app);
    string GetName();
}

/// <summary>
/// Raise queues the handler (once while it waits); RunQueued runs the queue as Revit's idle loop
/// would, reporting a handler's failure instead of stopping.
/// </summary>
public class ExternalEvent
{
    private static readonly List<ExternalEvent> queue = new();
    private readonly IExternalEventHandler handler;

    private ExternalEvent(IExternalEventHandler handler)
    {
        this.handler = handler;
    }

    public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);

    public static int PendingCount
    {
        get
        {
            lock (queue)
                return queue.Count;
        }
    }

    public void Raise()
    {
        lock (queue)
        {
            if (!queue.Contains(this))
                queue.Add(this);
        }
    }

    /// <summary>Runs the queued handlers in order; returns one line per handler: its name, and its failure if it threw.</summary>
    public static List<string> RunQueued(UIApplication app)
    {
        app.RaiseIdling();
        var report = new List<string>();
        while (true)
        {
            ExternalEvent next;
            lock (queue)
            {
                if (queue.Count == 0)
                    return report;
                next = queue[0];
                queue.RemoveAt(0);
            }
            try
            {
                next.handler.Execute(app);
                report.Add(next.handler.GetName());
            }
            catch (Exception ex)
            {
                report.Add($"{next.handler.GetName()} failed: {ex.GetType().Name}: {ex.Message}");
            }
        }
    }
}

/// <summary>Shows a message to the user: here, on the console.</summary>
public static class TaskDialog
{
    public static void Show(string title, string mainInstruction) => Console.WriteLine($"{title}: {mainInstruction}");
}

public enum Result
{
    Succeeded,
    Cancelled,
    Failed,
}

public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
}

public class ExternalCommandData
{
    public ExternalCommandData(UIApplication application)
    {
        Application = application;
    }

    public UIApplication Application { get; }
}

public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

/// <summary>A ribbon panel: keeps the buttons added to it, in order.</summary>
public class RibbonPanel
{
    private readonly List<RibbonItem> items = new();

    internal RibbonPanel(string name)
    {
        Name = name;
    }

    public string Name { get; }

    public RibbonItem AddItem(RibbonItemData itemData)
    {
        var data = (PushButtonData)itemData;
        var button = new PushButton(data.Name, data.Text, data.AssemblyName, data.ClassName);
        items.Add(button);
        return button;
    }

    public IList<RibbonItem> GetItems() => items.ToList();
}

public abstract class RibbonItemData
{
    public string Name { get; protected init; }
    public string Text { get; protected init; }
}

public class PushButtonData : RibbonItemData
{
    public PushButtonData(string name, string text, string assemblyName, string className)
    {
        Name = name;
        Text = text;
        AssemblyName = assemblyName;
        ClassName = className;
    }

    public string AssemblyName { get; }
    public string ClassName { get; }
}

public class RibbonItem
{
    public string Name { get; protected init; }
    public string ItemText { get; protected init; }
}

/// <summary>A button that runs the command class it names.</summary>
public class PushButton : RibbonItem
{
    internal PushButton(string name, string text, string assemblyName, string className)
    {
        Name = name;
        ItemText = text;
        AssemblyName = assemblyName;
        ClassName = className;
    }

    public string AssemblyName { get; }
    public string ClassName { get; }
}
