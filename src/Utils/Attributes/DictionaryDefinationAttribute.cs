/*
 * Class-level attribute that records a dictionary definition's name and its key and value types.
 * AllowMultiple is false, so a class carries at most one.
 */
using System;

namespace MelleVel.Utils.Attributes
{
    [AttributeUsage(validOn: AttributeTargets.Class, AllowMultiple = false)]
    public class DictionaryDefinationAttribute : Attribute
    {
        public DictionaryDefinationAttribute(string name, Type keyType, Type valueType)
        {
            this.Name = name;
            this.KeyType = keyType;
            this.ValueType = valueType;
        }

        public String Name { get; set; }
        public Type KeyType { get; set; }
        public Type ValueType { get; set; }
    }
}
