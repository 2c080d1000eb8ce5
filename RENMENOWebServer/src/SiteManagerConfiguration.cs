/*
 * Holds a site's settings: the web root and culture directories, the domains it answers to, and
 * flags for remote and multiple access. Both directories default to relative paths under the
 * working directory unless the three-argument constructor or the setters replace them. Domains
 * added through AddDomain are kept free of duplicates.
 */
using System.Collections.Generic;
using System.IO;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Represent Site Manager Configuration.
    /// </summary>
    public class SiteManagerConfiguration
    {
        /// <summary>
        /// False by default, unlike _externalAccess below, which starts true.
        /// </summary>
        private bool _multipleAccess;
        /// <summary>
        /// Built with the platform separator, e.g. "./culture/" where the separator is '/'.
        /// </summary>
        private string _cultureDirectory = string.Concat(".", Path.DirectorySeparatorChar, "culture", Path.DirectorySeparatorChar);
        private List<string> _domains = new List<string>();
        private bool _externalAccess = true;
        private string _rootDirectory = string.Concat(".", Path.DirectorySeparatorChar);

        /// <summary>
        ///   Initializes a new instance of the <see cref="SiteManagerConfiguration" /> class.
        /// </summary>
        public SiteManagerConfiguration(string rootDirectory, string cultureDirectory, string domain)
        {
            // Values are stored as given, with no check for null or a trailing separator.
            _rootDirectory = rootDirectory;
            _cultureDirectory = cultureDirectory;
            AddDomain(domain);
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SiteManagerConfiguration" /> class.
        /// </summary>
        public SiteManagerConfiguration()
        {
        }

        /// <summary>
        ///   Get/Set whether to allow access on remote machines
        /// </summary>
        public bool AllowExternalAccess
        {
            get { return _externalAccess; }
            set { _externalAccess = value; }
        }

        /// <summary>
        ///   Get/Set whether to allow Multiple access
        /// </summary>
        public bool AllowMultipleAccess
        {
            get { return _multipleAccess; }
            set { _multipleAccess = value; }
        }

        /// <summary>
        ///   Gets finesse web culture directory
        /// </summary>
        public string CultureDirectory
        {
            get { return _cultureDirectory; }
        }

        /// <summary>
        ///   Gets List of Domains
        /// </summary>
        public List<string> Domains
        {
            // Returns the backing list itself, so additions made directly through it skip
            // AddDomain's duplicate check.
            get { return _domains; }
        }

        /// <summary>
        ///   Gets Root Directory for finesse web where web files are placed
        /// </summary>
        public string RootDirectory
        {
            get { return _rootDirectory; }
        }

        /// <summary>
        ///   Add Domain
        /// </summary>
        public void AddDomain(string domain)
        {
            // List.Contains compares strings exactly, so "Site" and "site" are both kept.
            if (!_domains.Contains(domain))
            {
                _domains.Add(domain);
            }
        }

        /// <summary>
        ///   Remove Domain
        /// </summary>
        public void RemoveDomain(string domain)
        {
            // Removing a domain that isn't listed does nothing.
            if (_domains.Contains(domain))
            {
                _domains.Remove(domain);
            }
        }

        /// <summary>
        ///   Sets restful web culture directory
        /// </summary>
        public void SetCultureDirectory(string cultureDirectory)
        {
            _cultureDirectory = cultureDirectory;
        }

        /// <summary>
        ///   Sets Root Directory where restful web files are placed
        /// </summary>
        public void SetRootDirectory(string rootDirectory)
        {
            _rootDirectory = rootDirectory;
        }
    }
}
