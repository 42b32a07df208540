using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace InstallerCommon
{
    /// <summary>
    /// Marks a property of a step's target as a value that the step collects. Next calls the
    /// method named by Validator and, once every field passes, stores the value under Name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InstallerFieldAttribute : Attribute
    {
        public string Name { get; set; }
        public string Validator { get; set; }
    }

    /// <summary>
    /// One page of the wizard.
    /// </summary>
    public abstract class InstallerStep
    {
        /// <summary>Object whose [InstallerField] properties this step collects</summary>
        protected object _target;

        public string Name { get; private set; }

        protected InstallerStep(string name) {
            Name = name;
        }

        public abstract void BuildGUI(ref List<Control> controls, out string title, out string description);

        /// <summary>
        /// Called once the page is on screen.
        /// </summary>
        public virtual void Shown(InstallerForm wizard) {
        }

        /// <summary>
        /// Runs the validator of every field of the target; when all pass, stores their values as
        /// custom variables. False keeps the wizard on this page.
        /// </summary>
        public bool Commit() {
            if (_target == null) return true;
            List<KeyValuePair<InstallerFieldAttribute, PropertyInfo>> fields = new List<KeyValuePair<InstallerFieldAttribute, PropertyInfo>>();
            foreach (PropertyInfo property in _target.GetType().GetProperties()) {
                InstallerFieldAttribute field = (InstallerFieldAttribute)Attribute.GetCustomAttribute(property, typeof(InstallerFieldAttribute));
                if (field == null) continue;
                if (field.Validator != null && !(bool)_target.GetType().GetMethod(field.Validator, Type.EmptyTypes).Invoke(_target, null)) return false;
                fields.Add(new KeyValuePair<InstallerFieldAttribute, PropertyInfo>(field, property));
            }
            foreach (KeyValuePair<InstallerFieldAttribute, PropertyInfo> field in fields) {
                InstallerGlobals.CustomVariables.SetVariable(field.Key.Name, field.Value.GetValue(_target, null));
            }
            return true;
        }
    }
}
