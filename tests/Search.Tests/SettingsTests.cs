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
      SettingsHelper.ResetSettingsToDefault();
      SettingsHelper.CultureInfo = null;
    }

    [Fact]
    public void HistoryRoundTripsThroughTheSavedSettingsAndDropsEmptyEntries()
    {
      SettingsHelper.SearchHistory = new List<string> { "apple", "", "pear" };
      Assert.Equal("apple|S||S|pear", SearchSettings.Default.SearchHistory);

      SearchSettings.Default.Reload();

      Assert.Equal(new[] { "apple", "pear" }, SettingsHelper.SearchHistory);
    }

    [Fact]
    public void WatermarkTimeoutIsChosenByCultureUntilOneIsSet()
    {
      SettingsHelper.CultureInfo = new CultureInfo("ja-JP");
      Assert.Equal(1200, SettingsHelper.WatermarkTimeout());

      SettingsHelper.WatermarkTimeout(0);
      SettingsHelper.CultureInfo = new CultureInfo("de-DE");
      Assert.Equal(800, SettingsHelper.WatermarkTimeout());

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
      Assert.Equal(0, SearchSettings.Default.WatermarkTimeout);
      Assert.True(SettingsHelper.IsWriteAnywhereAnimated());
    }
  }
}
