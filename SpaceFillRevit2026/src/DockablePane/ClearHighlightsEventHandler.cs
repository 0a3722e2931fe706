/*
 * Adapts the dock pane to Revit's external event mechanism: when the paired ExternalEvent is
 * raised, Revit calls Execute in API context and the call is passed to the pane's clear-highlights
 * routine.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using System.IO.Packaging;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SpaceFillRevit2026.DockablePane;

public class ClearHighlightsEventHandler : IExternalEventHandler
{
    private DockablePane _control;
    
    public ClearHighlightsEventHandler(DockablePane control)
    {
        _control = control;
    }
    
    public void Execute(UIApplication app)
    {
        _control.ExecuteClearHighlights(app);
    }
    
    public string GetName()
    {
        return "Clear Highlights Event";
    }
} 
