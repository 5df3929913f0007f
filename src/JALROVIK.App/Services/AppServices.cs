/*
 * Bundles one instance each of the navigation, session, backend, cloud and multiplayer services,
 * so views can share them.
 */
namespace JALROVIK.App.Services;

public sealed class AppServices
{
    public NavigationService Navigation { get; } = new();
    public SessionState Session { get; } = new();
    public BackendHostClient Backend { get; } = new();
    public CloudService Cloud { get; } = new();
    public MultiplayerService Multiplayer { get; } = new();
}
