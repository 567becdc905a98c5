// Stand-in for the Microsoft.mshtml interop assembly: the two names the sign-in window declares; it uses none of their members.
namespace mshtml
{
    public interface IHTMLEventObj
    {
    }

    public interface HTMLDocumentEvents2_Event
    {
    }
}
