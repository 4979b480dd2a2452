/*
 * Contract for an item with a title, a raw body, a formatted body and a tag, whose rendered body
 * can differ per PostTarget.
 */
namespace Pismire.Components
{
    public interface IContent
    {
        string Title { get; set; }

        string Body { get; set; }

        string FormattedBody { get; set; }

        string RenderedBody(PostTarget target);

        string Tag { get; set; }
    }
}
