/*
 * The two login states: logged in or logged out.
 */
namespace RENMENO.Web.Server
{
    public enum LoginStates
    {
        LoggedIn,
        LoggedOut
    }
}
