// Stand-in for the TFS client and server: only what the TFS provider's wrappers call, written from
// those calls. The user is the current OS user; services are created for this server and kept.
using System;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public TeamFoundationServer(string url)
        {
            Name = new Uri(url).AbsoluteUri.TrimEnd('/');
        }

        public string Name { get; private set; }

        public string AuthenticatedUserName { get; private set; }

        public void Authenticate()
        {
            AuthenticatedUserName = Environment.UserName;
        }

        /// <summary>
        /// The service type is created with this server as its only argument, once per server.
        /// </summary>
        public object GetService(Type serviceType)
        {
            object service;
            if (!services.TryGetValue(serviceType, out service))
            {
                service = Activator.CreateInstance(serviceType, this);
                services.Add(serviceType, service);
            }
            return service;
        }
    }
}
