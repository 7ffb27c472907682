/*
 * List view item that carries two headings, an enabled flag and an associated control; Headline1
 * is another name for the item's Text.
 */
using System.Windows.Forms;

namespace Setup
{
    class ListViewItemEx : ListViewItem
    {
        public bool IsEnabled
        {
            get;
            set;
        }
        public string Headline1
        {
            get { return Text; }
            set { Text = value; }
        }
        public string Headline2
        {
            get;
            set;
        }
        public Control SetupControl
        {
            get;
            set;
        }
    }
}
