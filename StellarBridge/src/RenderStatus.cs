/// <summary>
/// Render progress states, numbered implicitly from Initializing at 0 to Cancelled at 7.
/// </summary>
public enum RenderStatus
{
    Initializing = 0,
    Progress,
    Interactive,
    Intermediate,
    TileComplete,
    EntryComplete,
    Complete,
    Cancelled
}
