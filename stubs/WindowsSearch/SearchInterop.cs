// Stand-in for the Windows Search API (Microsoft.Search.Interop); the Windows Search service is a
// Windows host and is not rebuilt. Its catalog has no scope rules, as there is no index here, and
// its query helper composes the index SQL from the columns, restrictions and sorting set on it.
namespace Microsoft.Search.Interop
{
    public class CSearchManager
    {
        public ISearchCatalogManager GetCatalog(string catalogName)
        {
            return new CSearchCatalogManager(catalogName);
        }
    }

    public interface ISearchCatalogManager
    {
        CSearchCrawlScopeManager GetCrawlScopeManager();

        ISearchQueryHelper GetQueryHelper();
    }

    public interface ISearchQueryHelper
    {
        string ConnectionString { get; }
        string QuerySelectColumns { get; set; }
        string QueryWhereRestrictions { get; set; }
        string QuerySorting { get; set; }

        string GenerateSQLFromUserQuery(string userQuery);
    }

    public class CSearchCatalogManager : ISearchCatalogManager
    {
        private readonly string _name;

        public CSearchCatalogManager(string name)
        {
            _name = name;
        }

        public CSearchCrawlScopeManager GetCrawlScopeManager()
        {
            return new CSearchCrawlScopeManager();
        }

        public ISearchQueryHelper GetQueryHelper()
        {
            return new CSearchQueryHelper(_name);
        }
    }

    public class CSearchCrawlScopeManager
    {
        public CEnumSearchScopeRules EnumerateScopeRules()
        {
            return new CEnumSearchScopeRules();
        }
    }

    public class CEnumSearchScopeRules
    {
        // There is no index here, so there is no scope rule to hand out.
        public void Next(uint celt, out CSearchScopeRule rgelt, ref uint pceltFetched)
        {
            rgelt = null;
            pceltFetched = 0;
        }
    }

    public class CSearchScopeRule
    {
        public string PatternOrURL { get; set; }
        public int IsIncluded { get; set; }
    }

    public class CSearchQueryHelper : ISearchQueryHelper
    {
        private readonly string _catalog;

        public CSearchQueryHelper(string catalog)
        {
            _catalog = catalog;
        }

        public string ConnectionString
        {
            get { return "Provider=Search.CollatorDSO;Extended Properties=\"Application=Windows\""; }
        }

        public string QuerySelectColumns { get; set; }
        public string QueryWhereRestrictions { get; set; }
        public string QuerySorting { get; set; }

        public string GenerateSQLFromUserQuery(string userQuery)
        {
            return "SELECT " + QuerySelectColumns + " FROM " + _catalog + " WHERE SCOPE='file:'"
                + (string.IsNullOrEmpty(QueryWhereRestrictions) ? "" : " " + QueryWhereRestrictions)
                + (string.IsNullOrEmpty(QuerySorting) ? "" : " ORDER BY " + QuerySorting);
        }
    }
}
