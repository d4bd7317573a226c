// A stand-in for Microsoft.Web.Administration's ServerManager (IIS administration, not served by NuGet):
// only the members TaskHelper calls. There is no IIS here, so it knows no sites.
using System;
using System.Collections.Generic;
using System.Net;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Entry to the web server's configuration.
    /// </summary>
    public class ServerManager : IDisposable
    {
        public SiteCollection Sites { get; } = new SiteCollection();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The sites of the web server, by name.
    /// </summary>
    public class SiteCollection
    {
        private readonly Dictionary<string, Site> _sites = new Dictionary<string, Site>(StringComparer.OrdinalIgnoreCase);

        public Site this[string name] => _sites.TryGetValue(name ?? string.Empty, out Site site) ? site : null;
    }

    /// <summary>
    /// A web site with its bindings.
    /// </summary>
    public class Site
    {
        public List<Binding> Bindings { get; } = new List<Binding>();
    }

    /// <summary>
    /// A protocol and end point a site listens on.
    /// </summary>
    public class Binding
    {
        public string Protocol { get; set; }
        public IPEndPoint EndPoint { get; set; }
    }
}
