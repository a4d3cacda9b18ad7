// Stand-in for Amazon Cognito Sync's SyncManager namespace (Amazon.CognitoSync.SyncManager): empty, only so the game's import compiles.
namespace Amazon.CognitoSync.SyncManager
{
    internal static class NamespaceMarker { }
}
