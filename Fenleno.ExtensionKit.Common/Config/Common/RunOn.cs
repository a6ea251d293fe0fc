/*
 * Chooses which objects to run on: the selected objects, every object in the current view, or
 * those set in a rule.
 */
namespace Fenleno.ExtensionKit.Common.Config.Common
{
    public enum RunOn
    {
        SelectedObjects = 0,
        AllObjectsInCurrentView = 1,
        ObjectsSetInRule = 2
    }
}
