/*
 * Checks that the favorites provider reads bookmarks from the browser set as the user's default
 * http handler. Chrome's bookmarks come from a JSON Bookmarks file and Firefox's from
 * places.sqlite, both written under a temporary root. The constructor points XDG_CONFIG_HOME and
 * XDG_DATA_HOME at that root and records the state of the UserChoice registry key. Dispose
 * restores both: it deletes the topmost key level the tests had to create, or else puts back the
 * earlier ProgId. DefaultBrowser writes the ProgId before the provider is obtained, and searches
 * go through HistoryProviderTests' RunSearch and Titles.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Microsoft.Win32;
using Search.Provider;
using Search.Provider.Favorites;
using Search.Provider.Model;
using Xunit;
using static Search.Tests.HistoryProviderTests;

namespace Search.Tests
{
  // Mono reads XDG_CONFIG_HOME and XDG_DATA_HOME (ApplicationData, LocalApplicationData) at each
  // call, and they move the settings file too, so these tests share the settings' collection.
  [Collection("Settings")]
  public class FavoritesProviderTests : IDisposable
  {
    /// <summary>
    /// Registry key of the per-user http handler choice; its ProgId value selects the browser whose
    /// bookmarks are read.
    /// </summary>
    private const string UserChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";
    /// <summary>
    /// Random folder whose config and data subfolders stand in for ApplicationData and
    /// LocalApplicationData through the XDG variables.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Earlier values, null when unset, restored in Dispose; setting an environment variable to
    /// null removes it.
    /// </summary>
    private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string _dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    /// <summary>
    /// Shortest prefix of UserChoice that was missing when the test began; null when the whole key
    /// already existed.
    /// </summary>
    private readonly string _createdKey;
    private readonly object _progId;

    public FavoritesProviderTests()
    {
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
      string path = null;
      // Walks the key one level at a time ("Software", then "Software\Microsoft", and so on). It
      // stops at the first missing level, since that level and everything under it will be created
      // by the test.
      foreach (string part in UserChoice.Split('\\'))
      {
        path = path == null ? part : path + "\\" + part;
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
        {
          if (key == null)
          {
            _createdKey = path;
            return;
          }
          // Overwritten at each level, so when every level exists this ends as UserChoice's own
          // ProgId, or null if it had none.
          _progId = key.GetValue("ProgId");
        }
      }
    }

    public void Dispose()
    {
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
      if (_createdKey != null)
      {
        // Removes the whole branch the test created; false keeps it from throwing if the branch is
        // already gone.
        Registry.CurrentUser.DeleteSubKeyTree(_createdKey, false);
      }
      else
      {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UserChoice))
        {
          // If there was no ProgId before, the one the test wrote is removed; otherwise the old
          // value is written back.
          if (_progId == null) key.DeleteValue("ProgId", false); else key.SetValue("ProgId", _progId);
        }
      }
      Directory.Delete(_root, true);
    }

    private static ISearchProvider DefaultBrowser(string progId)
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UserChoice))
      {
        key.SetValue("ProgId", progId);
      }
      // The ProgId is in place before the provider is obtained and searched.
      return new SearchProviderManager().GetProvider(typeof(FavoritesSearchProvider));
    }

    private void WriteChromeBookmarks()
    {
      // Chrome's default profile under the data folder, which serves as LocalApplicationData.
      string dir = Path.Combine(_root, "data", "Google", "Chrome", "User Data", "Default");
      Directory.CreateDirectory(dir);
      // Three titles contain "Mono": one at the top of the bookmark bar, one two folders deep, and
      // one under "other". "Weather" does not match.
      File.WriteAllText(Path.Combine(dir, "Bookmarks"), @"{""roots"": {
        ""bookmark_bar"": {""children"": [{""name"": ""Mono news"", ""url"": ""http://news.example/""},
          {""name"": ""Dev"", ""children"": [{""name"": ""Weather"", ""url"": ""http://weather.example/""},
            {""name"": ""Deep"", ""children"": [{""name"": ""Mono docs"", ""url"": ""http://docs.example/""}]}]}]},
        ""other"": {""children"": [{""name"": ""Mono shop"", ""url"": ""http://shop.example/""}]}}}");
    }

    [Fact]
    public void ChromeBookmarksInNestedFoldersAreSearchedByTitle()
    {
      WriteChromeBookmarks();
      var provider = DefaultBrowser("ChromeHTML");

      Assert.Equal(SearchResultsErrorStatus.None, RunSearch(provider, CommonSearchTypes.WebFavorites, "mono").ErrorStatus);

      // Lower-case "mono" finds "Mono" titles. Results follow the file's order: the bar's top
      // item, then the nested one, then "other".
      Assert.Equal(new[] { "Mono news", "Mono docs", "Mono shop" }, Titles(provider, "mono"));
      // Index 1 is "Mono docs", the bookmark two folders down.
      Assert.Equal("http://docs.example/", provider.GetResult("mono", 1).Link);
    }

    [Fact]
    public void MaxResultsCapsTheList()
    {
      WriteChromeBookmarks();
      var provider = DefaultBrowser("ChromeHTML");

      // With at most 2 results, the third match in file order, "Mono shop", is left out.
      RunSearch(provider, CommonSearchTypes.WebFavorites, "mono", 2);

      Assert.Equal(new[] { "Mono news", "Mono docs" }, Titles(provider, "mono"));
    }

    [Fact]
    public void FirefoxPlacesAreSearchedByTitleForWebLinksOnly()
    {
      // A Firefox profile folder under the config folder, which serves as ApplicationData.
      string profile = Path.Combine(_root, "config", @"Mozilla\Firefox\Profiles", "test.default");
      Directory.CreateDirectory(profile);
      using (var con = new SQLiteConnection("Data Source=" + Path.Combine(profile, "places.sqlite")))
      {
        con.Open();
        using (SQLiteCommand cmd = con.CreateCommand())
        {
          // Only the two tables and columns the bookmark lookup reads.
          cmd.CommandText = "CREATE TABLE moz_places (id INTEGER PRIMARY KEY, url TEXT);"
            + "CREATE TABLE moz_bookmarks (id INTEGER PRIMARY KEY, fk INTEGER, title TEXT);";
          cmd.ExecuteNonQuery();
          cmd.CommandText = "INSERT INTO moz_places VALUES (@id, @url); INSERT INTO moz_bookmarks (fk, title) VALUES (@id, @title);";
          // An https link, a "place:" query entry and a title that does not match.
          foreach (var row in new[] { new[] { "https://mono.example/", "Mono site" }, new[] { "place:sort=8", "Mono recent" }, new[] { "http://other.example/", "Other" } })
          {
            cmd.Parameters.Clear();
            // The title length (9, 11, 5) gives each row a distinct id that links the bookmark's
            // fk to its place.
            cmd.Parameters.AddWithValue("@id", row[1].Length);
            cmd.Parameters.AddWithValue("@url", row[0]);
            cmd.Parameters.AddWithValue("@title", row[1]);
            cmd.ExecuteNonQuery();
          }
        }
      }
      var provider = DefaultBrowser("FirefoxURL");

      RunSearch(provider, CommonSearchTypes.WebFavorites, "mono");

      // "Mono recent" matches by title but its URL is a place: query, so only the https bookmark
      // comes back.
      Assert.Equal(new[] { "Mono site" }, Titles(provider, "mono"));
      Assert.Equal("https://mono.example/", provider.GetResult("mono", 0).Link);
    }
  }
}
