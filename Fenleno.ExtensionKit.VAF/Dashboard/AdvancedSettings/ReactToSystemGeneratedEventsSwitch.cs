/*
 * Defines a vault switch that is on by default and stores its value under the key
 * "ReactToSystemGeneratedEvents".
 */
using MFilesAPI;

namespace Fenleno.ExtensionKit.VAF.Dashboard.AdvancedSettings
{
    public class ReactToSystemGeneratedEventsSwitch : SwitchSetting
    {
        public ReactToSystemGeneratedEventsSwitch(Vault vault) : base(vault, "React to system generated events",
            "ReactToSystemGeneratedEvents", "If set to true, application will react to all object events, regardless of who authored them, real users or M-Files server. \nIf set to false, application will ignore all events that are not authored by real users.", true)
        {
        }
    }
}
