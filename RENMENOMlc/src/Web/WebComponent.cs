using System;
using System.IO;
using RENMENO.Diagnostics;
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Web.Server;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    ///     Class for web component that store the manager(s), the <code>WebServer</code>, etc.
    /// </summary>
    public class WebComponent
    {
        /// <summary>
        ///     WWW server.
        /// </summary>
        private readonly WebServer _server;


        /// <summary>
        ///     Site manager.
        /// </summary>
        private readonly SiteManager _siteManager;

        /// <summary>
        ///     WWW server listening port.
        /// </summary>
        private int _portIPv4;

        /// <summary>
        ///     IPv6 server listening port.
        /// </summary>
        private int _portIPv6;

        /// <summary>
        ///     Inits the web component.
        /// </summary>
        /// <param name="portIPv4"> Listening port. </param>
        /// <param name="portIPv6"> IPv6 Listening port. </param>
        /// <param name="wwwFullRootDirectory"> Full path of www directory. </param>
        /// <param name="accessHandler"> <code>IAccessHandler</code> reference. </param>
        public WebComponent(int portIPv4, int portIPv6, string wwwFullRootDirectory, IAccessHandler accessHandler)
        {
            // The ports are stored so that Restart() can later rebind to the same values.
            _portIPv4 = portIPv4;
            _portIPv6 = portIPv6;
            // The server must exist before the site managers, because the SiteManager constructor
            // receives it.
            _server = new WebServer(portIPv4, portIPv6, wwwFullRootDirectory);

            // create SiteManager
            _siteManager = new SiteManager(_server, accessHandler, new SiteManagerConfiguration(
                wwwFullRootDirectory,
                Path.Combine(wwwFullRootDirectory, "culture"),
                "/culture"));

            // create RPC SiteManager
            var rpcSiteManager = new RpcSiteManager();
            // The RPC manager shares the www root and culture directory but uses the "/rpc" prefix
            // in place of "/culture". It is configured through a setter rather than the
            // constructor and gets no access handler here.
            rpcSiteManager.SetSiteManagerConfiguration(new SiteManagerConfiguration(
                wwwFullRootDirectory,
                Path.Combine(wwwFullRootDirectory, "culture"),
                "/rpc"));

            // add ISiteManager
            _server.SetDefaultSiteManager(_siteManager);
            // The RPC manager is registered before the normal site manager. The normal manager is
            // also set as the default, so it is reachable both ways. Keep this registration order
            // when adding managers.
            _server.AddSiteManager(rpcSiteManager);
            _server.AddSiteManager(_siteManager);
        }

        /// <summary>
        ///     Gets the server.
        /// </summary>
        /// <value> Returns the web server. </value>
        public WebServer Server
        {
            get { return _server; }
        }

        /// <summary>
        ///     Gets site manager.
        /// </summary>
        /// <value> Returns the site manager. </value>
        public SiteManager SiteManager
        {
            get { return _siteManager; }
        }
        
        /// <summary>
        ///     Restarts the component.
        /// </summary>
        public void Restart()
        {
            Logging.WriteLine(MessageType.Informational,
                              String.Format("Invoked Webserver restart on IPv4 port {0} and IPv6 port {1}",
                                            _portIPv4, _portIPv6));
            // IPv4 is restarted first, then IPv6, each on the last stored port.
            _server.RestartIPv4(_portIPv4);
            _server.RestartIPv6(_portIPv6);
        }

        /// <summary>
        ///     Restarts WWW component on the specified IPv4 port.
        /// </summary>
        /// <param name="port">Listening port.</param>
        public void Restart(Int32 port)
        {
            // The new port is stored before restarting, so a later Restart() without arguments
            // reuses it. For example, after Restart(8080), Restart() binds IPv4 to 8080 again.
            _portIPv4 = port;
            Logging.WriteLine(MessageType.Informational,
                              String.Format("Invoked Webserver restart on IPv4 port {0}", _portIPv4));
            _server.RestartIPv4(_portIPv4);
        }

        /// <summary>
        /// 	Restarts IPv6 WWW component on the specified port.
        /// </summary>
        /// <param name="port">Listening port.</param>
        public void RestartIPv6(Int32 port)
        {
            // The new port is stored, so a later parameterless Restart() binds IPv6 to this port.
            _portIPv6 = port;
            Logging.WriteLine(MessageType.Informational,
                              String.Format("Invoked Webserver restart on IPv6 port {0}", _portIPv6));
            _server.RestartIPv6(_portIPv6);
        }


        /// <summary>
        ///     Shuts down the WWW server component.
        /// </summary>
        public void ShutDown()
        {
            _server.Terminate();
        }

        /// <summary>
        ///     Starts the WWW server component.
        /// </summary>
        public void Start()
        {
            // The logged ports are the stored values, which any Restart call with a port may have
            // changed since construction.
            Logging.WriteLine(MessageType.Informational,
                              String.Format("Invoked Webserver startup on port {0} / {1}", _portIPv4, _portIPv6));
            _server.Start();
        }
    }
}
