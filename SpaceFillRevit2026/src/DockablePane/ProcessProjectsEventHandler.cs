/*
 * Bridges the dock pane to Revit's external event mechanism, so that its project processing runs
 * when Revit calls Execute in API context after the paired ExternalEvent is raised.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using System.Diagnostics;
using System.IO.Packaging;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SpaceFillRevit2026.DockablePane;

public class ProcessProjectsEventHandler : IExternalEventHandler
{
    private DockablePane _control;
    
    public ProcessProjectsEventHandler(DockablePane control)
    {
        _control = control;
    }
    
    public void Execute(UIApplication app)
    {
        _control.ExecuteProcessProjects(app);
    }
    
    public string GetName()
    {
        return "Process Projects Event";
    }
} 
