/*
 * Unit tests for the search toolkit: keyword splitting and start-of-word matching, a result's
 * executability, resource lookup, and file logging. The logging test swaps the shared
 * LogHelper.Instance and restores it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using Search.Provider.Model;
using Search.Toolkit;
using Search.Toolkit.Logger;
using Xunit;

namespace Search.Tests
{
  public class ToolkitTests
  {
    [Fact]
    public void KeywordsMatchTheStartsOfWordsAndAllMustMatch()
    {
      // Lower-case "pho" must still match "Photos", so matching is expected to ignore case.
      var keywords = "pho HOL".DivideStringIntoEscapedWords().ToList();

      Assert.True(SearchUtilities.SearchKeywordMatchesEscapedWords("Holiday-Photos 2012", keywords));
      // Only "HOL" finds a word start here, and every keyword must match, so this fails.
      Assert.False("Holiday".SearchKeywordMatchesEscapedWords(keywords));
      // "photos" occurs inside "Ephotos" but not at the start of a word.
      Assert.False("Ephotos Holiday".SearchKeywordMatchesEscapedWords(new[] { "photos" }));
      // The unbalanced parenthesis must be taken literally when matching.
      Assert.True("f(x) notes".SearchKeywordMatchesEscapedWords(new[] { "f(x" }));
    }

    [Fact]
    public void CjkIdeographsAreSeparateWords()
    {
      // Each ideograph becomes its own word, while Latin runs stay whole.
      Assert.Equal(new[] { "ab", "中", "文", "x" }, "ab中文x".DivideStringIntoEscapedWords());
      Assert.True("東京タワー".SearchKeywordMatchesEscapedWords(new[] { "京" }));
      // Kana are not split per character, so "きょう" is not a word start.
      Assert.False("とうきょう".SearchKeywordMatchesEscapedWords(new[] { "きょう" }));
    }

    [Fact]
    public void NoKeywordsMatchEverythingButNullMatchesNothing()
    {
      Assert.True("anything".SearchKeywordMatchesEscapedWords(new string[0]));
      Assert.False("anything".SearchKeywordMatchesEscapedWords(null));
      // Empty input yields one empty word, not an empty sequence.
      Assert.Equal(new[] { string.Empty }, string.Empty.DivideStringIntoEscapedWords());
    }

    [Fact]
    public void ClearingTheLinkOfAResultWithAThumbnailMakesItNotExecutable()
    {
      var result = new SearchResult { Link = "report.txt", Thumbnail = new Thumbnail() };

      result.Link = null;

      Assert.False(result.CanExecute);
    }

    [Fact]
    public void ResourceStringsComeFromTheWindowsResourcesAndAMissingIdInBrackets()
    {
      ResourceHelper.SetNamespace("Search.Tests");

      Assert.Equal("Close", ResourceHelper.GetString("Close"));
      // A missing id comes back as the id wrapped in brackets.
      Assert.Equal("[NoSuchString]", ResourceHelper.GetString("NoSuchString"));
    }

    [Fact]
    public void LogHelperWritesMessagesAndNestedExceptionsToItsFile()
    {
      // A unique name keeps runs from sharing a log file.
      string name = "SearchTests-" + Guid.NewGuid().ToString("N");
      var logger = new TextFileLogger(name);
      ILogger previous = LogHelper.Instance;
      LogHelper.Instance = logger;
      try
      {
        LogHelper.Log("provider failed", Category.Warning);
        LogHelper.LogException("search", new InvalidOperationException("outer", new ArgumentException("inner")));
      }
      finally
      {
        LogHelper.Instance = previous;
      }

      string text, fileName = Path.Combine(Path.GetTempPath(), name + ".log");
      // ReadWrite sharing lets the file open even while the logger still holds it.
      using (var reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
      {
        text = reader.ReadToEnd();
      }

      Assert.Contains("[Warning] [Normal] provider failed", text);
      Assert.Contains("[Exception] [High] search" + Environment.NewLine + "outer" + Environment.NewLine + "inner", text);
      File.Delete(fileName);
    }
  }
}
