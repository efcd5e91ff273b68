/*
 * Runs the search engine end to end through its ink recognition and the recent-searches provider.
 * Each test starts from default settings with an empty ink cache and history. Search attaches a
 * handler before SearchAsync and waits for the completion carrying its task id. SearchAndKeep then
 * cancels that task and clears the cache, which writes the keyword into the history. A task id
 * stays taken from its search until it is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Search.Provider.Model;
using Search.Settings;
using Search.Toolkit.BaseClasses;
using Xunit;

namespace Search.Tests
{
  [Collection("Settings")]
  public class SearchEngineTests
  {
    private const SearchTypes RecentSearches = SearchTypes.History | SearchTypes.Local;
    private readonly SearchEngine _engine = new SearchEngine { ServiceLocator = ServiceLocator.Instance, InputLanguage = new CultureInfo("en-US") };

    public SearchEngineTests()
    {
      // Settings are reset first, so the history cleared below starts from the defaults.
      SettingsHelper.ResetSettingsToDefault();
      _engine.ClearCache();
      _engine.ClearHistory();
    }

    /// <summary>
    /// Starts the search and waits for the engine's SearchCompleted of its task id.
    /// </summary>
    private GetSearchResultsEventArgs Search(SearchTypes type, string keyword, object taskId)
    {
      var completed = new TaskCompletionSource<GetSearchResultsEventArgs>();
      EventHandler<GetSearchResultsEventArgs> handler = (sender, e) =>
      {
        // Completions of other task ids are ignored.
        if (Equals(e.TaskId, taskId))
        {
          completed.TrySetResult(e);
        }
      };
      _engine.SearchCompleted += handler;
      _engine.SearchAsync(type, keyword, 10, taskId);
      Assert.True(completed.Task.Wait(5000), "no SearchCompleted");
      _engine.SearchCompleted -= handler;
      return completed.Task.Result;
    }

    /// <summary>
    /// Searches the word and ends the line, which keeps the word in the history.
    /// </summary>
    private void SearchAndKeep(string keyword, int taskId)
    {
      Search(RecentSearches, keyword, taskId);
      // Cancelling frees the task id. ClearCache then ends the line, which is what puts the word
      // into the history.
      _engine.SearchAsyncCancel(taskId);
      _engine.ClearCache();
    }

    [Fact]
    public async Task AWrittenWordComesBackAndClearCacheEndsTheLineIntoTheHistory()
    {
      // The zigzag was taught to the English recognizer as "cat".
      var keywords = await _engine.GetKeywordAsync(Ink.Batch(Ink.Zigzag));
      Assert.Equal("cat", keywords[0]);
      Search(RecentSearches, keywords[0], 1);

      _engine.ClearCache();

      Assert.Empty(_engine.InkManagerCache.GetStrokes());
      // The keyword reaches the history only once ClearCache ends the line, and the cache is
      // emptied.
      Assert.Equal(new[] { "cat" }, SettingsHelper.SearchHistory);
    }

    [Fact]
    public async Task TheInputLanguagePicksTheRecognizer()
    {
      _engine.InputLanguage = new CultureInfo("de-DE");
      // The German recognizer was taught only "Katze", so it is the one candidate.
      Assert.Equal(new[] { "Katze" }, await _engine.GetKeywordAsync(Ink.Batch(Ink.Zigzag)));
    }

    [Fact]
    public void RecentSearchesFindAKeptWordByItsPrefix()
    {
      SearchAndKeep("apple", 1);
      SearchAndKeep("pear", 2);

      // "app" matches "apple" but not "pear"; id 3 has not been used yet.
      var found = Search(RecentSearches, "app", 3);

      Assert.Equal(3, found.TaskId);
      Assert.Equal(SearchResultsErrorStatus.None, found.Results.ErrorStatus);
      Assert.Equal(new[] { "apple" }, found.Results.ConvertAll(r => r.Title));
    }

    [Fact]
    public void ATaskIdIsRefusedWhileInUseAndFreedByCancel()
    {
      Assert.NotNull(Search(RecentSearches, "a", 5).Results);

      // Id 5 is still taken, since it was never cancelled, so the refusal comes back through
      // SearchCompleted.
      var again = Search(RecentSearches, "a", 5);
      Assert.Equal(SearchResultsErrorStatus.BadTaskId, again.Results.ErrorStatus);

      _engine.SearchAsyncCancel(5);
      Assert.Equal(SearchResultsErrorStatus.None, Search(RecentSearches, "a", 5).Results.ErrorStatus);
    }

    [Fact]
    public void ASearchThatCannotStartReturnsNull()
    {
      var unsupported = Search(CommonSearchTypes.MicrosoftStoreApps, "a", 6);
      Assert.Equal(SearchResultsErrorStatus.BadSearchTypes, unsupported.Results.ErrorStatus);
      // A search refused at the start returns null, as does one with a null task id.
      Assert.Null(_engine.SearchAsync(CommonSearchTypes.MicrosoftStoreApps, "a", 10, 7));

      Assert.Null(_engine.SearchAsync(RecentSearches, "a", 10, null));
    }
  }
}
