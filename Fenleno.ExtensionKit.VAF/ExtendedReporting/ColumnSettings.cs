/*
 * Holds display settings for one column: a style string and whether the column's name is shown and
 * bolded. It is marked serializable so it can travel inside DataTableForExport's serialized
 * dictionary.
 */
namespace Fenleno.ExtensionKit.VAF.ExtendedReporting
{
    [System.Serializable]
    public class ColumnSettings
    {
        private string _style;

        public string Style
        {
            get { return _style; }
            set { _style = value; }
        }

        private bool _showName;

        public bool ShowName
        {
            get { return _showName; }
            set { _showName = value; }
        }

        private bool _nameBold;

        public bool NameBold
        {
            get { return _nameBold; }
            set { _nameBold = value; }
        }
    }
}
