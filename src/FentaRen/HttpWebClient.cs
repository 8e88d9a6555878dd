using System;
using System.Net;

namespace FentaRen
{
    /// <summary>
    /// WebClient that attaches one CookieContainer to every request, so cookies set by one response
    /// are sent with the next.
    /// </summary>
    public class HttpWebClient : WebClient
    {
        #region Variables

        private CookieContainer myContainer;
        private HttpWebRequest myRequest;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the cookies associated with this client.
        /// </summary>
        public CookieContainer Cookies
        {
            get
            {
                // Never returns null. If null was assigned, the next read creates an empty
                // container.
                if (this.myContainer == null)
                {
                    this.myContainer = new CookieContainer();
                }

                return this.myContainer;
            }
            set
            {
                this.myContainer = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns a WebRequest object for the specified resource.
        /// </summary>
        /// <param name="address">A System.Uri that identifies the resource to request.</param>
		/// <returns>A new System.Net.WebRequest object for the specified resource.</returns>
		protected override WebRequest GetWebRequest(Uri address)
        {
            // The cast works only for http and https addresses. The request is kept for the
            // GetWebResponse overrides below.
            this.myRequest = (HttpWebRequest)base.GetWebRequest(address);
            this.myRequest.CookieContainer = this.Cookies;
            return this.myRequest;
        }

        /// <summary>
        /// Returns the System.Net.WebResponse for the specified System.Net.WebRequest.
        /// </summary>
        /// <param name="request">A System.Net.WebRequest that is used to obtain the response.</param>
		/// <returns>A System.Net.WebResponse containing the response for the specified
		/// System.Net.WebRequest.</returns>
		protected override WebResponse GetWebResponse(WebRequest request)
        {
            // Uses the request kept by GetWebRequest rather than the parameter, so one client
            // serves one request at a time.
            return this.myRequest.GetResponse();
        }

        /// <summary>
        /// Returns the System.Net.WebResponse for the specified System.Net.WebRequest using
        /// the specified System.IAsyncResult.
        /// </summary>
        /// <param name="request">A System.Net.WebRequest that is used to obtain the response.</param>
        ///<param name="result">An System.IAsyncResult object obtained from a call to System.Net.WebRequest.BeginGetResponse.</param>
		/// <returns>A System.Net.WebResponse containing the response for the specified
		/// System.Net.WebRequest.</returns>
		protected override WebResponse GetWebResponse(WebRequest request,
            IAsyncResult result)
        {
            // Completes the asynchronous call on the kept request, as DownloadFileAsync expects.
            return this.myRequest.EndGetResponse(result);
        }

        #endregion
    }
}
