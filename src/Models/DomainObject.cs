/*
 * Resolves a domain name to its translated label from the Lang resources, and to its icon and hex
 * color from DomainConstants fields named <name>_icon and <name>_hex.
 */
using System;
using System.Linq;
using System.Reflection;

namespace RenveTec.Models
{
    public class DomainObject
    {
        public string Name { get; private set; } = "";
        public string TranslatedName { get; private set; } = "";
        public string Icon { get; private set; } = "";
        public string HexColor { get; private set; } = "";

        public DomainObject(string name)
        {
            this.Name = name;

            var lang = new System.Resources.ResourceManager(typeof(Translate.Lang));
            this.TranslatedName = lang.GetString(name);              

            FieldInfo[] fields = typeof(DomainConstants).GetFields(BindingFlags.Public | BindingFlags.Static);
            // Both fields must exist exactly once, or the lookup yields null and GetValue throws.
            this.Icon = (string)fields.SingleOrDefault(c => c.Name == Name + "_icon").GetValue(null);
            this.HexColor = (string)fields.SingleOrDefault(c => c.Name == Name + "_hex").GetValue(null);
        }
    }
}
