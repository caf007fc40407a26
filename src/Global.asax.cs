/*
 * Application lifecycle hooks for the web app. Startup sets the APIManager assembly name, runs
 * ServerSetup, loads server plugins and logs connection and thread settings from the web
 * configuration. Shutdown unloads the same plugins. Every request resets the shared fastJSON
 * parameters, and unhandled errors are logged.
 */
using System;
using SelraNia.Common.Logging;
using SelraNia.Common.Config;
using SelraNia.Server.Data;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Logic;

namespace SelraNia.Server.WebApp
{
    public class Global : System.Web.HttpApplication
    {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Static, so the plugins loaded in Application_Start are the ones unloaded in
        /// Application_End, even though ASP.NET creates several Global instances.
        /// </summary>
        private static readonly ServerPluginLoader _pluginLoader = new ServerPluginLoader();

        public Global()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            // Set first, before setup and plugin loading run.
            APIManager.AssemblyName = "SelraNia.Server";

            Log.GetLog().Info("Application start.");

            ServerSetup.Setup();

            _pluginLoader.LoadPlugins();

            try
            {
                // Any exception is discarded, so a failure to read or log the configuration does
                // not stop startup.
                LogEnvironmentParameters();
            }
            catch {}
        }

        protected void Session_Start(object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // fastJSON.JSON.Parameters is static and shared, so these values are set again at the
            // start of every request.
            fastJSON.JSON.Parameters.UseUTCDateTime = false;
            fastJSON.JSON.Parameters.UseEscapedUnicode = false;
            fastJSON.JSON.Parameters.ShowReadOnlyProperties = true;
            fastJSON.JSON.Parameters.UseExtensions = true;
            fastJSON.JSON.Parameters.UsingGlobalTypes = false;
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {
            // GetLastError holds the unhandled exception; it is logged but not cleared, so ASP.NET
            // still applies its own error handling.
            Log.GetLog().Error("Application error.", Server.GetLastError());
        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {
            _pluginLoader.UnloadPlugins();
            Log.GetLog().Info("Application end.");
        }

        private void LogEnvironmentParameters()
        {
            System.Configuration.Configuration configOpen = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration("~");
            // If a section is absent, the as cast gives null and the logging below throws, which
            // the empty catch in Application_Start discards.
            System.Net.Configuration.ConnectionManagementSection connMgmt = configOpen.GetSection("system.net/connectionManagement") as System.Net.Configuration.ConnectionManagementSection;
            System.Web.Configuration.ProcessModelSection processModel = configOpen.GetSection("system.web/processModel") as System.Web.Configuration.ProcessModelSection;
            System.Web.Configuration.HttpRuntimeSection httpRuntime = configOpen.GetSection("system.web/httpRuntime") as System.Web.Configuration.HttpRuntimeSection;

            // -1 is logged when there is no connectionManagement entry; otherwise only the first
            // entry's MaxConnection is shown.
            Log.GetLog().Info(string.Format("ConnectionManagement.MaxConnections: {0} (recommended 12 x #CPU).", (connMgmt.ConnectionManagement.Count == 0) ? -1 : connMgmt.ConnectionManagement[0].MaxConnection));
            Log.GetLog().Info(string.Format("ProcessModel.MaxWorkerThreads: {0} (recommended 100).", processModel.MaxWorkerThreads));
            Log.GetLog().Info(string.Format("ProcessModel.MaxIOThreads: {0} (recommended 100).", processModel.MaxIOThreads));
            Log.GetLog().Info(string.Format("HttpRuntime.MinFreeThreads: {0} (recommended 88 x #CPU).", httpRuntime.MinFreeThreads));
            Log.GetLog().Info(string.Format("HttpRuntime.MinFreeLocalRequestFreeThreads: {0} (recommended 76 x #CPU).", httpRuntime.MinLocalRequestFreeThreads));
            Log.GetLog().Info(string.Format("HttpRuntime.AppRequestQueueLimit: {0} (recommended 1000+).", httpRuntime.AppRequestQueueLimit));
            // The version text from ConfigLogic is the last line of the environment log.
            Log.GetLog().Info(string.Format(ConfigLogic.GetVersion()));

        }
    }
}
