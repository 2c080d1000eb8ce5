/*
 * Marks a method with the name of the action it handles; the attribute may only be placed on
 * methods.
 */
using System;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    ///   A class to define a method a action method
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ActionMethodAttribute : Attribute
    {
        #region Fields

        /// <summary>
        /// Readonly, so the action name cannot change after the attribute is created; a null name
        /// is stored as passed.
        /// </summary>
        private readonly string _actionName;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the ActionMethodAttribute class.
        /// </summary>
        /// <param name="actionName">
        /// name of the action
        /// </param>
        public ActionMethodAttribute(string actionName)
        {
            _actionName = actionName;
        }

        #endregion

        #region Properties

        /// <summary>
        ///   Gets ActionName.
        /// </summary>
        public string ActionName
        {
            get { return _actionName; }
        }

        #endregion
    }
}
