/*
 * Checks that the provider manager finds the three providers and that the file provider refuses
 * search types it does not serve.
 */
using System.Linq;
using Search.Provider;
using Search.Provider.Files;
using Search.Provider.Model;
using Xunit;

namespace Search.Tests
{
  // The index query needs OLE DB, which Mono lacks, so no test here starts a supported search.
  public class FilesProviderTests
  {
    [Fact]
    public void ProvidersLoadFromTheProgramFolderAndFilesRejectsOtherSearchTypes()
    {
      var manager = new SearchProviderManager();
      // Ids are sorted, so the order in which providers are found does not matter.
      Assert.Equal(
        new[] { "Search.Provider.Favorites", "Search.Provider.Files", "Search.Provider.History" },
        manager.AvailableProviders.Select(p => p.Id).OrderBy(id => id));
      var provider = manager.GetProvider(typeof(FileSearchProvider));
      ProviderSearchEventArgs args = null;
      provider.SearchCompleted += (s, e) => args = e;

      // The args are read right after the call, so the refusal must be raised before
      // StartSearchAsync returns.
      provider.StartSearchAsync(SearchTypes.Web | SearchTypes.Documents, "report", 10, 1);
      Assert.Equal(SearchResultsErrorStatus.BadSearchTypes, args.ErrorStatus);
      // Cleared so the second assert cannot pass on the first call's args.
      args = null;
      provider.StartSearchAsync(SearchTypes.Local | SearchTypes.History, "report", 10, 2);
      Assert.Equal(SearchResultsErrorStatus.BadSearchTypes, args.ErrorStatus);
    }
  }
}
