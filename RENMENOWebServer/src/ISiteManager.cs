/*
 * Contract for a site handler. WebServer matches the request's AbsolutePath against
 * Configuration.Domains, then calls PerformGetRequest or PerformPostRequest on a thread-pool
 * thread.
 */
namespace RENMENO.Web.Server
{
    public interface ISiteManager
    {
        SiteManagerConfiguration Configuration { get; }
        string LastRequestedUrl { get; }
        bool RequestInProgress { get; }
        int RequestInProgressCounter { get; }


        void PerformGetRequest(HttpProcessorWebRequest httpReq);

        void PerformPostRequest(HttpProcessorWebRequest httpReq);

        void SetSiteManagerConfiguration(SiteManagerConfiguration siteManagerConfiguration);
    }
}
