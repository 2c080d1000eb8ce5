/*
 * Event data carrying one HttpProcessorWebRequest; WebServer.ProcessData reads it from the
 * extractor's completion event and skips null.
 */
namespace RENMENO.Web.Server
{
    using System;

    public class ExtractorEventArgs : EventArgs
    {
        private HttpProcessorWebRequest processorWebRequest;

        public HttpProcessorWebRequest ProcessorWebRequest
        {
            get { return processorWebRequest; }
            set { processorWebRequest = value; }
        }
    }
}
