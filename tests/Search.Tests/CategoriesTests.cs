/*
 * Checks how the category configuration loads through ConfigurationManager.UIConfiguration in
 * three cases: the shipped file, a hand-written categoryinfo.xml with bad entries, and no file at
 * all. Each test points the process's current directory at the folder to read from. Dispose puts
 * the old directory back and deletes the temporary folder. Load builds a fresh manager for one
 * culture, and that culture picks which title each category gets.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Search.Configuration;
using Search.Configuration.Model;
using Search.Provider.Model;
using Xunit;

namespace Search.Tests
{
  /// <summary>
  /// Environment.CurrentDirectory is process-wide, so these tests run in the same collection as the
  /// other tests that change it rather than alongside them.
  /// </summary>
  [Collection("WorkingDirectory")]
  public class CategoriesTests : IDisposable
  {
    private readonly string _previousDirectory = Environment.CurrentDirectory;
    /// <summary>
    /// A new GUID-named folder per test instance, so one test's categoryinfo.xml is never seen by
    /// another.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "categories-" + Guid.NewGuid().ToString("N"));

    public CategoriesTests()
    {
      Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
      // The directory is moved back before the delete, because the temporary folder is usually
      // still the current directory at this point.
      Environment.CurrentDirectory = _previousDirectory;
      Directory.Delete(_folder, true);
    }

    private static Categories Load(string cultureName)
    {
      var configuration = new ConfigurationManager { CultureInfo = new CultureInfo(cultureName) };
      return configuration.UIConfiguration;
    }

    [Fact]
    public void ShippedFileLoadsEveryCategory()
    {
      // The other tests show the file is looked up in the current directory, so this points at the
      // test assembly's folder where the shipped file sits.
      Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

      var categories = Load("en-US").CategoryDisplayInformation;

      Assert.Equal(new[] { "Recent searches", "Documents", "Pictures", "Music", "Videos", "Folders", "Favorites" }, categories.Select(c => c.Title));
      // Index 0 is "Recent searches" and index 6 is "Favorites", by the order asserted above.
      Assert.Equal(SearchTypes.History | SearchTypes.Local, categories[0].SearchTypes);
      Assert.Equal(SearchTypes.Favorites | SearchTypes.Web, categories[6].SearchTypes);
      Assert.All(categories, c => Assert.NotEqual(DisplaySize.Unknown, c.DisplaySize));
    }

    [Fact]
    public void InvalidCategoriesAreSkippedAndTitlesFallBackToEnglish()
    {
      // The first category has no title and the second an unknown style, and by the asserts both
      // are skipped. The third keeps its lower-case "music" style, while the unknown size, the
      // non-numeric MaxItems and the unknown "Nowhere" type give Medium, 100 and no flag.
      File.WriteAllText(Path.Combine(_folder, "categoryinfo.xml"),
        "<Categories>" +
        "<Category><DisplayStyle>Text</DisplayStyle></Category>" +
        "<Category><Title><en-US>Bad style</en-US></Title><DisplayStyle>Sparkly</DisplayStyle></Category>" +
        "<Category><Title><de-DE>Musik</de-DE><en-US>Music</en-US></Title><DisplayStyle>music</DisplayStyle><DisplaySize>Huge</DisplaySize>" +
        "<MaxItems>many</MaxItems><SearchTypes><SearchType>Music</SearchType><SearchType>Nowhere</SearchType><SearchType>Local</SearchType></SearchTypes></Category>" +
        "</Categories>");
      Environment.CurrentDirectory = _folder;

      // The file has no fr-FR title, so the en-US one is used.
      var english = Load("fr-FR").CategoryDisplayInformation.Single();
      Assert.Equal("Music", english.Title);
      Assert.Equal(DisplayStyle.Music, english.DisplayStyle);
      Assert.Equal(DisplaySize.Medium, english.DisplaySize);
      Assert.Equal(100, english.MaxItems);
      Assert.Equal(SearchTypes.Music | SearchTypes.Local, english.SearchTypes);

      // A culture listed in the file gets its own title.
      Assert.Equal("Musik", Load("de-DE").CategoryDisplayInformation.Single().Title);
    }

    [Fact]
    public void TheInvariantCultureLoadsATitleGivenByLanguageOnly()
    {
      File.WriteAllText(Path.Combine(_folder, "categoryinfo.xml"),
        "<Categories><Category><Title><en>Music</en></Title><DisplayStyle>Music</DisplayStyle></Category></Categories>");
      Environment.CurrentDirectory = _folder;

      // "" is the invariant culture; its title is found under the bare language tag "en".
      Assert.Equal("Music", Load("").CategoryDisplayInformation.Single().Title);
    }

    [Fact]
    public void MissingFileGivesTheFallbackCategory()
    {
      // The folder is empty, so no categoryinfo.xml is found and a single Mock category with Start
      // and Local takes its place.
      Environment.CurrentDirectory = _folder;

      var fallback = Load("en-US").CategoryDisplayInformation.Single();

      Assert.Equal(DisplayStyle.Mock, fallback.DisplayStyle);
      Assert.Equal(SearchTypes.Start | SearchTypes.Local, fallback.SearchTypes);
    }
  }
}
