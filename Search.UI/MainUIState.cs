/*
 * States of the main search window, numbered explicitly from None at zero to Minimized at ten.
 */
namespace Search.UI
{
    public enum MainUIState
    {
        None = 0,
        ListeningOnly = 1,
        /// <summary>
        /// Within the transparent and visible groups, waiting for writing and active writing are
        /// separate states.
        /// </summary>
        TransparentAwaitingWriting = 2,
        TransparentUserActivelyWriting = 3,
        VisibleWithNoResultsAwaitingWriting = 4,
        VisibleWithNoResultsUserActivelyWriting = 5,
        VisibleAwaitingResults = 6,
        VisibleWithResultsAwaitingWriting = 7,
        VisibleWithResultsUserActivelyWriting = 8,
        VisibleWithResultsExploreMode = 9,
        Minimized = 10,
    }
}
