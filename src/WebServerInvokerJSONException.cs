/*
 * Carries a server-reported error message together with the server's stack trace text, which
 * StackTrace returns in place of the local one, or an empty string.
 */
using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    [Serializable]
    public class WebServerInvokerJSONException : Exception
    {
        private readonly string stackTrace;

        public WebServerInvokerJSONException(String message, String stackTrace) : base(message)
        {
            this.stackTrace = stackTrace;
        }

        public override string StackTrace
        {
            get { return stackTrace ?? ""; }
        }
    }
}
