// Stand-in for Revit's API (Autodesk.Revit.Attributes): Revit can't be had here. Only the members
// the add-in uses.
namespace Autodesk.Revit.Attributes;

public enum TransactionMode
{
    Manual,
}

/// <summary>How Revit runs a command: here, only read back by whoever inspects the command.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class TransactionAttribute : Attribute
{
    public TransactionAttribute(TransactionMode mode)
    {
        Mode = mode;
    }

    public TransactionMode Mode { get; }
}
