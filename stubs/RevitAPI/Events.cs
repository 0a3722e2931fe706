// Stand-in for Revit's API (Autodesk.Revit.DB.Events): Revit can't be had here. Only the members the
// add-in calls, as plain holders a test can build.
namespace Autodesk.Revit.DB.Events;

public enum UndoOperation
{
    NoOperation,
    TransactionUndone,
    TransactionRedone,
}

/// <summary>What a committed, undone or redone transaction changed in a document.</summary>
public class DocumentChangedEventArgs : EventArgs
{
    private readonly Document document;
    private readonly ICollection<ElementId> added, modified, deleted;

    public DocumentChangedEventArgs(Document document, UndoOperation operation,
        ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted)
    {
        this.document = document;
        Operation = operation;
        this.added = added;
        this.modified = modified;
        this.deleted = deleted;
    }

    public UndoOperation Operation { get; }

    public Document GetDocument() => document;
    public ICollection<ElementId> GetAddedElementIds() => added;
    public ICollection<ElementId> GetModifiedElementIds() => modified;
    public ICollection<ElementId> GetDeletedElementIds() => deleted;
}
