/*
 * Contract for a text editor web control. On top of ITextControl it sets size, rows and columns,
 * reports rich-text and browser support, returns client script strings for reading, bookmarking,
 * inserting and updating content and for focusing, and accepts named configuration options.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Pismire.UI
{
    public interface ITextEditorControl : ITextControl
    {
        Unit Height { get; set; }

        Unit Width { get; set; }

        int Rows { get; set; }

        int Columns { get; set; }

        bool EnableHtmlModeEditing { get; set; }

        bool IsRichTextCapable { get; }

        bool IsSupported(HttpBrowserCapabilities browser);

        string GetContentScript();

        string GetBookmarkScript();

        string GetContentInsertScript(string contentVariableName);

        string GetContentUpdateScript(string contentVariableName);

        string GetFocusScript();

        void ApplyConfigurationOption(string name, string value);
    }
}
