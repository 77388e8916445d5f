using System;

namespace MelleVel.Utils.Attributes
{
    /// <summary>
    /// This attribute could be used on "wrapper" struct to denote that the implementation is for
    /// dependency injection and also gives the helm state view a prettier look
    ///
    /// The custom data type Attribute is useful to not only display the type name in the view, but also
    /// as a mean to determine wether the type is a primitive or one of the predefined custom data type
    ///
    /// It can also denote there will be sub-properties in the type that can be drilled down
    ///
    /// NOTE:
    /// * multiple instance of this attribute cannot co-exist in one class (only the last one will be
    ///   acknowledged)
    ///
    /// </summary>
    [AttributeUsage(validOn: AttributeTargets.Class, AllowMultiple = false)]
    public class CustomDataTypeAttribute : Attribute
    {
        /// <summary>
        /// TypeName is the label shown in the view; HaveChildren marks the type as having
        /// sub-properties to drill into.
        /// </summary>
        public CustomDataTypeAttribute(string mTypeName, bool mHaveChildren = false)
        {
            this.TypeName = mTypeName;
            this.HaveChildren = mHaveChildren;
        }

        public String TypeName { get; set; }
        public bool HaveChildren { get; set; }
    }
}
