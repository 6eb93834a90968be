/*
 * Pairs a bitmap with a text label as one combo box item for templates to bind.
 */
using System.Windows.Media.Imaging;

namespace Welbetor.VZeroSettings.Resources.Styles.ComboBox
{
    public class ComboBoxImageItem
    {
        public BitmapImage ItemImage
        {
            get;
            set;
        }

        public string ItemText
        {
            get;
            set;
        }
    }
}
