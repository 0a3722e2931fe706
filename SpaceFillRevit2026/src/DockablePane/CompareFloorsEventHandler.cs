/*
 * Lets the dock pane run its floor comparison inside Revit's API context: raising the paired
 * ExternalEvent makes Revit call Execute, which hands the UIApplication to the pane.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using System.IO.Packaging;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SpaceFillRevit2026.DockablePane;

public class CompareFloorsEventHandler : IExternalEventHandler
{
    private DockablePane _control;
    
    public CompareFloorsEventHandler(DockablePane control)
    {
        _control = control;
    }
    
    public void Execute(UIApplication app)
    {
        _control.ExecuteCompareFloors(app);
    }
    
    public string GetName()
    {
        return "Compare Floors Event";
    }
} 
