/*
 * Exposes the loaded category configuration and the culture used to localize it.
 */
using System.Globalization;

namespace Search.Configuration
{
    public interface IConfiguration
    {
        Categories UIConfiguration { get; set; }
        CultureInfo CultureInfo { get; set; }
    }
}
