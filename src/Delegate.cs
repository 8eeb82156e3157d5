/*
 * Declares a callback type taking a single string message, returning nothing.
 */
namespace PELDEBEX.Deploy.ClientDownload
{
    public delegate void MessageReceivedDelegate(string msg);
}
