// Stand-in for mshtml (Microsoft.mshtml.dll, Internet Explorer's document model): the members that 004
// GoogleAuthDialog calls on the web browser's document. This is not mshtml; see the README.
namespace mshtml
{
    public interface IHTMLElement
    {
    }

    public interface HTMLInputElement : IHTMLElement
    {
        string value { get; set; }
    }

    public interface HTMLDocument
    {
        IHTMLElement getElementById(string v);
    }
}
