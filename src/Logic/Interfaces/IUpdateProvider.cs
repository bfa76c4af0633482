/*
 * Contract for fetching the latest update from an updates URL.
 */
using WeltaVan.Logic.Objects;

namespace WeltaVan.Logic.Interfaces
{
    public interface IUpdateProvider
    {
        string UpdatesUrl { get; }

        Update GetLastUpdate();        
    }
}
