/*
 * Defines a contract for mapping actions, each exposing one parameterless boolean Modify step.
 */
namespace Fenleno.ExtensionKit.ConfigurationMapper.MappingAction
{
    public interface IMappingAction
    {
        bool Modify();
    }
}
