/*
 * Serializable holder for one exported column's style string, whether its name is shown, and
 * whether that name is bold; DataGenerator stores one per column name.
 */
namespace Fenleno.ExtensionKit.Common.DataExport
{
    [System.Serializable]
    public class ColumnSettings
    {
        private string style;
        public string Style { get { return this.style; } set { this.style = value; } }

        private bool showName;
        public bool ShowName { get { return this.showName; } set { this.showName = value; } }

        private bool nameBold;
        public bool NameBold { get { return this.nameBold; } set { this.nameBold = value; } }
    }
}
