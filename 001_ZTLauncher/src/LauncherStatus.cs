/*
 * Names the states whose values the MainWindow Status setter turns into action-button text and
 * loading-spinner visibility.
 */
namespace ZTLauncher;

internal enum LauncherStatus
{
    ready,
    failed,
    downloadingGame,
    extractingGame,
    downloadingUpdate,
    gameUpdateRequired,
    gameDownloading,
    gameExtracting,
    launcherUpdateRequired,
    launcherDownloading,
    launcherUpdate,
    updaterUpdateRequired,
    updaterDownloading,
    updaterExtracting,
}
