using System;

namespace GameLauncherCore
{
    /// <summary>
    /// Ordered list of mirror hosts. Requests are tried against each host in turn.
    /// </summary>
    public static class HostMirrors
    {
        /// <summary>
        /// Set replaces the whole array rather than editing it, so readers can take one snapshot
        /// and never see a half-updated list.
        /// </summary>
        private static volatile string[] hosts = new string[0];

        /// <summary>
        /// Null resets to an empty list. The caller's array is stored as is, not copied.
        /// </summary>
        public static void Set(params string[] orderedHosts) =>
            hosts = orderedHosts ?? new string[0];

        /// <summary>
        /// Mirrors worth trying for this URL. If it belongs to a known host, the
        /// same path is returned on every host in order; otherwise only the URL itself.
        /// </summary>
        public static System.Collections.Generic.List<string> Candidates(string url)
        {
            // Works on one snapshot so a concurrent Set cannot change the hosts partway through
            // the loops.
            var h = hosts;
            var list = new System.Collections.Generic.List<string>(h.Length + 1);
            if (!string.IsNullOrEmpty(url))
            {
                for (int i = 0; i < h.Length; i++)
                {
                    if (url.StartsWith(h[i], System.StringComparison.OrdinalIgnoreCase))
                    {
                        var rest = url.Substring(h[i].Length);
                        for (int j = 0; j < h.Length; j++)
                            list.Add(h[j] + rest);
                        return list;
                    }
                }
            }
            // No host matched, or the URL was null or empty, so the list holds just that value.
            list.Add(url);
            return list;
        }

        /// <summary>
        /// Adds the expected content hash as a query so mirrors cache each version
        /// separately. Only applies to absolute http(s) URLs on a configured host.
        /// </summary>
        public static string WithContentHash(string url, string expectedHash)
        {
            // Only a 32-character hex hash is appended, and never to a URL that already has a
            // query.
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(expectedHash) || expectedHash.Length != 32 ||
                url.Contains("?") || !System.Uri.TryCreate(url, System.UriKind.Absolute, out var absolute) ||
                (absolute.Scheme != System.Uri.UriSchemeHttp && absolute.Scheme != System.Uri.UriSchemeHttps))
                return url;
            foreach (var hex in expectedHash)
                if (!System.Uri.IsHexDigit(hex))
                    return url;

            bool configuredMirror = false;
            foreach (var host in hosts)
                if (url.StartsWith(host, System.StringComparison.OrdinalIgnoreCase))
                {
                    configuredMirror = true;
                    break;
                }
            if (!configuredMirror)
                return url;

            var fragment = url.IndexOf('#');
            var suffix = fragment >= 0 ? url.Substring(fragment) : String.Empty;
            var cacheKeyUrl = fragment >= 0 ? url.Substring(0, fragment) : url;
            return cacheKeyUrl + "?gl_hash=" + expectedHash.ToLowerInvariant() + suffix;
        }

        public static string NoCache(string url)
        {
            if (string.IsNullOrEmpty(url) || url.Contains("?") ||
                !url.EndsWith("VersionInfo.info", System.StringComparison.OrdinalIgnoreCase))
                return url;

            // Ticks make each request URL unique. This applies only to a VersionInfo.info URL that
            // has no query.
            return url + "?t=" + System.DateTime.UtcNow.Ticks;
        }
    }
}
