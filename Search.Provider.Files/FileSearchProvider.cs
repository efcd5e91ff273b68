/*
 * Answers keyword searches over the Windows Search system index for documents, pictures, videos,
 * music and folders, and reports each finished search through the SearchCompleted event.
 * StartSearchAsync stores a per-task state object in _currentSearches and queues PerformSearch on
 * the thread pool. PerformSearch runs each requested category through SearchForFiles, which fills
 * a cached per-category listing from an OLE DB query over the index (GetFileListForQuery) and then
 * filters that listing by keyword into the task's shared Results list
 * (BuildResultsListFromInfoList). Callers read results by task id through GetItemCount and
 * GetResult. The constructor places FileSystemWatchers on the index's included folders, and their
 * events empty every cached listing so the next search queries the index again.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Search.Interop;
using Search.Provider.Model;
using Search.Toolkit;
using Search.Toolkit.Logger;

namespace Search.Provider.Files
{
    /// <summary>
    /// Holds watchers created at construction; only an explicit Dispose releases them, because the
    /// finalizer path does nothing.
    /// </summary>
    public class FileSearchProvider : ISearchProvider, IDisposable
    {
        #region Member variables
        /// <summary>
        /// Value returned by the Id property.
        /// </summary>
        public const string FilesProviderId = "Search.Provider.Files";

        /// <summary>
        /// Maps each caller-supplied task id to its search state. StartSearchAsync adds entries and
        /// CancelSearch removes them, only once a search has finished. Reusing an id replaces the
        /// earlier entry.
        /// </summary>
        private readonly Dictionary<object, FileSearchInternalInfo> _currentSearches =
            new Dictionary<object, FileSearchInternalInfo>();

        /// <summary>
        /// Index listings cached per category and shared by every search. The dictionary is locked
        /// for lookups and each list is locked for its contents; watcher events empty the lists.
        /// </summary>
        private readonly Dictionary<SearchTypes, List<FileInfo>> _searchTypeFileInfoDictionary =
            new Dictionary<SearchTypes, List<FileInfo>>();

        /// <summary>
        /// Culture that PerformSearch applies to its pool thread; it starts as the UI culture of
        /// the thread that built the provider.
        /// </summary>
        private CultureInfo _cultureInfo = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// Null until MonitorForFileChanges runs, and null again after Dispose(true).
        /// </summary>
        private List<FileSystemWatcher> _fileWatchers;
        /// <summary>
        /// Each entry holds the path segments of one excluded crawl-scope folder;
        /// FileWatcherOnChanged ignores events under any of them.
        /// </summary>
        private List<string[]> _foldersNotWatched;

        #endregion

        #region Constructors
        public FileSearchProvider()
        {
            // Watchers are set up once per instance, when it is constructed.
            MonitorForFileChanges();
        }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the watchers. SuppressFinalize skips the finalizer, whose
            // Dispose(false) call would do nothing anyway.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region ISearchProvider Members

        public string Id
        {
            get { return FilesProviderId; }
        }

        public event EventHandler<ProviderSearchEventArgs> SearchCompleted;

        public SearchTypes SupportedSearchTypes
        {
            get
            {
                // Combines the Local location bit with five object-type bits. StartSearchAsync
                // requires a request to overlap both groups.
                return SearchTypes.Local
                    | SearchTypes.Photo 
                    | SearchTypes.Music 
                    | SearchTypes.Video
                    | SearchTypes.Documents
                    | SearchTypes.Folders;
            }
        }

        public IList<CultureInfo> SupportedLanguages
        {
            get
            {
                return null;
            }
        }

        public CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
            set
            {
                // The calling thread's UI culture changes only when the value differs. Each search
                // thread picks up the stored value separately in PerformSearch.
                if (!_cultureInfo.Equals(value))
                {
                    _cultureInfo = value;
                    Thread.CurrentThread.CurrentUICulture = _cultureInfo;
                }
            }
        }

        public bool HasSearchCompleted(object taskId)
        {
            FileSearchInternalInfo searchInfo = GetSearchInfoForTask(taskId);

            // An unknown task id and a running search both give false, so this alone cannot tell
            // "never started" from "in progress".
            return searchInfo != null && !searchInfo.SearchRunning;
        }

        public int GetItemCount(object taskId)
        {
            FileSearchInternalInfo searchInfo = GetSearchInfoForTask(taskId);
            // Results is null until the pool thread starts PerformSearch and again after a cancel.
            // It grows while the search runs, so the count can rise between calls.
            List<SearchResult> results = searchInfo != null ? searchInfo.Results : null;

            return results != null ? results.Count : 0;
        }

        public SearchResult GetResult(object taskId, int itemIndex)
        {
            FileSearchInternalInfo searchInfo = GetSearchInfoForTask(taskId);
            List<SearchResult> results = searchInfo != null ? searchInfo.Results : null;

            // An index at or past the current count gives null, as do an unknown task and a
            // cancelled one.
            return results == null || results.Count <= itemIndex
                ? null
                : results[itemIndex];
        }

        /// <summary>
        /// Does nothing; cached listings are emptied only by watcher events.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Returns at once. The completion event is later raised on the pool thread, or on the
        /// caller's thread when the search types are rejected.
        /// </summary>
        public void StartSearchAsync(SearchTypes searchType, string keyword, int maxResults, object taskId)
        {
            // The request must share both a provider bit and an object-type bit with what this
            // provider supports. Otherwise BadSearchTypes is raised at once on the caller's thread,
            // and no entry is stored.
            if ((SupportedSearchTypes & CommonSearchTypes.SearchLocationMask & searchType) == 0
                || (SupportedSearchTypes & CommonSearchTypes.SearchInformationMask & searchType) == 0)
            {
                OnSearchCompleted(new ProviderSearchEventArgs
                {
                    ErrorStatus = SearchResultsErrorStatus.BadSearchTypes,
                    TaskId = taskId
                });
                return;
            }

            FileSearchInternalInfo searchInfo = new FileSearchInternalInfo
            {
                TaskId = taskId,
                SearchType = searchType,
                Keyword = keyword,
                MaxResults = maxResults,
                SearchRunning = true,
                CancelSearch = false
            };

            // A reused task id overwrites the earlier entry. The earlier search keeps running on
            // its own state object, but lookups now reach the new one.
            _currentSearches[taskId] = searchInfo;

            // The state object is the only link to the worker. Its Results, SearchRunning,
            // CancelSearch and ErrorStatus fields are read and written from both threads.
            ThreadPool.QueueUserWorkItem(PerformSearch, searchInfo);
        }

        public void CancelSearch(object taskId)
        {
            FileSearchInternalInfo searchInfo = GetSearchInfoForTask(taskId);

            if (searchInfo == null)
            {
                return;
            }

            // A running search is only flagged here. The worker polls the flag, raises Canceled
            // and leaves the entry in place, so a second CancelSearch call after that removes it.
            if (searchInfo.SearchRunning)
            {
                searchInfo.CancelSearch = true;
            }
            else
            {
                // A finished search is dropped, so its results can no longer be read.
                RemoveSearch(taskId);
            }
        }

        #endregion
        #region Protected and private methods

        ~FileSearchProvider()
        {
            // Dispose(false) returns at once, so watchers left undisposed are not released here.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Watchers are managed objects, so they are released only on the Dispose() path. A
            // second call finds the list null and returns.
            if (!disposing || _fileWatchers == null)
            {
                return;
            }

            // Dispose close any open file handles that NetSearch has open to the file system in that folder.
            foreach (FileSystemWatcher watcher in _fileWatchers)
            {
                // Handlers are detached before each watcher is disposed, so no further event
                // reaches this instance.
                watcher.Changed -= FileWatcherOnChanged;
                watcher.Created -= FileWatcherOnChanged;
                watcher.Deleted -= FileWatcherOnChanged;
                watcher.Renamed -= FileWatcherOnChanged;
                watcher.Dispose();
            }
            
            _fileWatchers.Clear();
            // Setting the field to null makes a repeated Dispose a no-op.
            _fileWatchers = null;
        }

        private void MonitorForFileChanges()
        {
            // Guards against building a second set of watchers.
            if (_fileWatchers != null) 
            {
                return;
            }

            _fileWatchers = new List<FileSystemWatcher>();
            _foldersNotWatched = new List<string[]>();

            CSearchManager searchManager = new CSearchManager();
            // Reads crawl-scope rules from the SystemIndex catalog through the Windows Search COM
            // interfaces.
            ISearchCatalogManager catalogManager = searchManager.GetCatalog("SystemIndex");
            CSearchCrawlScopeManager scopeManager = catalogManager.GetCrawlScopeManager();

            CEnumSearchScopeRules scopeRules = scopeManager.EnumerateScopeRules();
            if (scopeRules != null)
            {
                CSearchScopeRule csearchRule;
                uint fetched = 0;
                // Next asks for one rule at a time. When the enumeration is exhausted, fetched
                // drops to zero and the loop ends.
                scopeRules.Next(1, out csearchRule, ref fetched);

                while (fetched > 0 && csearchRule != null)
                {
                    string folder = csearchRule.PatternOrURL.StartsWith("file:///", StringComparison.OrdinalIgnoreCase)
                        ? csearchRule.PatternOrURL.Substring(8)
                        : string.Empty;
                    if (!string.IsNullOrEmpty(folder))
                    {
                        // Included folders are watched, subfolders and all.
                        if (csearchRule.IsIncluded != 0)
                        {
                            WatchFolder(folder);
                        }
                        else
                        {
                            LogHelper.Log("Not monitoring folder for changes: " + folder);
                            // Excluded folders are kept as path segments. Doubled backslashes are
                            // collapsed first and empty pieces dropped, so "C:\Data\Temp\" becomes
                            // ["C:", "Data", "Temp"].
                            _foldersNotWatched.Add(
                                folder.Replace("\\\\", "\\").Split(
                                    new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                    scopeRules.Next(1, out csearchRule, ref fetched);
                }
            }
        }

        /// <summary>
        /// The watcher is owned by _fileWatchers and disposed in Dispose, not at the end of this
        /// method.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        private void WatchFolder(string folder)
        {
            // A folder that the watcher rejects by throwing ArgumentException, for example one
            // that does not exist, is logged and left unwatched; other folders are unaffected.
            try
            {
                // Create a new FileSystemWatcher and set its properties.
                FileSystemWatcher watcher = new FileSystemWatcher
                {
                    Path = folder,
                    Filter = "*.*",
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName,
                    EnableRaisingEvents = true
                };

                LogHelper.Log("Monitoring folder for changes: " + folder);
                watcher.Changed += FileWatcherOnChanged;
                watcher.Created += FileWatcherOnChanged;
                watcher.Deleted += FileWatcherOnChanged;
                watcher.Renamed += FileWatcherOnChanged;

                _fileWatchers.Add(watcher);
            }
            catch (ArgumentException)
            {
                // Unable to watch specified folder due to security restriction.
                LogHelper.Log("Not monitoring folder for changes: " + folder);
            }
        }

        /// <summary>
        /// Runs on watcher threads, so it can run while a search is reading or filling a listing.
        /// </summary>
        private void FileWatcherOnChanged(object sender, FileSystemEventArgs fileSystemEventArgs)
        {
            string dirName;
            try
            {
                // GetDirectoryName gives null for a root path, and such events are ignored.
                dirName = Path.GetDirectoryName(fileSystemEventArgs.FullPath);
                if (dirName == null)
                {
                    return;
                }
            }
            catch(IOException e)
            {
                LogHelper.LogException("FileSearchProvider GetDirectoryName " + fileSystemEventArgs.FullPath, e);
                return;
            }
            string[] folders = dirName.Split(
                    new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

            //Check to see if we are monitoring this folder change
            foreach (string[] folderItem in _foldersNotWatched)
            {
                // An excluded entry matches when each of its segments equals the same-position
                // segment of the event's folder, or is "*". Deeper folders match too. With
                // excluded ["C:","Data"], the folder "C:\Data\Temp" matches and is ignored, but
                // "C:\Docs" fails at segment 1. The comparison is ordinal and case-sensitive, so
                // "c:" does not match "C:".
                bool found = true;
                for (int i = 0; i < folderItem.Length; i++)
                {
                    if (i >= folders.Length || (!folderItem[i].Equals(folders[i]) && folderItem[i] != "*"))
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return;
                }
            }

            LogHelper.Log("Monitored file/folder changed: " + dirName);

            // Every category's listing is emptied, not only the affected one. The dictionary lock
            // and then each list lock are taken, so a clear waits until any fill or filter holding
            // that list has finished.
            lock (_searchTypeFileInfoDictionary)
            {
                // Reset the cached lists, they will be refreshed when Windows Launch calls NetSearch again.
                foreach (List<FileInfo> fileInfoList in _searchTypeFileInfoDictionary.Values)
                {
                    lock (fileInfoList)
                    {
                        fileInfoList.Clear();
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Search.Toolkit.LogHelper.Log(System.String)")]
        private void PerformSearch(object state)
        {
            // The pool thread's priority and culture are saved here and restored at the end, so
            // later pool work does not inherit them.
            ThreadPriority priority = Thread.CurrentThread.Priority;
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;

            DateTime start = DateTime.Now;
            // Each thread needs to set the current culture info, because the thread priority is being set above.
            // Both are given back to the pool thread when the search ends.
            Thread.CurrentThread.CurrentUICulture = _cultureInfo;

            FileSearchInternalInfo searchInfo = state as FileSearchInternalInfo;
            if (searchInfo == null)
            {
                // The state is always the object queued by StartSearchAsync.
                throw new ArgumentException("Bad search parameters");
            }

            // Results is created here, so GetItemCount reports zero until the worker reaches this
            // point.
            searchInfo.Results = new List<SearchResult>();

            if (!searchInfo.CancelSearch)
            {
                // Categories run in a fixed order: Documents, Photo, Video, Music, Folders. They
                // share one Results list, so MaxResults caps the combined total and earlier
                // categories fill it first. With MaxResults 10 and ten matching documents, the
                // later categories add nothing.
                if ((searchInfo.SearchType & SearchTypes.Documents) != 0)
                {
                    SearchForFiles(searchInfo, SearchTypes.Documents);
                }
                if ((searchInfo.SearchType & SearchTypes.Photo) != 0)
                {
                    SearchForFiles(searchInfo, SearchTypes.Photo);
                }
                if ((searchInfo.SearchType & SearchTypes.Video) != 0)
                {
                    SearchForFiles(searchInfo, SearchTypes.Video);
                }
                if ((searchInfo.SearchType & SearchTypes.Music) != 0)
                {
                    SearchForFiles(searchInfo, SearchTypes.Music);
                }
                if ((searchInfo.SearchType & SearchTypes.Folders) != 0)
                {
                    SearchForFiles(searchInfo, SearchTypes.Folders);
                }
            }

            // Stop processing and tell everyone we are done.
            searchInfo.SearchRunning = false;

            // A cancelled search drops its results, so GetItemCount returns zero for it from now
            // on.
            if (searchInfo.CancelSearch)
            {
                searchInfo.Results = null;
                OnSearchCompleted(new ProviderSearchEventArgs
                {
                    ErrorStatus = SearchResultsErrorStatus.Canceled,
                    TaskId = searchInfo.TaskId
                }
                    );
            }
            else
            {
                LogHelper.Log("Number results for task ID " + searchInfo.TaskId + ": " + searchInfo.Results.Count);
                // ErrorStatus stays at its default unless a query failure set ResultsUnavailable.
                // Results found in other categories are still reported.
                OnSearchCompleted(new ProviderSearchEventArgs()
                {
                    ErrorStatus = searchInfo.ErrorStatus,
                    TaskId = searchInfo.TaskId
                }
                    );
            }

            // Logs the elapsed milliseconds and whether the search was cancelled.
            LogHelper.Log(string.Format(CultureInfo.InvariantCulture, "File search Task ID {0} {1} for type {2} completed in {3}", 
                searchInfo.TaskId, searchInfo.CancelSearch ? "Cancel " : "", searchInfo.SearchType, DateTime.Now.Subtract(start).TotalMilliseconds)); 
            Thread.CurrentThread.Priority = priority;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Gives null for an unknown id; a null id throws, as the Dictionary rejects null keys.
        /// </summary>
        private FileSearchInternalInfo GetSearchInfoForTask(object taskId)
        {
            return _currentSearches.ContainsKey(taskId) ? _currentSearches[taskId] : null;
        }

        protected virtual void OnSearchCompleted(ProviderSearchEventArgs args)
        {
            // The handler is copied first, so an unsubscribe between the check and the call cannot
            // leave a null delegate to invoke.
            EventHandler<ProviderSearchEventArgs> handler = SearchCompleted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void RemoveSearch(object taskId)
        {
            if (_currentSearches.ContainsKey(taskId))
            {
                _currentSearches.Remove(taskId);
            }
        }

        private void SearchForFiles(FileSearchInternalInfo searchInfo, SearchTypes searchType)
        {
            // This class assumes that the Index Search Manager for Windows is running.  
            //  MA records aren't handled.
            //  Search only works if UNC is Indexed

            List<FileInfo> fileList;
            // Get-or-create happens under the dictionary lock, so concurrent searches of one
            // category share a single listing.
            lock (_searchTypeFileInfoDictionary)
            {
                if (!_searchTypeFileInfoDictionary.ContainsKey(searchType))
                {
                    _searchTypeFileInfoDictionary[searchType] = new List<FileInfo>();
                }
                fileList = _searchTypeFileInfoDictionary[searchType];
            }

            // Column order matters: GetFileListForQuery reads by position. Columns 0 and 1 are the
            // URL and display name. For video, 2 and 3 are width and height. For music, 2 is the
            // album, 3 the artist and 4 the track number.
            string selectColumns = "System.ItemUrl,System.ItemNameDisplay";
            string restrictions = "AND scope='file:'";
            switch (searchType)
            {
                case SearchTypes.Documents:
                    restrictions += " AND System.Kind = 'Document'";
                    break;
                case SearchTypes.Photo:
                    restrictions += " AND System.Kind = 'Picture'";
                    selectColumns += ",System.Photo.Orientation";
                    break;
                case SearchTypes.Video:
                    restrictions += " AND (System.Kind = 'Video' OR System.Kind = 'Movie')";
                    selectColumns += ",System.Video.FrameWidth,System.Video.FrameHeight";
                    break;
                case SearchTypes.Music:
                    restrictions += " AND System.Kind = 'Music'";
                    selectColumns += ",System.Music.AlbumTitle,System.Music.DisplayArtist,System.Music.TrackNumber";
                    break;
                case SearchTypes.Folders:
                    restrictions += " AND System.Kind = 'Folder'";
                    break;
            }

            // A fresh query helper is built on each call. Its query settings are applied only when
            // the listing has to be refilled.
            CSearchManager searchManager = new CSearchManager();
            ISearchCatalogManager catalogManager = searchManager.GetCatalog("SystemIndex");
            ISearchQueryHelper qHelper = catalogManager.GetQueryHelper();

            try
            {
                using (var conn = new OleDbConnection(qHelper.ConnectionString))
                {
                    // The connection is opened for every category call, even when the cached
                    // listing is used and no query runs.
                    conn.Open();

                    // Each category's listing is fetched once and cached. It is fetched again only
                    // after FileWatcherOnChanged empties the list, and it is never filled while it
                    // still holds entries; the list lock makes a second search wait for the first
                    // one's listing instead of adding it again.
                    lock (fileList)
                    {
                        if (fileList.Count == 0)
                        {
                            fileList.Clear();
                            qHelper.QuerySelectColumns = selectColumns;
                            qHelper.QueryWhereRestrictions = restrictions;
                            qHelper.QuerySorting = "System.ItemNameDisplay ASC";
                            // The user query is blank, so the SQL returns every indexed item of
                            // the kind under file scope. Keyword filtering happens afterwards, in
                            // memory.
                            string sqlQuery = qHelper.GenerateSQLFromUserQuery(" ");

                            GetFileListForQuery(sqlQuery, conn, searchInfo, searchType, fileList);
                        }
                    }
                }
            }
            catch (OleDbException e)
            {
                LogHelper.LogException("Find files exception: ", e);
                // A failed query still lets the filter step below run, over whatever the listing
                // holds.
                searchInfo.ErrorStatus = SearchResultsErrorStatus.ResultsUnavailable;
            }
            //On Win8, this tends to happen in the splashscreen and it messes with the splashscreen rendering. 
            //Just squelch it for now.
            catch (TypeInitializationException )
            {
            }

            // A cancel during the index query skips building results, and so does a list already
            // full from an earlier category (a MaxResults of zero or less sets no limit).
            if (!searchInfo.CancelSearch && (searchInfo.MaxResults <= 0 || searchInfo.Results.Count < searchInfo.MaxResults))
            {
                // Filtering reads the shared listing, so searches with different keywords reuse
                // one index query.
                BuildResultsListFromInfoList(searchInfo, searchType, fileList);
            }
        }

        /// <summary>
        /// Filters a cached listing by keyword and appends matches to the task's Results, stopping
        /// at MaxResults or on cancel.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private static void BuildResultsListFromInfoList(FileSearchInternalInfo searchInfo,
            SearchTypes searchType, List<FileInfo> fileList)
        {
            // The list lock keeps a watcher clear from changing the list mid-enumeration, which
            // would make the foreach throw.
            lock (fileList)
            {
                // The keyword is split once into words by the toolkit extension, then tested
                // against each candidate field.
                List<string> dividedKeywords = searchInfo.Keyword.DivideStringIntoEscapedWords().ToList();
                switch (searchType)
                {
                    case SearchTypes.Documents:
                    case SearchTypes.Folders:
                        foreach (FileInfo fileInfo in fileList)
                        {
                            string extension = Path.GetExtension(fileInfo.Path);
                            string fileName = Path.GetFileName(fileInfo.Path);
                    
                            // Documents and folders are matched on the file-name part of the path,
                            // not on the display title.
                            if (!fileName.SearchKeywordMatchesEscapedWords(dividedKeywords))
                            {
                                continue;
                            }

                            //Not interested in shortcuts
                            if (extension != null && extension.Equals(".lnk", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }

                            searchInfo.Results.Add(new FilesSearchResult
                            {
                                Type = searchType,
                                Title = fileInfo.Title,
                                Description = fileInfo.Path,
                                Link = fileInfo.Path
                            });

                            // Equality is enough because each add is checked. A MaxResults of zero
                            // or less never equals a count of one or more, so it sets no limit.
                            // With MaxResults 5 and 3 documents already added, this loop stops
                            // after 2 more.
                            if (searchInfo.Results.Count == searchInfo.MaxResults || searchInfo.CancelSearch)
                            {
                                break;
                            }
                        }
                        break;

                    case SearchTypes.Photo:
                    case SearchTypes.Video:
                        // Photos and videos are matched on the file name as well. Shortcut files
                        // are not filtered out in this branch.
                        foreach (
                            FileInfo fileInfo in
                                fileList.Where(
                                    fileInfo => Path.GetFileName(fileInfo.Path).SearchKeywordMatchesEscapedWords(dividedKeywords)))
                        {
                            searchInfo.Results.Add(new PhotoFilesSearchResult
                            {
                                Type = searchType,
                                Title = fileInfo.Title,
                                Description = fileInfo.Path,
                                Link = fileInfo.Path,
                                Width = fileInfo.Width,
                                Height = fileInfo.Height
                            });

                            if (searchInfo.Results.Count == searchInfo.MaxResults || searchInfo.CancelSearch)
                            {
                                break;
                            }
                        }
                        break;

                    case SearchTypes.Music:
                        // Music matches on the display name, album or artist. Album and artist are
                        // never null, because they come from ToString on the column value.
                        foreach (
                            FileInfo fileInfo in
                                fileList.Where(
                                    fileInfo =>
                                    fileInfo.ItemDisplayName.SearchKeywordMatchesEscapedWords(dividedKeywords) ||
                                    fileInfo.Album.SearchKeywordMatchesEscapedWords(dividedKeywords) ||
                                    fileInfo.Artist.SearchKeywordMatchesEscapedWords(dividedKeywords)))
                        {
                            searchInfo.Results.Add(new MusicFilesSearchResult
                            {
                                Type = searchType,
                                Title = fileInfo.Title,
                                Description = fileInfo.Path,
                                Link = fileInfo.Path,
                                Artist = fileInfo.Artist,
                                Album = fileInfo.Album
                            });

                            if (searchInfo.Results.Count == searchInfo.MaxResults || searchInfo.CancelSearch)
                            {
                                break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Fills the shared listing from one index query, one FileInfo per row. Callers already
        /// hold the list lock; Monitor locks are re-entrant, so taking it again here does not
        /// block.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static void GetFileListForQuery(string sqlQuery,
            OleDbConnection conn, FileSearchInternalInfo searchInfo, SearchTypes searchType, List<FileInfo> fileList)
        {
            DateTime start = DateTime.Now;
            lock (fileList)
            {
                try
                {
                    LogHelper.Log("Find files query: " + sqlQuery, Category.Debug);

                    using (var cmd = new OleDbCommand(sqlQuery, conn)) 
                    using (OleDbDataReader dbReader = cmd.ExecuteReader())
                    {
                        // Cancellation is checked before each row, so a cancel stops the read
                        // after at most one more row.
                        while (dbReader != null && dbReader.Read() && !searchInfo.CancelSearch)
                        {
                            string path = dbReader.GetString(0);

                            // The "file:" prefix, 5 characters, is removed, and the rest of the
                            // URL is kept as the path.
                            if (path.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                            {
                                path = path.Substring(5);
                            }

                            switch (searchType)
                            {
                                case SearchTypes.Documents:
                                case SearchTypes.Folders:
                                    fileList.Add(new FileInfo
                                    {
                                        Title = FixFileTitle(dbReader.GetString(1), searchType),
                                        ItemDisplayName = dbReader.GetString(1),
                                        Path = path
                                    });
                                    break;

                                case SearchTypes.Photo:
                                case SearchTypes.Video:
                                    {
                                        // -1 marks an unknown size. Photos never read columns 2
                                        // and 3, so their Width and Height stay -1.
                                        int width = -1, height = -1;
                                        try
                                        {
                                            if (searchType != SearchTypes.Photo)
                                            {
                                                if (!dbReader.IsDBNull(2))
                                                {
                                                    // If the cast fails, the dimensions not yet read
                                                    // stay -1. A width read before a failing height is
                                                    // kept.
                                                    width = dbReader.GetInt32(2);
                                                }
                                                if (!dbReader.IsDBNull(3))
                                                {
                                                    height = dbReader.GetInt32(3);
                                                }
                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }

                                        fileList.Add(new FileInfo
                                        {
                                            Title = FixFileTitle(dbReader.GetString(1), searchType),
                                            ItemDisplayName = dbReader.GetString(1),
                                            Path = path,
                                            Width = width,
                                            Height = height
                                        });
                                        break;
                                    }
                                case SearchTypes.Music:
                                    {
                                        // -1 means no track number, which makes FixFileTitle leave
                                        // the title unchanged.
                                        int trackNumber = -1;
                                        try
                                        {
                                            if (!dbReader.IsDBNull(4))
                                            {
                                                trackNumber = dbReader.GetInt32(4);
                                            }
                                        }
                                        catch (InvalidCastException)
                                        {
                                        }

                                        fileList.Add(new FileInfo
                                        {
                                            Title = FixFileTitle(dbReader.GetString(1), searchType, trackNumber),
                                            ItemDisplayName = dbReader.GetString(1),
                                            Path = path,
                                            Artist = dbReader.GetValue(3).ToString(),
                                            Album = dbReader.GetValue(2).ToString()
                                        });
                                        break;
                                    }
                            }
                        }
                    }

                    // A listing cut short by a cancel is not kept, so the next search reads it again.
                    if (searchInfo.CancelSearch)
                    {
                        fileList.Clear();
                    }
                }
                catch (OleDbException e)
                {
                    // Only an OLE DB failure sets ResultsUnavailable. The other caught failures
                    // are only logged, and rows added before the failure stay in the listing.
                    LogHelper.LogException("Find files exception: ", e);
                    searchInfo.ErrorStatus = SearchResultsErrorStatus.ResultsUnavailable;
                }
                catch (IOException e)
                {
                    LogHelper.LogException("Find files exception: ", e);
                }
                catch (InvalidCastException e)
                {
                    LogHelper.LogException("Find files exception: ", e);
                }
                catch (InvalidOperationException e)
                {
                    LogHelper.Log("Find files exception: " + e.Message + "; Stack Trace: " + e.StackTrace, Category.Warning);
                }
                //On Win8, this tends to happen in the splashscreen and it messes with the splashscreen rendering. 
                //Just squelch it for now.
                catch (TypeInitializationException)
                {
                }
            }

            // The log line is written outside the lock, so the count may already reflect a later
            // clear.
            LogHelper.Log("Adding all results total for " + searchType + " was " +
                          fileList.Count + " and took " + DateTime.Now.Subtract(start).TotalMilliseconds);
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// Documents and folders keep the display name as it is. Other kinds drop the extension, so
        /// "Beach.jpg" becomes "Beach".
        /// </summary>
        private static string FixFileTitle(string title, SearchTypes type)
        {
            return (type == SearchTypes.Documents || type == SearchTypes.Folders)
                ? title
                : Path.GetFileNameWithoutExtension(title);
        }

        private static string FixFileTitle(string title, SearchTypes type, int trackNumber)
        {
            string fixedTitle = FixFileTitle(title, type);
            if (trackNumber != -1)
            {
                // Removes a leading track prefix: an optional disc digit, optional spaces and
                // dash, an optional zero, then the track number. With track 3, "03 - Song" loses
                // "03 - " and becomes "Song". With track 5, "1-05 Song" becomes "Song".
                fixedTitle = Regex.Replace(fixedTitle, @"^\d? ?-? ?0?"
                    + trackNumber + @" ?-? ?", string.Empty);
            }
            return fixedTitle;
        }
        #endregion

        /// <summary>
        /// Within this class, the name FileInfo refers to this nested type, which hides
        /// System.IO.FileInfo. Title is the cleaned name and ItemDisplayName the raw one. Width and
        /// Height are -1 when unknown, and Artist and Album are set only for music.
        /// </summary>
        private class FileInfo
        {
            public string Path { get; set; }
            public string ItemDisplayName { get; set; }
            public string Title { get; set; }
            public string Artist { get; set; }
            public string Album { get; set; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        /// <summary>
        /// Shared between the caller's thread and the pool thread without locks: the caller writes
        /// CancelSearch, and the worker writes Results, SearchRunning and ErrorStatus.
        /// </summary>
        private class FileSearchInternalInfo
        {
            public SearchTypes SearchType { get; set; }
            public object TaskId { get; set; }
            public string Keyword { get; set; }
            public int MaxResults { get; set; }
            /// <summary>
            /// Null before PerformSearch starts and after a cancel.
            /// </summary>
            public List<SearchResult> Results { get; set; }
            public bool SearchRunning { get; set; }
            public bool CancelSearch { get; set; }
            /// <summary>
            /// Set to ResultsUnavailable by an OLE DB failure, otherwise left at its default.
            /// </summary>
            public SearchResultsErrorStatus ErrorStatus { get; set; }
        }
    }
}
