/*
 * Error callback signature: numeric code, user message, technical message, stack trace.
 */
namespace PanoramaVideoDemo
{
    public delegate void ErrorCallbackDel(int errorCode, string userMsg, string techMsg, string stackTrace);
}
