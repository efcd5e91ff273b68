/*
 * Searches the current user's browser bookmarks by title on a thread-pool thread and exposes the
 * matches by task id. StartSearchAsync checks the search type, records a per-task state object in
 * a dictionary and queues PerformSearch. PerformSearch reads the default browser's ProgId from the
 * registry, loads Firefox, Chrome or Windows Favorites bookmarks, filters them against the keyword
 * and raises SearchCompleted. Callers then poll HasSearchCompleted, GetItemCount and GetResult
 * with the same task id, all of which read that shared state. CancelSearch sets a flag the worker
 * checks between bookmarks, or drops the task's entry once the search has finished.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Security;
using System.Linq;
using System.Web.Script.Serialization;
using System.Threading;
using Microsoft.Win32;
using Search.Provider.Model;
using Search.Toolkit;
using Search.Toolkit.Logger;
using System.Diagnostics.CodeAnalysis;

namespace Search.Provider.Favorites
{
    public class FavoritesSearchProvider : ISearchProvider
    {
        public const string FavoritesProviderId = "Search.Provider.Favorites";

        /// <summary>
        /// Title and address pair produced by each of the three bookmark readers; only Title is
        /// matched against the keyword.
        /// </summary>
        private class Bookmark
        {
            public string Title { get; set; }
            public string Url { get; set; }
        }

        public string Id { get { return FavoritesProviderId; } }

        public event EventHandler<ProviderSearchEventArgs> SearchCompleted;

        public SearchTypes SupportedSearchTypes { get { return SearchTypes.Favorites | SearchTypes.Web; } }
        /// <summary>
        /// Null here means no language list is offered; searches run under whatever CultureInfo is
        /// set to.
        /// </summary>
        public IList<CultureInfo> SupportedLanguages { get { return null; } }

        /// <summary>
        /// The setter acts only when the culture differs, and then also switches the UI culture of
        /// the calling thread; PerformSearch copies the stored value onto each worker thread.
        /// </summary>
        public CultureInfo CultureInfo { get { return _cultureInfo; } set { if (!_cultureInfo.Equals(value)) { _cultureInfo = value; Thread.CurrentThread.CurrentUICulture = _cultureInfo; } } }

        /// <summary>
        /// An unknown task id reports false, the same answer as a search still running.
        /// </summary>
        public bool HasSearchCompleted(object taskId)
        {
            FavoritesSearchInternalInfo info = GetSearchInfoForTask(taskId);
            return (info != null) ? !info.SearchRunning : false;
        }

        /// <summary>
        /// Gives 0 for an unknown task, for a task whose worker has not yet created Results, and
        /// for a cancelled task, whose Results is set to null; while the search runs the count can
        /// still grow.
        /// </summary>
        public int GetItemCount(object taskId)
        {
            FavoritesSearchInternalInfo info = GetSearchInfoForTask(taskId);
            List<SearchResult> results = (info != null) ? info.Results : null;
            return (results != null) ? results.Count : 0;
        }

        /// <summary>
        /// An index at or past the current count gives null instead of throwing.
        /// </summary>
        public SearchResult GetResult(object taskId, int itemIndex)
        {
            FavoritesSearchInternalInfo info = GetSearchInfoForTask(taskId);
            List<SearchResult> results = (info != null) ? info.Results : null;
            return (results == null || results.Count <= itemIndex) ? null : results[itemIndex];
        }

        /// <summary>
        /// Nothing is cached, because every search reads the bookmark sources afresh.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// The search type must share a bit with the supported types inside both masks; otherwise
        /// completion is raised at once, on the caller's thread, with BadSearchTypes and nothing
        /// is tracked.
        /// </summary>
        public void StartSearchAsync(SearchTypes searchType, string keyword, int maxResults, object taskId)
        {
            // This provider does not support the given SearchTypes we fail
            if ((SupportedSearchTypes & CommonSearchTypes.SearchInformationMask & searchType) == 0 || (SupportedSearchTypes & CommonSearchTypes.SearchLocationMask & searchType) == 0)
            {
                this.OnSearchCompleted(new ProviderSearchEventArgs { ErrorStatus = SearchResultsErrorStatus.BadSearchTypes, TaskId = taskId });
                return;
            }

            // Per-task state shared with the worker thread; CancelSearch and the getters reach it
            // through _currentSearches.
            FavoritesSearchInternalInfo info = new FavoritesSearchInternalInfo()
            {
                TaskId = taskId,
                SearchType = searchType,
                Keyword = keyword,
                MaxResults = maxResults,
                SearchRunning = true,
                CancelSearch = false,
            };

            // Indexer assignment replaces any earlier entry under the same task id, so an older
            // search's results are no longer reachable by that id.
            _currentSearches[taskId] = info;

            // The worker raises SearchCompleted from the pool thread, not from the caller's
            // thread.
            ThreadPool.QueueUserWorkItem(PerformSearch, info);
        }

        public void CancelSearch(object taskId)
        {
            FavoritesSearchInternalInfo info = GetSearchInfoForTask(taskId);
            if (info == null)
                return;

            if (info.SearchRunning)
            {
                info.CancelSearch = true;
            }
            else
            {
                // If the search is no longer running then we're done.
                RemoveSearch(taskId);
            }
        }

        /// <summary>
        /// Worker body run once per task; it ends by clearing SearchRunning and raising
        /// SearchCompleted, with Canceled when the flag was set at any point, including before the
        /// pool thread picked the task up.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object,System.Object)")]
        private void PerformSearch(object state)
        {
            ThreadPriority priority = Thread.CurrentThread.Priority;
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

            DateTime timeStart = System.DateTime.Now;
            // Copies the provider's culture onto the pooled thread; the thread's own priority and
            // culture are given back when the search ends.
            Thread.CurrentThread.CurrentUICulture = _cultureInfo;

            FavoritesSearchInternalInfo searchInfo = state as FavoritesSearchInternalInfo;
            if (searchInfo == null)
                throw new ArgumentException("Bad search parameters");

            // A fresh list per run; until this line Results is null and GetItemCount reports 0.
            searchInfo.Results = new List<SearchResult>();

            if (!searchInfo.CancelSearch)
            {
                // Results is empty here, so this skips reading bookmarks only when MaxResults is
                // 0; MaxResults 0 therefore completes with status None and no results.
                if (searchInfo.Results.Count != searchInfo.MaxResults)
                {
                    IEnumerable<Bookmark> bookmarks = null;
                    // The keyword is split once and the words are reused for every bookmark title.
                    List<string> keywords = SearchUtilities.DivideStringIntoEscapedWords(searchInfo.Keyword).ToList();

                    try
                    {
                        // The http UserChoice ProgId picks the reader: a value containing FIREFOX
                        // or CHROME in any case chooses that browser, and anything else chooses
                        // the Windows Favorites folder.
                        RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                        if (registryKey != null)
                        {
                            string defaultBrowser = registryKey.GetValue("ProgId", string.Empty).ToString();
                            if (defaultBrowser.ToUpperInvariant().Contains("FIREFOX"))
                                bookmarks = GetFirefoxBookmarks();
                            else if (defaultBrowser.ToUpperInvariant().Contains("CHROME"))
                                bookmarks = GetChromeBookmarks();
                            else
                                bookmarks = GetIEBookmarks();
                        }
                    }

                    catch (ArgumentNullException) { }
                    catch (ObjectDisposedException) { }
                    catch (SecurityException) { }
                    catch (UnauthorizedAccessException) { }
                    catch (IOException) { }

                    // Null here means the UserChoice key was missing or a reader threw one of the
                    // caught exceptions, such as the IOException subclass raised when the Firefox
                    // Profiles folder does not exist or the Chrome file cannot be read; Windows
                    // Favorites is then used instead.
                    if (bookmarks == null)
                    {
                        bookmarks = GetIEBookmarks();
                    }

                    if (bookmarks != null)
                    {
                        // Matches are kept in the order the reader returned them, so MaxResults 5
                        // with eight matching titles keeps the first five; a negative MaxResults
                        // never equals the count and keeps every match.
                        foreach (Bookmark bookmark in bookmarks)
                        {
                            if (SearchUtilities.SearchKeywordMatchesEscapedWords(bookmark.Title, keywords))
                            {
                                // The title doubles as the description, since a Bookmark carries
                                // no other text.
                                searchInfo.Results.Add(new FavoritesSearchResult
                                {
                                    Type = SearchTypes.Web,
                                    Title = bookmark.Title,
                                    Description = bookmark.Title,
                                    Link = bookmark.Url,
                                });

                                if (searchInfo.Results.Count == searchInfo.MaxResults)
                                    break;
                            }

                            // Cancellation is checked after every bookmark, matched or not, so a
                            // cancel stops the loop within one more title comparison.
                            if (searchInfo.CancelSearch)
                                break;
                        }
                    }
                }
            }

            // Search is completed, also when it was cancelled before it began
            searchInfo.SearchRunning = false;

            // SearchRunning is cleared before the event so that handlers calling
            // HasSearchCompleted see true; a cancelled search drops its results so that
            // GetItemCount then reports 0.
            if (searchInfo.CancelSearch)
            {
                searchInfo.Results = null;
                this.OnSearchCompleted(new ProviderSearchEventArgs { ErrorStatus = SearchResultsErrorStatus.Canceled, TaskId = searchInfo.TaskId });
            }
            else
            {
                this.OnSearchCompleted(new ProviderSearchEventArgs { ErrorStatus = SearchResultsErrorStatus.None, TaskId = searchInfo.TaskId });
            }

            // Elapsed time is logged in milliseconds, with Cancel inserted for cancelled tasks.
            LogHelper.Log(string.Format("Favorites search Task ID {0} {1}completed in {2}", searchInfo.TaskId, searchInfo.CancelSearch ? "Cancel " : "", System.DateTime.Now.Subtract(timeStart).TotalMilliseconds));
            Thread.CurrentThread.Priority = priority;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Every .url file under the Favorites folder and its subfolders yields one bookmark per
        /// line that begins with URL= (case ignored, after leading blanks), titled with the file
        /// name without extension. For example, Docs.url holding the line URL=abc gives title Docs
        /// and address abc.
        /// </summary>
        private static IEnumerable<Bookmark> GetIEBookmarks()
        {
            List<Bookmark> bookmarks = new List<Bookmark>();

            try
            {
                string favoritesPath = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                // A system without a Favorites folder gives an empty list.
                if (string.IsNullOrEmpty(favoritesPath))
                    return bookmarks;

                DirectoryInfo dirInfo = new DirectoryInfo(favoritesPath);
                FileInfo[] files = dirInfo.GetFiles("*.url", SearchOption.AllDirectories);

                foreach (FileInfo file in files)
                {
                    using (StreamReader sr = file.OpenText())
                    {
                        string content = sr.ReadToEnd();
                        string[] lines = content.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (string line in lines)
                        {
                            string trimmedLine = line.TrimStart();
                            if (trimmedLine.StartsWith("URL=", StringComparison.OrdinalIgnoreCase))
                            {
                                bookmarks.Add(new Bookmark { Title = Path.GetFileNameWithoutExtension(file.Name), Url = trimmedLine.Substring(4) });
                            }
                        }
                    }
                }
            }

            catch (IOException ex)
            {
                // An IOException stops the scan, and the bookmarks read before it are still
                // returned.
                LogHelper.Log(ex.Message, Toolkit.Logger.Category.Exception, Toolkit.Logger.Priority.High);
            }

            return bookmarks;
        }

        /// <summary>
        /// Reads the places.sqlite database, opened read-only, of the first profile folder ending
        /// in .default that the enumeration returns. It returns an empty list when no such profile
        /// or file exists, while a missing Profiles folder throws out of here to PerformSearch.
        /// </summary>
        private static IEnumerable<Bookmark> GetFirefoxBookmarks()
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            string basePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla\Firefox\Profiles");
            string defaultProfile = Directory.EnumerateDirectories(basePath, "*.default").FirstOrDefault();

            if (defaultProfile == null)
                return bookmarks;

            string sqlFile = Path.Combine(defaultProfile, "places.sqlite");
            if (!File.Exists(sqlFile))
                return bookmarks;

            try
            {
                using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + sqlFile + ";Version=3;Compress=True;Read Only=True;"))
                {
                    con.Open();
                    using (SQLiteCommand cmd = con.CreateCommand())
                    {
                        // Each bookmark row is joined to its place through fk, rows whose title is
                        // the text null are skipped, and only addresses containing http are kept.
                        cmd.CommandText = "SELECT moz_bookmarks.title,moz_places.url FROM moz_bookmarks LEFT JOIN moz_places WHERE moz_bookmarks.fk = moz_places.id AND moz_bookmarks.title != 'null' AND moz_places.url LIKE '%http%';";
                        SQLiteDataReader dr = cmd.ExecuteReader();

                        while (dr.Read())
                        {
                            bookmarks.Add(new Bookmark { Title = dr[0].ToString(), Url = dr[1].ToString() });
                            LogHelper.Log("Firefox bookmark: " + dr[0] + " : " + dr[1]);
                        }

                        cmd.Cancel();
                    }
                }
            }

            catch (SQLiteException ex)
            {
                // A database error is logged, and the rows read before it are kept.
                LogHelper.Log("Error getting Firefox bookmarks: " + ex.Message);
            }

            return bookmarks;
        }

        /// <summary>
        /// Parses the Default profile's Bookmarks JSON into nested dictionaries, with arrays
        /// arriving as ArrayList, and walks only the bookmark_bar and other roots.
        /// </summary>
        private static IEnumerable<Bookmark> GetChromeBookmarks()
        {
            List<Bookmark> bookmarks = new List<Bookmark>();
            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google", "Chrome", "User Data", "Default", "Bookmarks");
            if (!File.Exists(filePath))
                return bookmarks;

            JavaScriptSerializer ser = new JavaScriptSerializer();
            var content = ser.Deserialize<Dictionary<string, object>>(File.ReadAllText(filePath));
            Dictionary<string, object> roots = content["roots"] as Dictionary<string, object>;
            if (roots == null)
                return bookmarks;

            AddChromeBookmarks(roots["bookmark_bar"] as Dictionary<string, object>, bookmarks);
            AddChromeBookmarks(roots["other"] as Dictionary<string, object>, bookmarks);
            return bookmarks;
        }

        /// <summary>
        /// A null folder, or a folder without a children key, adds nothing.
        /// </summary>
        private static void AddChromeBookmarks(Dictionary<string, object> bookmarkFolder, List<Bookmark> bookmarks)
        {
            if (bookmarkFolder == null || !bookmarkFolder.ContainsKey("children"))
                return;

            AddChromeBookmarkChildren(bookmarkFolder["children"] as System.Collections.ArrayList, bookmarks);
        }

        /// <summary>
        /// An entry with both name and url is a bookmark, and any other dictionary is walked as a
        /// folder, so nested folders at any depth are flattened into one list; entries that are not
        /// dictionaries are skipped.
        /// </summary>
        private static void AddChromeBookmarkChildren(System.Collections.ArrayList children, List<Bookmark> bookmarks)
        {
            if (children == null)
                return;

            foreach (var entry in children)
            {
                var child = entry as Dictionary<string, object>;
                if (child != null)
                {
                    if (child.ContainsKey("name") && child.ContainsKey("url"))
                        bookmarks.Add(new Bookmark { Title = child["name"] as string, Url = child["url"] as string });
                    else
                        AddChromeBookmarks(child, bookmarks);
                }
            }
        }

        /// <summary>
        /// Null for an unknown task id; every public getter and CancelSearch rely on that.
        /// </summary>
        private FavoritesSearchInternalInfo GetSearchInfoForTask(Object taskId)
        {
            return _currentSearches.ContainsKey(taskId) ? _currentSearches[taskId] : null;
        }

        /// <summary>
        /// State for one task: the worker writes Results and SearchRunning, CancelSearch writes the
        /// CancelSearch flag, and both threads read them.
        /// </summary>
        private class FavoritesSearchInternalInfo
        {
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            public SearchTypes SearchType { get; set; }
            public Object TaskId { get; set; }
            public string Keyword { get; set; }
            public int MaxResults { get; set; }
            public List<SearchResult> Results { get; set; }
            public bool SearchRunning { get; set; }
            public bool CancelSearch { get; set; }
        }

        /// <summary>
        /// The handler is copied to a local so that an unsubscribe between the null check and the
        /// call cannot leave it null.
        /// </summary>
        protected virtual void OnSearchCompleted(ProviderSearchEventArgs args)
        {
            var handler = this.SearchCompleted;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// The only place entries leave _currentSearches; it runs only from CancelSearch on a
        /// finished search, so finished tasks keep their results until then.
        /// </summary>
        private void RemoveSearch(Object taskId)
        {
            if (_currentSearches.ContainsKey(taskId))
                _currentSearches.Remove(taskId);
        }

        private readonly Dictionary<object, FavoritesSearchInternalInfo> _currentSearches = new Dictionary<object, FavoritesSearchInternalInfo>();
        /// <summary>
        /// Starts as the UI culture of the thread that constructed the provider.
        /// </summary>
        private CultureInfo _cultureInfo = Thread.CurrentThread.CurrentUICulture;
    }
}
