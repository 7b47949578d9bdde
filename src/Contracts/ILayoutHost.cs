namespace Contracts
{
    /// <summary>Marks a panel that lays out its own sections (the editor panel).</summary>
    public interface ILayoutHost
    {
    }
}
