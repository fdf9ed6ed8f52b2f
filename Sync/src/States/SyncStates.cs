/*
 * Phases a sync can be in; Idle means none is running.
 */
namespace Sync.States
{
    public enum SyncStates
    {
        Idle,
        SyncFolders,
        SyncItems
    }
}
