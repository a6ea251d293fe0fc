/*
 * Output binding that carries a list of persistent tabs, each pairing a tab name with a URL.
 */
using Fenleno.ExtensionKit.Common.Bindings;
using Fenleno.ExtensionKit.Libs.Logging;
using MFiles.VAF.Configuration;
using System.Collections.Generic;

namespace Fenleno.ExtensionKit.Modules.EmbeddedDashboards.Bindings
{
    public class GetPersistentTabsOutputBinding : OutputBinding
    {
        /// <summary>
        /// Has no initializer, so it stays null until the list is assigned.
        /// </summary>
        public List<PersistentTab> Tabs { get; set; }
    }

    public class PersistentTab
    {
        public string TabName { get; set; }

        public string TabUrl { get; set; }
    }
}
