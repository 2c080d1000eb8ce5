/*
 * Describes one named action: the access level it requires and the pages to return to after it
 * succeeds or fails. Callers either pass the name and level to the constructor, or use the
 * parameterless one and set the properties afterwards.
 */
using System;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    /// The action info class
    /// </summary>
    public class ActionInfo
    {
        private string _accessLevel = String.Empty;
        private string _name = String.Empty;
        /// <summary>
        /// Default pages stay in place until a caller sets others: failure goes to error.htm and
        /// success to index.htm, whichever constructor is used.
        /// </summary>
        private string _returnPageOnFailure = "error.htm";
        private string _returnPageOnSuccess = "index.htm";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">name of the action</param>
        /// <param name="accessLevel">acces level for that action</param>
        public ActionInfo(string name, string accessLevel)
        {
            // Values are stored as given; a null name or level is kept and later returned by the
            // properties.
            _name = name;
            _accessLevel = accessLevel;
        }

        /// <summary>
        /// Standard constructor needed for serilization
        /// </summary>
        public ActionInfo()
        {
        }

        /// <summary>
        /// Gets or sets AccessLevel
        /// </summary>
        public string AccessLevel
        {
            get { return _accessLevel; }
            set { _accessLevel = value; }
        }

        /// <summary>
        /// Gets or sets name of the action
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets ReturnPageOnFailure
        /// </summary>
        public string ReturnPageOnFailure
        {
            get { return _returnPageOnFailure; }
            set { _returnPageOnFailure = value; }
        }

        /// <summary>
        /// Gets or sets ReturnPageOnSuccess
        /// </summary>
        public string ReturnPageOnSuccess
        {
            get { return _returnPageOnSuccess; }
            set { _returnPageOnSuccess = value; }
        }
    }
}
