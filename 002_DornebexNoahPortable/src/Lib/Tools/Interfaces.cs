namespace Dornebex.Noah.Lib.Tools
{
    /// <summary>
    /// A list item that the user can select.
    /// </summary>
    public interface ISelectable
    {
    }

    /// <summary>
    /// A tree node that knows its parent node.
    /// </summary>
    public interface IParent
    {
        IParent Parent { get; }
    }
}
