/*
 * Class-level attribute that records a list definition's name and its element type. It may appear
 * at most once per class.
 */
using System;

namespace MelleVel.Utils.Attributes
{
    [AttributeUsage(validOn: AttributeTargets.Class, AllowMultiple = false)]
    public class ListDefinationAttribute : Attribute
    {
        public ListDefinationAttribute(string name, Type valueType)
        {
            this.Name = name;
            this.ValueType = valueType;
        }

        public String Name { get; set; }
        public Type ValueType { get; set; }
    }
}
