// Stand-in for the maker's Seldavio.Web.Gms.ObjectModel.Api library, which can't be had:
// only the exception WebServerInvoker throws for an expired session.
using System;

namespace Seldavio.Web.Gms.ObjectModel.Api
{
    public class SessionExpiredException : Exception
    {
        public SessionExpiredException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
