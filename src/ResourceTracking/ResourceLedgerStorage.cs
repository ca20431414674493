/*
 * Declares line-based file storage for a resource ledger, plus the kinds of tracker events.
 */
namespace FenvoBex.ResourceTracking
{
    internal interface IResourceLedgerStorage
    {
        string[] Read(string fileName);
        void Write(string fileName, string[] lines);
    }

    internal enum ResourceTrackerEventKind
    {
        Collected,
        Used,
        InBuilds
    }
}
