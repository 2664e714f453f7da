/*
 * Declares marker attributes for ASP.NET and Razor members, plus NoReorder. Each AttributeUsage
 * setting fixes which targets an attribute may decorate, and the few that take constructor
 * parameters only store them in properties with private setters.
 */
using System;
using JetBrains.Annotations;

namespace TALVEVO.MediaStorage.Annotations {
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class AspDataFieldAttribute : Attribute {
        public AspDataFieldAttribute() { }
    }
    
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public sealed class AspDataFieldsAttribute : Attribute {
        public AspDataFieldsAttribute() { }
    }
    
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AspMethodPropertyAttribute : Attribute {
        public AspMethodPropertyAttribute() { }
    }
    
    /// <summary>
    /// AllowMultiple lets one class carry several instances, each naming a different required
    /// attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AspRequiredAttributeAttribute : Attribute {
        /// <summary>
        /// NotNull only annotates the parameter for analysis tools; the constructor itself stores
        /// whatever it is given, null included.
        /// </summary>
        public AspRequiredAttributeAttribute([NotNull] string attribute) {
            Attribute = attribute;
        }

        public string Attribute { get; private set; }
    }
    
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AspTypePropertyAttribute : Attribute {
        /// <summary>
        /// The flag is stored exactly as passed and cannot be changed from outside the class
        /// afterwards.
        /// </summary>
        public AspTypePropertyAttribute(bool createConstructorReferences) {
            CreateConstructorReferences = createConstructorReferences;
        }

        public bool CreateConstructorReferences { get; private set; }
    }
    
    /// <summary>
    /// Applied to the assembly and repeatable, so each instance pairs one type name string with one
    /// field name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorInjectionAttribute : Attribute {
        /// <summary>
        /// Both strings are kept as plain text; nothing here checks that the type exists or that
        /// either value is non-null.
        /// </summary>
        public RazorInjectionAttribute(string type, string fieldName) {
            Type = type;
            FieldName = fieldName;
        }

        public string Type { get; private set; }
        public string FieldName { get; private set; }
    }
    
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorHelperCommonAttribute : Attribute {
        public RazorHelperCommonAttribute() { }
    }
    
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RazorLayoutAttribute : Attribute {
        public RazorLayoutAttribute() { }
    }
    
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteLiteralMethodAttribute : Attribute {
        public RazorWriteLiteralMethodAttribute() { }
    }
    
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RazorWriteMethodAttribute : Attribute {
        public RazorWriteMethodAttribute() { }
    }
    
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RazorWriteMethodParameterAttribute : Attribute {
        public RazorWriteMethodParameterAttribute() { }
    }

    /// <summary>
    /// Indicates that the marked symbol should not be reordered.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NoReorder : Attribute {
    }
}
