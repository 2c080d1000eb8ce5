/*
 * Pairs a page's required access level with an optional build delegate. A page counts as dynamic
 * only when a delegate is set, and the delegate can be assigned only through a constructor.
 */
using nSecurity;

namespace nWebBox.Webserver.Html
{
    public class PageProperties
    {
        #region Properties

        private AccessLevels _AccessLevel;
        public AccessLevels AccessLevel
        {
            get { return _AccessLevel; }
            set { _AccessLevel = value; }
        }

        public bool IsDynamic
        {
            get { return ( BuildMethod != null ); }
        }

        private BuildMethodDelegate _BuildMethod;
        public BuildMethodDelegate BuildMethod
        {
            get { return _BuildMethod; }
            private set { _BuildMethod = value; }
        }

        #endregion

        #region Constructor

        public PageProperties()
        {
            // Leaves AccessLevel at the default value of AccessLevels, so a page made this way is
            // static.
            BuildMethod = null;
        }

        public PageProperties( AccessLevels AccessLevel, BuildMethodDelegate BuildMethod )
        {
            this.AccessLevel = AccessLevel;
            this.BuildMethod = BuildMethod;
        }

        #endregion
    }
}
