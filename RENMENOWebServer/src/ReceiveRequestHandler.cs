/*
 * Event handler signature taking a sender and ListenerEventArgs.
 */
namespace RENMENO.Web.Server
{
    public delegate void ReceiveRequestHandler(object sender, ListenerEventArgs e); 
}
