/*
 * Turns a type's JSON-annotated properties into a tree of property definitions that Json.NET can
 * serialize, recursing into nested, list and dictionary element types. DefineProperties picks one
 * definition class per property by testing its type in a fixed order: primitive or string,
 * Nullable<T>, list attribute, dictionary attribute, custom data type attribute, then any other
 * type treated as an object with children. Each recursive call returns its own collection, which
 * is attached as Children or as one ValueTypes entry per concrete element type. CreateInstance is
 * a separate helper around Activator.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using MelleVel.Utils.Attributes;
using MelleVel.Utils.Serializable;
using MelleVel.Utils.Serializable.Collection;

namespace MelleVel.Utils {
    public static class ReflectionUtil {
        /// <summary>
        /// Needs a public parameterless constructor on objectType, and the cast throws if the
        /// created object is not a T.
        /// </summary>
        public static T CreateInstance<T> (Type objectType) {
            var retVal = (T)Activator.CreateInstance (objectType);
            return retVal;
        }

        public static PropertiesDefinationCollection DefineProperties (Type mType) {
            var retVal = new PropertiesDefinationCollection ();
            // Only public properties with a JsonProperty attribute are described; fields are not.
            var properties = mType.GetProperties ().Where (x => x.GetCustomAttributes (typeof (JsonPropertyAttribute), false).Count () > 0).ToArray ();
            for (var i = 0; i < properties.Count (); i++) {
                var jsonAttr = (JsonPropertyAttribute) properties[i].GetCustomAttributes (typeof (JsonPropertyAttribute), true).FirstOrDefault ();
                var propType = properties[i].PropertyType;
                var fieldName = properties[i].Name;
                // This is the attribute's explicit name and may be null when none was given.
                var propName = jsonAttr.PropertyName;
                // For example int and string give Type "Int32" and "String"; these are tested
                // first, so they never reach the attribute checks.
                if (propType.IsPrimitive || propType == typeof (string)) {
                    var prop = new PropertyDefination { FieldName = fieldName, PropertyName = propName, Type = propType.Name };
                    retVal.Add (prop);
                } else if (Nullable.GetUnderlyingType (propType) != null) {
                    var prop = new NullablePropertyDefination { FieldName = fieldName, PropertyName = propName, Type = Nullable.GetUnderlyingType (propType).Name };
                    retVal.Add (prop);
                } else if (propType.GetCustomAttributes (typeof (ListDefinationAttribute), true).Length > 0) {
                    var customAttr = (ListDefinationAttribute) propType.GetCustomAttributes (typeof (ListDefinationAttribute), true)[0];
                    // get valid SubClass of the child
                    var subTypes = propType.Assembly.GetTypes ()
                        .Where (x => x.IsSubclassOf (customAttr.ValueType) || x == customAttr.ValueType)
                        .Where (x => !x.IsAbstract)
                        .ToList ();
                    // Candidates come from the property type's assembly, not the element type's;
                    // the element type itself counts if it is not abstract, and each candidate is
                    // described recursively.
                    var valueTypes = subTypes.Select (DefineProperties).ToArray ();
                    var prop = new ListPropertyDefination {
                        FieldName = fieldName,
                        PropertyName = propName,
                        Type = customAttr.Name,
                        ValueTypes = valueTypes
                    };
                    retVal.Add (prop);
                } else if (propType.GetCustomAttributes (typeof (DictionaryDefinationAttribute), true).Length > 0) {
                    var customAttr = (DictionaryDefinationAttribute) propType.GetCustomAttributes (typeof (DictionaryDefinationAttribute), true)[0];
                    // get valid SubClass of the child
                    var subTypes = propType.Assembly.GetTypes ()
                        .Where (x => x.IsSubclassOf (customAttr.ValueType) || x == customAttr.ValueType)
                        .Where (x => !x.IsAbstract)
                        .ToList ();
                    var valueTypes = subTypes.ToList ().Select (DefineProperties).ToArray ();
                    // Built like the list branch, plus the key type's short name.
                    var prop = new DictionaryPropertyDefination {
                        FieldName = fieldName,
                        PropertyName = propName,
                        Type = customAttr.Name,
                        KeyType = customAttr.KeyType.Name,
                        ValueTypes = valueTypes
                    };
                    retVal.Add (prop);
                } else if (propType.GetCustomAttributes (typeof (CustomDataTypeAttribute), true).Length > 0) {
                    // get customDataType Attribute
                    var by = (CustomDataTypeAttribute) propType.GetCustomAttributes (typeof (CustomDataTypeAttribute), true)[0];
                    // HaveChildren decides whether the type is expanded recursively or recorded as
                    // a leaf labelled with its TypeName.
                    if (by.HaveChildren) {
                        var prop = new ClassPropertyDefination {
                            FieldName = fieldName,
                            PropertyName = propName,
                            Type = by.TypeName,
                            Children = DefineProperties (propType)
                        };
                        retVal.Add (prop);
                    } else {
                        var prop = new PropertyDefination {
                            FieldName = fieldName,
                            PropertyName = propName,
                            Type = by.TypeName,
                        };
                        retVal.Add (prop);
                    }
                } else {
                    // Any other type, including enums and non-primitive structs such as DateTime,
                    // is described as "Object" with its own annotated properties as children.
                    var prop = new ClassPropertyDefination {
                        FieldName = fieldName,
                        PropertyName = propName,
                        Type = "Object",
                        Children = DefineProperties (propType)
                    };
                    retVal.Add (prop);
                }
            }
            return retVal;

        }
    }
}
