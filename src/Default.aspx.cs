/*
 * Serves an installer download: the page reads a version from the first query-string value and
 * picks a prerequisite set from the browser's user agent. It then asks the DownloadHelper
 * singleton for a matching DownloadItem. DownloadHelper finds that item by building an XPath query
 * over an XML file it keeps in memory and reloads when a FileSystemWatcher reports a write;
 * loading and querying share one lock. The item's bytes are read from disk once, then held in the
 * ASP.NET cache under the file's full path until the file changes or the entry goes unused for the
 * timeout. A DownloadException shows its message to the user, and any other failure shows a
 * generic error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelraNia.Common.Logging;
using System.IO;
using SelraNia.Server;
using System.Web.Security;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Default
    /// </summary>
    public class Download_Client_Default : System.Web.UI.Page
    {
        #region Fields

        /// <summary>
        /// Sliding expiration for cached file bytes, in minutes; it becomes new TimeSpan(0, 20, 0)
        /// when the bytes are inserted into the cache.
        /// </summary>
        private const int cacheTimeout = 20;
        private const string contentDisposition = "content-disposition";
        /// <summary>
        /// Format for the Content-Disposition value; {0} receives the escaped file name, so the
        /// browser saves the body as a file instead of displaying it.
        /// </summary>
        private const string attachmentFilename = "attachment; filename={0}";
        private const string contentLength = "content-length";
        /// <summary>
        /// Generic binary type, so the browser treats the body as opaque data to save.
        /// </summary>
        private const string contentType = "application/octet-stream";
        /// <summary>
        /// Token searched for in the user agent; when it is present, the smaller prerequisite set
        /// is requested.
        /// </summary>
        private const string dotNetClr2 = ".NET CLR 2.0.50727";
        /// <summary>
        /// Prerequisite set used when the token is found; every prerequisite not in this array is
        /// queried as False, so only entries whose Framework value is False match.
        /// </summary>
        private readonly DownloadHelper.Prerequisite[] minPrerequisites = new DownloadHelper.Prerequisite[]
		{
			DownloadHelper.Prerequisite.VstoRuntime,
			DownloadHelper.Prerequisite.OfficePia
		};

        /// <summary>
        /// Prerequisite set used when the token is missing; a match must have all three
        /// prerequisites set to True.
        /// </summary>
        private readonly DownloadHelper.Prerequisite[] allPrerequisites = new DownloadHelper.Prerequisite[]
		{
			DownloadHelper.Prerequisite.Framework,
			DownloadHelper.Prerequisite.VstoRuntime,
			DownloadHelper.Prerequisite.OfficePia
		};

        #endregion Fields

        #region Methods

        /// <summary>
        /// Page_Loads the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            LoadPage();
        }

        /// <summary>
        /// Loads the page.
        /// </summary>
        private void LoadPage()
        {
            Log.GetLog().Debug(string.Format("Request URL: {0}.", Request.RawUrl));

            // A missing or unparseable version comes back as 0.0, which the next check treats as
            // the signal to stop.
            Version requestedVersion = GetVersion();

            Log.GetLog().Debug(string.Format("Version requested: {0}.", requestedVersion));

            // Any version with Major 0 ends the request here, whether it was parsed from the query
            // string or defaulted.
            if (requestedVersion.Major == 0)
            {
                // Response.End stops the page at this point, so no lookup, error text or download
                // follows and the client gets an empty response.
                Response.End();
            }

            // Both stay null unless the steps below succeed; the final check relies on that to
            // decide whether to stream anything.
            DownloadItem item = null;
            byte[] data = null;

            try
            {
                // Example: a user agent with the token and ?v=2.1 asks for version 2.1 with only
                // VstoRuntime and OfficePia set to True.
                item = DownloadHelper.Instance.GetItem(requestedVersion, IsDotNetInstalled() ? minPrerequisites : allPrerequisites);

                if (item == null)
                {
                    throw new Exception("Failed to get download item.");
                }

                Log.GetLog().Debug(string.Format("Download item: {0}.", item.Name));

                if (item.Info == null)
                {
                    throw new Exception("Item doesn't contain file info.");
                }

                // Bytes are cached under the file's full path, so requests that resolve to the
                // same file share one entry whatever version or prerequisites led there.
                data = Cache[item.Info.FullName] as byte[];

                if (data == null)
                {
                    // On a cache miss the whole file is read into memory before it is inserted.
                    data = item.GetBytes();

                    // The CacheDependency evicts the entry when the file changes, and the sliding
                    // TimeSpan evicts it once the timeout passes with no request reading it; there
                    // is no fixed expiry time.
                    Cache.Insert(
                        item.Info.FullName,
                        data,
                        new System.Web.Caching.CacheDependency(item.Info.FullName),
                        System.Web.Caching.Cache.NoAbsoluteExpiration,
                        new TimeSpan(0, cacheTimeout, 0));

                    Log.GetLog().Debug("Added to cache.");
                }
                else
                {
                    Log.GetLog().Debug("Got from cache.");
                }

                Log.GetLog().Debug(string.Format("File length: {0}.", item.Info.Length));
            }
            catch (DownloadException exc)
            {
                // DownloadException messages are written to the response as they are, for example
                // "No downloads found for version 2.1.".
                Log.GetLog().Error(exc.Message, exc);

                Response.Write(exc.Message);
            }
            catch (Exception exc)
            {
                // Every other failure gets the generic text, including the FileNotFoundException
                // DownloadItem throws for a missing file; details only go to the log.
                Log.GetLog().Error(exc.Message, exc);

                Response.Write("Unexpected error. Please, contact system administrator.");
            }

            // data stays null if GetBytes threw after the item was found, and then only the error
            // text is sent.
            if (item != null && data != null)
            {
                // Info.Name is the file name on disk, not the Name node from the configuration.
                StartDownload(item.Info.Name, item.Info.Length, data);
            }
        }

        /// <summary>
        /// Determines whether [is dot net installed].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is dot net installed]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsDotNetInstalled()
        {
            // A null user agent counts as a missing token, which selects the full prerequisite
            // set.
            return Page.Request.UserAgent != null && Page.Request.UserAgent.Contains(dotNetClr2);
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns></returns>
        private Version GetVersion()
        {
            try
            {
                // Only the first query-string value is read, whatever its key; for example,
                // ?v=2.1.3 gives 2.1.3.
                return new Version(Page.Request.QueryString[0]);
            }
            catch
            {
                // Any failure yields 0.0: no query string makes the indexer throw, and text that
                // Version cannot parse throws too.
                return new Version();
            }
        }

        /// <summary>
        /// Starts the download.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="length">The length.</param>
        /// <param name="data">The data.</param>
        private void StartDownload(string filename, long length, byte[] data)
        {
            // Nothing is written for a client that has already disconnected.
            if (!Response.IsClientConnected)
            {
                return;
            }

            // Clear drops any output already buffered for the page, so the body holds only the
            // file bytes.
            Response.Clear();

            // EscapeDataString percent-encodes the name; for example, "My Setup.exe" becomes
            // "My%20Setup.exe".
            Response.AddHeader(contentDisposition, string.Format(attachmentFilename, Uri.EscapeDataString(filename)));
            Response.AddHeader(contentLength, length.ToString());
            Response.ContentType = contentType;
            Response.BinaryWrite(data);
        }

        #endregion Methods
    }

    /// <summary>
    /// Exception whose message the page shows to the downloading user; every constructor rejects a
    /// null or empty message with ArgumentException.
    /// </summary>
    public class DownloadException : ApplicationException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadException"/> class.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="objects">The objects.</param>
        public DownloadException(string format, params object[] objects)
            : this(string.Format(format, objects))
        {
            // The chained constructor has already formatted the message before these checks run;
            // objects must hold at least one value, so a call with no format arguments throws.
            ExceptionHelper.ThrowIfNullOrEmpty(format, "format");
            ExceptionHelper.ThrowIfNullOrEmpty(objects, "objects");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public DownloadException(string message)
            : base(message)
        {
            ExceptionHelper.ThrowIfNullOrEmpty(message, "message");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public DownloadException(string message, Exception innerException)
            : base(message, innerException)
        {
            ExceptionHelper.ThrowIfNullOrEmpty(message, "message");
            // Unlike the base class, this constructor requires an inner exception.
            ExceptionHelper.ThrowIfNull(innerException, "innerException");
        }

        #endregion Constructors
    }

    /// <summary>
    /// Lazy singleton that keeps the download configuration XML in memory and turns a version plus
    /// a prerequisite set into a DownloadItem by querying it.
    /// </summary>
    public class DownloadHelper
    {
        #region Enums

        /// <summary>
        /// Member names are used as XML element names through ToString, so renaming a member
        /// changes the XPath the configuration must match.
        /// </summary>
        private enum ConfigNode
        {
            Download,
            Name,
            Version,
            Path,
            Prerequisites,
            Framework,
            VstoRuntime,
            OfficePia,
        }

        /// <summary>
        /// Values are pinned to the matching ConfigNode members, so casting a Prerequisite to
        /// ConfigNode gives its element name; a new member needs a ConfigNode entry of the same
        /// name.
        /// </summary>
        public enum Prerequisite
        {
            Framework = (int)ConfigNode.Framework,
            VstoRuntime = (int)ConfigNode.VstoRuntime,
            OfficePia = (int)ConfigNode.OfficePia
        }

        #endregion Enums

        #region Fields

        /// <summary>
        /// Used only when there is no HTTP context, combined with the current directory.
        /// </summary>
        private const string configFilename = "Downloads.xml";
        private string configPath;
        private System.IO.FileSystemWatcher configWatcher;
        private System.Xml.XmlDocument configuration;
        /// <summary>
        /// Set when a reload after a file change fails; the Configuration getter then retries the
        /// load the next time it is read.
        /// </summary>
        private bool isDirty;
        private static DownloadHelper instance;
        /// <summary>
        /// Guards singleton creation only; syncRoot separately guards loading and querying the
        /// document.
        /// </summary>
        private static readonly object instanceLock = new object();
        private object syncRoot = new object();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="DownloadHelper"/> class from being created.
        /// </summary>
        private DownloadHelper()
        {      
            // Within a request, the path comes from the context parameter MappedPathDownload and
            // defaults to empty; with no context, it is Downloads.xml in the current directory.
            if (HttpContext.Current != null)
            {
                configPath = Server.Utilities.HttpContextUtils.GetParameterFromContextParams<string>("MappedPathDownload", "");
            }
            else
            {
                configPath = (Path.Combine(Directory.GetCurrentDirectory(), configFilename));
            }

            configuration = new System.Xml.XmlDocument();
            
            // At construction a load failure throws, so a bad file makes Instance fail; a missing
            // file is skipped and leaves an empty document, so no lookup ever matches.
            LoadConfiguration(configPath, true);
            // The watcher is created after the first load, and a failure to create it also makes
            // construction throw.
            CreateWatcher(configPath);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static DownloadHelper Instance
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // If the constructor throws, instance stays null and the next access tries again.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new DownloadHelper();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public System.Xml.XmlDocument Configuration
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get
            {
                // Retries a reload that failed after a change, for instance one made while the
                // file was still being written.
                if (isDirty)
                {
                    LoadConfiguration(configPath, false);
                }

                return configuration;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="prerequisites">The prerequisites.</param>
        /// <returns></returns>
        public DownloadItem GetItem(Version version, Prerequisite[] prerequisites)
        {
            // Both checks throw ArgumentException, which the page reports with its generic
            // message.
            ExceptionHelper.ThrowIfNull(version, "version");
            ExceptionHelper.ThrowIfNullOrEmpty(prerequisites, "prerequisites");

            System.Xml.XmlNode node = GetItemNode(version, prerequisites);

            // No Download element matched both the version and the exact set of prerequisite
            // flags.
            if (node == null)
            {
                throw new DownloadException("No downloads found for version {0}.", version);
            }

            // Name and Path must be child elements of the matched Download element; if either is
            // missing, GetNodeValue throws DownloadException.
            string name = GetNodeValue(node, ConfigNode.Name);
            string path = GetNodeValue(node, ConfigNode.Path);

            // The DownloadItem constructor checks that Path names an existing file.
            return new DownloadItem(name, version, path);
        }

        /// <summary>
        /// Loads the configuration.
        /// </summary>
        private void LoadConfiguration(string path, bool throwIfFailed)
        {
            lock (syncRoot)
            {
                // A missing file is skipped without error and leaves the current document and
                // isDirty unchanged.
                if (File.Exists(path))
                {
                    try
                    {
                        configuration.Load(path);
                        // Cleared only after a successful load.
                        isDirty = false;
                    }
                    catch (Exception exc)
                    {
                        // The constructor passes true, so a startup failure throws; the watcher
                        // and the dirty-reload path pass false and only mark the document for
                        // retry.
                        if (throwIfFailed)
                        {
                            throw new DownloadException("Failed to load configuration file. See inner exception.", exc);
                        }
                        else
                        {
                            isDirty = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the watcher.
        /// </summary>
        /// <param name="path">The path.</param>
        private void CreateWatcher(string path)
        {
            try
            {
                string dir = Path.GetDirectoryName(path);
                string file = Path.GetFileName(path);

                configWatcher = new FileSystemWatcher(dir, file);
                configWatcher.Changed += new FileSystemEventHandler(configWatcher_Changed);
                // Only LastWrite changes raise Changed, and the filter argument limits events to
                // the configuration file itself.
                configWatcher.NotifyFilter = NotifyFilters.LastWrite;
                configWatcher.EnableRaisingEvents = true;
            }
            catch (Exception exc)
            {
                throw new DownloadException("Failed to create file system watcher. See inner exception.", exc);
            }
        }

        /// <summary>
        /// Handles the Changed event of the configWatcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="FileSystemEventArgs"/> instance containing the event data.</param>
        private void configWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Runs on a watcher thread; the lock in LoadConfiguration keeps it from loading while
            // a query is reading the document.
            LoadConfiguration(configPath, false);
        }

        /// <summary>
        /// Gets First Level Element.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        private System.Xml.XmlNode GetItemNode(Version version, Prerequisite[] prerequisites)
        {
            string xpath = GetXPath(version, prerequisites);
            return GetXmlNode(xpath);
        }

        /// <summary>
        /// Gets the node value.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="configNode">The config node.</param>
        /// <returns></returns>
        private string GetNodeValue(System.Xml.XmlNode parent, ConfigNode configNode)
        {
            // The enum member's name is searched for as a child element of parent.
            System.Xml.XmlNode node = parent.SelectSingleNode(configNode.ToString());

            if (node == null)
            {
                throw new DownloadException("Configuration node {0} not found.", configNode);
            }

            return node.InnerText;
        }

        /// <summary>
        /// Gets the XML node.
        /// </summary>
        /// <param name="xPath">The x path.</param>
        /// <returns></returns>
        private System.Xml.XmlNode GetXmlNode(string xPath)
        {
            lock (syncRoot)
            {
                // Reading Configuration may reload a dirty document here; Monitor locks are
                // re-entrant, so the nested lock in LoadConfiguration does not block this thread.
                return Configuration.SelectSingleNode(xPath);
            }
        }

        /// <summary>
        /// Gets the x path.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="prerequisites">The prerequisites.</param>
        /// <returns></returns>
        private string GetXPath(Version version, Prerequisite[] prerequisites)
        {
            string[] conditions = GetXPathConditions(version, prerequisites);
            // Example: version 2.1 with VstoRuntime and OfficePia gives //Download[Version='2.1'
            // and Prerequisites/Framework='False' and Prerequisites/VstoRuntime='True' and
            // Prerequisites/OfficePia='True'].
            return string.Format("//{0}[{1}]", ConfigNode.Download, string.Join(" and ", conditions));
        }

        /// <summary>
        /// Gets the x path conditions.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="prerequisites">The prerequisites.</param>
        /// <returns></returns>
        private string[] GetXPathConditions(Version version, Prerequisite[] prerequisites)
        {
            List<Prerequisite> selectedPrerequisites = new List<Prerequisite>(prerequisites);
            List<string> conditions = new List<string>();

            // Version is compared as the text from Version.ToString, so 2.1 does not match an
            // entry written as 2.1.0.
            conditions.Add(GetXPathCondition(ConfigNode.Version, version));

            // Every Prerequisite member adds a condition, in value order; a listed member must be
            // True and an unlisted one False, so only the exact set matches.
            foreach (Prerequisite prerequisite in Enum.GetValues(typeof(Prerequisite)))
            {
                bool value = selectedPrerequisites.Contains(prerequisite);
                // bool formats as True or False, so the configuration must use that
                // capitalisation.
                conditions.Add(GetXPathCondition(ConfigNode.Prerequisites, (ConfigNode)prerequisite, value));
            }

            return conditions.ToArray();
        }

        /// <summary>
        /// Gets the x path condition.
        /// </summary>
        /// <param name="configNode">The config node.</param>
        /// <param name="nodeValue">The node value.</param>
        /// <returns></returns>
        private string GetXPathCondition(ConfigNode configNode, object nodeValue)
        {
            return GetXPathCondition(configNode.ToString(), nodeValue);
        }

        /// <summary>
        /// Gets the x path condition.
        /// </summary>
        /// <param name="configNode1">The config node1.</param>
        /// <param name="configNode2">The config node2.</param>
        /// <param name="nodeValue">The node value.</param>
        /// <returns></returns>
        private string GetXPathCondition(ConfigNode configNode1, ConfigNode configNode2, object nodeValue)
        {
            return GetXPathCondition(string.Format("{0}/{1}", configNode1, configNode2), nodeValue);
        }

        /// <summary>
        /// Gets the x path condition.
        /// </summary>
        /// <param name="configNode">The config node.</param>
        /// <param name="nodeValue">The node value.</param>
        /// <returns></returns>
        private string GetXPathCondition(string configNode, object nodeValue)
        {
            // The value is placed between single quotes as its ToString text.
            return string.Format("{0}='{1}'", configNode, nodeValue);
        }

        #endregion Methods
    }

    /// <summary>
    /// Argument checks shared by the classes here; each one throws on failure and returns nothing.
    /// </summary>
    internal sealed class ExceptionHelper
    {
        #region Methods

        /// <summary>
        /// Throws if null.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="name">The name.</param>
        public static void ThrowIfNull(object argument, string name)
        {
            if (argument == null)
            {
                // A null argument raises ArgumentException carrying the parameter name, not
                // ArgumentNullException.
                throw new ArgumentException("Argument can't be null.", name);
            }
        }

        /// <summary>
        /// Throws if null or empty.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="name">The name.</param>
        public static void ThrowIfNullOrEmpty(string argument, string name)
        {
            ThrowIfNull(argument, name);

            if (argument.Length == 0)
            {
                throw new ArgumentException("Argument can't be empty.", name);
            }
        }

        /// <summary>
        /// Throws if null or empty.
        /// </summary>
        /// <param name="argument">The argument.</param>
        /// <param name="name">The name.</param>
        public static void ThrowIfNullOrEmpty(Array argument, string name)
        {
            ThrowIfNull(argument, name);

            if (argument.Length == 0)
            {
                throw new ArgumentException("Argument can't be empty.", name);
            }
        }

        /// <summary>
        /// Throws if file not found.
        /// </summary>
        /// <param name="path">The path.</param>
        public static void ThrowIfFileNotFound(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File not found.", path);
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// One downloadable file: the configured name, the requested version and a FileInfo for the
    /// path, which must exist when the item is built.
    /// </summary>
    public class DownloadItem
    {
        #region Fields

        private string name;
        private Version version;
        private System.IO.FileInfo info;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadItem"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="version">The version.</param>
        /// <param name="path">The path.</param>
        public DownloadItem(string name, Version version, string path)
        {
            ExceptionHelper.ThrowIfNullOrEmpty(name, "name");
            ExceptionHelper.ThrowIfNull(version, "version");
            ExceptionHelper.ThrowIfNullOrEmpty(path, "path");
            // The file must exist now; GetBytes checks again because the file may be removed
            // before it is read.
            ExceptionHelper.ThrowIfFileNotFound(path);

            this.name = name;
            this.version = version;
            info = new FileInfo(path);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get { return name; }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public Version Version
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get { return version; }
        }

        /// <summary>
        /// Gets the info.
        /// </summary>
        /// <value>The info.</value>
        public FileInfo Info
        {
            [System.Diagnostics.DebuggerNonUserCode]
            get { return info; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            // Throws FileNotFoundException if the file was removed after the item was created.
            ExceptionHelper.ThrowIfFileNotFound(info.FullName);

            byte[] data;

            using (System.IO.FileStream fs = File.Open(info.FullName, FileMode.Open, FileAccess.Read))
            {
                if (fs == null) return null;

                // The buffer is sized from the stream length at the moment the file is opened.
                data = new byte[fs.Length];
                int read = 0, count;
                // Read may return fewer bytes than requested, so the loop continues until the
                // buffer is full or Read returns 0 at end of file; in that case the unread tail
                // stays zero.
                while (read < data.Length && (count = fs.Read(data, read, data.Length - read)) > 0)
                {
                    read += count;
                }
                fs.Close();
            }

            return data;
        }

        #endregion Methods
    }
}
