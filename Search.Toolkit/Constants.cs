namespace Search.Toolkit
{
  public static class Constants
  {
    /// <summary>
    /// Search's registry key
    /// </summary>
    public const string SearchRegKey = @"Software\DrameVex\Search";

    /// <summary>
    /// Search's web serach url.
    /// </summary>
    public const string WebSearchUrl = "http://www.bing.com/search";
  }
}
