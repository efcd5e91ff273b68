/*
 * Checks the history provider. Keywords saved through UpdateHistoryWithLatestKeyword go to
 * SettingsHelper.SearchHistory newest first. A search returns the saved words that match, newest
 * first, with case-only duplicates given once. OnCompleted, RunSearch and Titles are internal
 * static so FavoritesProviderTests can use them too. All tests share the settings, hence the
 * "Settings" collection.
 */
using System;
using System.Linq;
using System.Threading;
using Search.Provider;
using Search.Provider.History;
using Search.Provider.Model;
using Search.Settings;
using Xunit;

namespace Search.Tests
{
  [Collection("Settings")]
  public class HistoryProviderTests
  {
    /// <summary>
    /// The recent-searches type the history provider accepts.
    /// </summary>
    private const SearchTypes History = SearchTypes.History | SearchTypes.Local;

    public HistoryProviderTests()
    {
      // Set rather than reset: under Mono a reset after SettingsTests' Reload keeps the old value.
      SettingsHelper.SearchHistory = null;
    }

    /// <summary>
    /// The handler is attached before any search starts, so an early completion is not missed. The
    /// returned function fails the test if nothing arrives within 10 seconds.
    /// </summary>
    internal static Func<ProviderSearchEventArgs> OnCompleted(ISearchProvider provider)
    {
      ProviderSearchEventArgs args = null;
      var done = new ManualResetEventSlim();
      provider.SearchCompleted += (s, e) => { args = e; done.Set(); };
      return () => { Assert.True(done.Wait(10000)); return args; };
    }

    internal static ProviderSearchEventArgs RunSearch(ISearchProvider provider, SearchTypes type, string keyword, int maxResults = 10)
    {
      var completed = OnCompleted(provider);
      // The keyword doubles as the task id, so Titles can read results back by keyword.
      provider.StartSearchAsync(type, keyword, maxResults, keyword);
      return completed();
    }

    internal static string[] Titles(ISearchProvider provider, object taskId)
    {
      return Enumerable.Range(0, provider.GetItemCount(taskId)).Select(i => provider.GetResult(taskId, i).Title).ToArray();
    }

    private static HistorySearchProvider Searched(params string[] words)
    {
      var provider = (HistorySearchProvider)new SearchProviderManager().GetProvider(typeof(HistorySearchProvider));
      foreach (string word in words)
      {
        // The keyword must be set before UpdateHistoryWithLatestKeyword, which saves it.
        provider.LastSearchKeyword = word;
        provider.UpdateHistoryWithLatestKeyword();
      }
      return provider;
    }

    [Fact]
    public void RecentWordsMatchingTheKeywordComeNewestFirstAndOnceAcrossCase()
    {
      // "apple pie" is newer than "Apple pie" and stands for both. "banana" has no "ap", so the
      // result is apricot, then apple pie.
      var provider = Searched("Apple pie", "banana", "apple pie", "apricot");

      var args = RunSearch(provider, History, "ap");

      Assert.Equal(SearchResultsErrorStatus.None, args.ErrorStatus);
      Assert.Equal(new[] { "apricot", "apple pie" }, Titles(provider, "ap"));
    }

    [Fact]
    public void HistoryIsKeptInTheSettingsAndReadBackByANewProvider()
    {
      Searched("pear", "plum");
      Assert.Equal(new[] { "plum", "pear" }, SettingsHelper.SearchHistory);

      // A new provider, so the words can only come from the saved settings.
      var provider = new HistorySearchProvider();
      RunSearch(provider, History, "p");

      Assert.Equal(new[] { "plum", "pear" }, Titles(provider, "p"));
    }

    [Fact]
    public void ClearEmptiesTheListAndTheSettings()
    {
      var provider = Searched("pear");

      provider.Clear();
      RunSearch(provider, History, "pear");

      Assert.Empty(Titles(provider, "pear"));
      // Clear empties the saved settings as well as the provider's list.
      Assert.Empty(SettingsHelper.SearchHistory);
    }

    [Fact]
    public void CancelledSearchReportsCanceledAndHoldsNoResults()
    {
      Searched("pear");
      var provider = new HistorySearchProvider();
      var completed = OnCompleted(provider);

      // The worker first reads the history from the synchronized settings, so it waits here.
      lock (SearchSettings.Default)
      {
        provider.StartSearchAsync(History, "pear", 10, 1);
        // Cancelled while the worker is still blocked, so the cancel always lands before it gets
        // past the settings.
        provider.CancelSearch(1);
      }

      Assert.Equal(SearchResultsErrorStatus.Canceled, completed().ErrorStatus);
      Assert.Equal(0, provider.GetItemCount(1));
      // Nothing was kept, and an index past the end gives null rather than throwing.
      Assert.Null(provider.GetResult(1, 0));
    }

    [Theory]
    [InlineData(SearchTypes.Web | SearchTypes.History)]
    [InlineData(SearchTypes.Local | SearchTypes.Documents)]
    public void UnsupportedSearchTypeReportsBadSearchTypesAtOnce(SearchTypes type)
    {
      var provider = new HistorySearchProvider();
      ProviderSearchEventArgs args = null;
      provider.SearchCompleted += (s, e) => args = e;

      provider.StartSearchAsync(type, "pear", 10, 1);

      // Reported before the call returns, and the task is not counted as a completed search.
      Assert.Equal(SearchResultsErrorStatus.BadSearchTypes, args.ErrorStatus);
      Assert.False(provider.HasSearchCompleted(1));
    }
  }
}
