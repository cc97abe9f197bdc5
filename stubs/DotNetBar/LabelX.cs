// Replacement for DevComponents.DotNetBar.LabelX (no package serves DotNetBar): a WinForms Label with the
// BackgroundStyle (Class, CornerType) that CommonUF's designer code sets; a square corner is what a Label draws.
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
    public enum eCornerType
    {
        Square
    }

    public class ElementStyle
    {
        public string Class { get; set; }

        public eCornerType CornerType { get; set; }
    }

    public class LabelX : Label
    {
        private readonly ElementStyle backgroundStyle = new ElementStyle();

        public ElementStyle BackgroundStyle
        {
            get { return backgroundStyle; }
        }
    }
}
