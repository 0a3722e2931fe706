using Autodesk.Revit.UI;

namespace SpaceFillRevit2026.DockablePane;

/// <summary>
/// Places the picked layout from Revit's external-event context, where API calls are allowed.
/// </summary>
public class AddLayoutEventHandler : IExternalEventHandler
{
    private DockablePane _control;
    
    /// <summary>
    /// The pane passed here receives every Execute call for the life of this handler.
    /// </summary>
    public AddLayoutEventHandler(DockablePane control)
    {
        _control = control;
    }
    
    public void Execute(UIApplication app)
    {
        _control.ExecuteAddLayout(app);
    }
    
    public string GetName()
    {
        return "Add Layout Event";
    }
} 
