/*
 * Checks SettingsHelper over the stored SearchSettings: how the history list is packed into one
 * string, the watermark timeout chosen by culture, the reset to defaults, and recovery from a
 * corrupt user.config. The constructor clears CultureInfo so each test sets the culture it relies
 * on. The tests share the "Settings" collection with the other tests that touch these settings.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using Search.Settings;
using Xunit;

namespace Search.Tests
{
  [Collection("Settings")]
  public class SettingsTests
  {
    public SettingsTests()
    {
      SettingsHelper.CultureInfo = null;
    }

    [Fact]
    public void HistoryRoundTripsThroughTheSavedSettingsAndDropsEmptyEntries()
    {
      SettingsHelper.SearchHistory = new List<string> { "apple", "", "pear" };
      // Entries are joined by "|S|", so the empty one leaves two separators side by side.
      Assert.Equal("apple|S||S|pear", SearchSettings.Default.SearchHistory);

      // After a reload from the store, the empty entry is dropped when the string is split.
      SearchSettings.Default.Reload();

      Assert.Equal(new[] { "apple", "pear" }, SettingsHelper.SearchHistory);
    }

    [Fact]
    public void WatermarkTimeoutIsChosenByCultureUntilOneIsSet()
    {
      // 0 means no timeout is set, so the culture decides: 1200 for ja-JP and 800 for de-DE.
      SettingsHelper.WatermarkTimeout(0);
      SettingsHelper.CultureInfo = new CultureInfo("ja-JP");
      Assert.Equal(1200, SettingsHelper.WatermarkTimeout());

      SettingsHelper.WatermarkTimeout(0);
      SettingsHelper.CultureInfo = new CultureInfo("de-DE");
      Assert.Equal(800, SettingsHelper.WatermarkTimeout());

      // A timeout that has been set wins over the culture.
      SettingsHelper.WatermarkTimeout(1500);
      SettingsHelper.CultureInfo = new CultureInfo("ja-JP");
      Assert.Equal(1500, SettingsHelper.WatermarkTimeout());
    }

    [Fact]
    public void ResetToDefaultsClearsHistoryTimeoutAndAnimation()
    {
      SettingsHelper.SearchHistory = new List<string> { "apple" };
      SettingsHelper.WatermarkTimeout(1500);
      SettingsHelper.WriteAnywhereAnimated(false);

      SettingsHelper.ResetSettingsToDefault();

      Assert.Empty(SettingsHelper.SearchHistory);
      // The reset stores 0, which leaves the timeout to the culture again.
      Assert.Equal(0, SearchSettings.Default.WatermarkTimeout);
      Assert.True(SettingsHelper.IsWriteAnywhereAnimated());
    }

    [Fact]
    public void CorruptSettingsFileIsDeletedAndSettingsWorkAgain()
    {
      SettingsHelper.SearchHistory = new List<string> { "apple" };
      string path = UserConfigPath();
      // The file on disk is broken, and an unsaved value sits in memory.
      File.WriteAllText(path, "<configuration><userSettings><broken");
      SearchSettings.Default.SearchHistory = "unsaved";

      // The inner error carries the file's path.
      var error = new ConfigurationErrorsException("corrupt", new ConfigurationErrorsException("bad", path, 1));

      // Returns true for this error, and afterwards the history is empty and new values save and
      // reload again.
      Assert.True(SettingsHelper.HandleCorruptSettings(error));
      Assert.Empty(SettingsHelper.SearchHistory);
      SettingsHelper.SearchHistory = new List<string> { "pear" };
      SearchSettings.Default.Reload();
      Assert.Equal(new[] { "pear" }, SettingsHelper.SearchHistory);
      // Any exception that is not a configuration error gives false.
      Assert.False(SettingsHelper.HandleCorruptSettings(new IOException("not a settings error")));
    }

    /// <summary>
    /// Finds the newest user.config under LocalApplicationData whose text names SearchSettings'
    /// type, so that is the file the test corrupts.
    /// </summary>
    private static string UserConfigPath()
    {
      string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
      string newest = null;
      foreach (string file in Directory.GetFiles(root, "user.config", SearchOption.AllDirectories))
      {
        if (File.ReadAllText(file).Contains(typeof(SearchSettings).FullName) && (newest == null || File.GetLastWriteTimeUtc(file) > File.GetLastWriteTimeUtc(newest)))
        {
          newest = file;
        }
      }

      return newest;
    }
  }
}
