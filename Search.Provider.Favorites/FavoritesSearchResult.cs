/*
 * Marks search results as coming from the favorites provider, adding no members.
 */
using Search.Provider.Model;

namespace Search.Provider.Favorites
{
    public class FavoritesSearchResult : SearchResult
    {
    }
}
