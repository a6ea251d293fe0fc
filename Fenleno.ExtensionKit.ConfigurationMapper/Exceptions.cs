using System;

namespace Fenleno.ExtensionKit.ConfigurationMapper.Exceptions
{
    // Exceptions thrown by the configuration mapper (Mapper, MappingAction*, MappingCondition).

    /// <summary>Any failure while remapping a configuration.</summary>
    public class MapperException : Exception
    {
        public MapperException(string message) : base(message) { }
        public MapperException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>A key the difference file needs is missing.</summary>
    public class JsonKeyNotFoundException : MapperException
    {
        public JsonKeyNotFoundException(string message) : base(message) { }
    }

    /// <summary>A dotted path could not be walked in the configuration.</summary>
    public class JsonPathNotFoundException : MapperException
    {
        public string Path { get; }
        public JsonPathNotFoundException(string path, Exception innerException)
            : base($"Path '{path}' not found in the configuration.", innerException) { Path = path; }
    }

    /// <summary>A single mapping step failed; names the step, its path and key.</summary>
    public class MappingActionException : MapperException
    {
        public string ActionName { get; }
        public string ActionPath { get; }
        public string Key { get; }
        public MappingActionException(string actionName, string path, string key, Exception innerException)
            : base($"Mapping action '{actionName}' failed on path '{path}', key '{key}'.", innerException)
        {
            ActionName = actionName;
            ActionPath = path;
            Key = key;
        }
    }

    /// <summary>The difference file names an action the mapper does not know.</summary>
    public class InvalidOrUnsupportedMappingActionException : MapperException
    {
        public InvalidOrUnsupportedMappingActionException(string action) : base($"Invalid or unsupported mapping action '{action}'.") { }
    }

    /// <summary>A condition has a type the mapper does not know.</summary>
    public class InvalidOrUnsupportedMappingConditionTypeException : MapperException
    {
        public InvalidOrUnsupportedMappingConditionTypeException(object conditionType) : base($"Invalid or unsupported mapping condition type '{conditionType}'.") { }
    }

    /// <summary>A condition collection has a quantifier the mapper does not know.</summary>
    public class InvalidOrUnsupportedMappingQuantifierException : MapperException
    {
        public InvalidOrUnsupportedMappingQuantifierException(object quantifier) : base($"Invalid or unsupported mapping quantifier '{quantifier}'.") { }
    }
}
