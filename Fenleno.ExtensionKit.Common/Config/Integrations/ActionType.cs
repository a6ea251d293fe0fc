namespace Fenleno.ExtensionKit.Common.Config.Integrations
{
    public enum ActionType
    {
        Property = 0,
        /// <summary>
        /// The member name and number must stay unchanged so existing configurations keep
        /// deserializing.
        /// </summary>
        Range = 1 // renamed value, but enum underlined value remains 'Range', to avoid losing dependencies
    }
}
