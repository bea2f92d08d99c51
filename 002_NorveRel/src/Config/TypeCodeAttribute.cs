using System;

namespace NorveRel.Config
{
    /// <summary>
    /// Names the type code under which a resource config class is written in the config file.
    /// The config parser finds these through reflection and reads the code from TypeCode.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TypeCodeAttribute : Attribute
    {
        public string TypeCode { get; }

        public TypeCodeAttribute(string typeCode)
        {
            TypeCode = typeCode;
        }
    }
}
