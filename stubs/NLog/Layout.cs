// Stand-in for NLog 1.x's Layout and LayoutCollection, which no served NLog version has. The
// rendering is handed to NLog 4's SimpleLayout.
using System.Collections.ObjectModel;
using NLog.Layouts;

namespace NLog
{
    public class Layout
    {
        private readonly SimpleLayout mLayout;

        public Layout(string text)
        {
            mLayout = new SimpleLayout(text);
        }

        public string Text
        {
            get { return mLayout.Text; }
        }

        public string GetFormattedMessage(LogEventInfo logEvent)
        {
            return mLayout.Render(logEvent);
        }

        public void PopulateLayouts(LayoutCollection layouts)
        {
            layouts.Add(this);
        }
    }

    public class LayoutCollection : Collection<Layout>
    {
    }
}
