/*
 * Resolves a poste name to its translations, icon and hex color. The parameterless constructor
 * gives an empty poste drawn in black.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace RenveTec.Models
{
    public class PosteObject
    {
        public string Name { get; private set; }
        public string TranslatedName { get; private set; }
        public string RealTranslatedName { get; private set; }
        public string Icon { get; private set; }
        public string HexColor { get; private set; }

        public PosteObject()
        {
            this.Name = "";
            this.TranslatedName = "";
            this.RealTranslatedName = "";
            this.Icon = "";
            this.HexColor = "#000000";
        }

        public PosteObject(string name)
        {
            this.Name = name;

            var lang = new System.Resources.ResourceManager(typeof(Translate.Lang));
            this.TranslatedName = lang.GetString(name);
            // RealTranslatedName differs from TranslatedName only for "None", which takes the
            // "Day" resource instead.
            this.RealTranslatedName = name == "None" ? lang.GetString("Day") : lang.GetString(name);

            // PosteConstants must hold exactly one <name>_icon field and one <name>_hex field, or
            // SingleOrDefault yields null and GetValue throws.
            FieldInfo[] fields = typeof(PosteConstants).GetFields(BindingFlags.Public | BindingFlags.Static);
            this.Icon = (string)fields.SingleOrDefault(c => c.Name == Name + "_icon").GetValue(null);
            this.HexColor = (string)fields.SingleOrDefault(c => c.Name == Name + "_hex").GetValue(null);
        }
    }
}
