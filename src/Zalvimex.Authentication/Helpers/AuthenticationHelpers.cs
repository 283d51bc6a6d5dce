/*
 * Reduces an absolute URI to its scheme and host, which is used as a prefix for issuer checks.
 */
using System;

namespace Zalvimex.Authentication.Helpers
{
    internal static class AuthenticationHelpers
    {
        
        public static string GetAuthorityDomainFromAbsoluteUri(string uri)
        {
            Uri theUri =  new Uri(uri, UriKind.Absolute);
            
            // A bare "/" path only loses its trailing slash; any other path, such as "/realms/a",
            // is removed.
            return theUri.AbsolutePath == "/" ? theUri.AbsoluteUri.TrimEnd('/') : theUri.AbsoluteUri.Replace(theUri.AbsolutePath, "");
        }
    }
}
