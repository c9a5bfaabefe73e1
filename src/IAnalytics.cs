/*
 * Contract for analytics: a tracker id, tenant and app ids, and sending screen views, pages, URLs,
 * events with an optional label and value, and errors.
 */
namespace GaldaLin.TouchApp.Viewer
{
    public interface IAnalytics
    {
        string TrackerId { get; set; }

        bool NotTracking { get; }

        void SetTenant(int id);

        void SetAppId(string id);

        void SendScreenView(string name);

        void SendPage(string pageTitle);

        void SendUrl(string url);

        void SendEvent(string cat, string action, string label = null, long? value = null);

        void SendError(string description, bool fatal = false);
    }
}
