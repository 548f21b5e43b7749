/*
 * Accepts a server address only if, after normalization, it has no spaces, parses as an absolute
 * URI, uses http or net.tcp, and has a path of just "/".
 */
using System;

namespace Welletec.Pilot.Converter
{
    class ConnectionStringValidator
    {
        public static bool IsValidUrl(string url)
        {
            var normalized = NormalizeUri(url);
            if (normalized.Contains(" "))
                return false;
            Uri uri;
            if (Uri.TryCreate(normalized,UriKind.Absolute,out uri) == false)
            {
                return false;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeNetTcp)
            {
                return false;
            }
            return uri.AbsolutePath == "/";
        }

        public static string NormalizeUri(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) == false || Uri.CheckHostName(uri.Host) == UriHostNameType.Unknown)
            {
                return Uri.UriSchemeNetTcp + Uri.SchemeDelimiter + url;
            }
            return url;
        }
    }
}
