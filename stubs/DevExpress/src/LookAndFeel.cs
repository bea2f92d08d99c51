// Stand-in for the DevExpress WinForms suite (DevExpress.LookAndFeel, DevExpress.Skins,
// DevExpress.UserSkins): look-and-feel and skins only carry a look, so they keep their values;
// a skin's colors are the system colors of the same names.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, WindowsXP, Skin }

    public class UserLookAndFeel
    {
        private static UserLookAndFeel defaultLookAndFeel;
        private string skinName = "DevExpress Style";
        private LookAndFeelStyle style = LookAndFeelStyle.Skin;

        public UserLookAndFeel(object owner) { Owner = owner; }

        public static UserLookAndFeel Default => defaultLookAndFeel ?? (defaultLookAndFeel = new UserLookAndFeel(null));

        public event EventHandler StyleChanged;

        public object Owner { get; }
        public bool UseDefaultLookAndFeel { get; set; } = true;
        public bool UseWindowsXPTheme { get; set; }
        public UserLookAndFeel ParentLookAndFeel { get; set; }

        /// <summary>This look and feel, or the default one when it follows the default.</summary>
        public UserLookAndFeel ActiveLookAndFeel => UseDefaultLookAndFeel && this != Default ? (ParentLookAndFeel ?? Default).ActiveLookAndFeel : this;

        public string ActiveSkinName => ActiveLookAndFeel.skinName;

        public string SkinName
        {
            get => skinName;
            set
            {
                if (skinName == value) return;
                skinName = value;
                // Any non-empty name set here is added to SkinManager.Default.Skins in this stub,
                // so every name becomes choosable. DevExpress does not register skins this way:
                // its skins come from registered skin assemblies such as the bonus skins.
                Skins.SkinManager.Default.RegisterSkin(value);
                OnStyleChanged();
            }
        }

        public LookAndFeelStyle Style { get => style; set { if (style == value) return; style = value; OnStyleChanged(); } }

        public void SetStyle(LookAndFeelStyle newStyle, bool useWindowsXPTheme, bool useDefaultLookAndFeel)
        {
            UseWindowsXPTheme = useWindowsXPTheme; UseDefaultLookAndFeel = useDefaultLookAndFeel; Style = newStyle;
        }
        public void Assign(UserLookAndFeel other) { skinName = other.skinName; style = other.style; UseDefaultLookAndFeel = other.UseDefaultLookAndFeel; UseWindowsXPTheme = other.UseWindowsXPTheme; OnStyleChanged(); }

        protected void OnStyleChanged() => StyleChanged?.Invoke(this, EventArgs.Empty);
    }

}

namespace DevExpress.Skins
{
    using DevExpress.LookAndFeel;

    /// <summary>A skin's colors by name; the names are those of SystemColors.</summary>
    public class SkinColors
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase);

        public SkinColors()
        {
            foreach (var p in typeof(SystemColors).GetProperties())
                if (p.PropertyType == typeof(Color)) colors[p.Name] = (Color)p.GetValue(null, null);
        }

        public bool Contains(string name) => name != null && colors.ContainsKey(name);
        public Color GetColor(string name) => GetColor(name, Color.Empty);
        public Color GetColor(string name, Color defaultColor) => name != null && colors.TryGetValue(name, out var c) ? c : defaultColor;
        public Color this[string name] { get => GetColor(name); set => colors[name] = value; }
    }

    public class Skin
    {
        public Skin(string name) { Name = name; }
        public string Name { get; }
        public SkinColors Colors { get; } = new SkinColors();
        public Skin CommonSkin => this;
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
    }

    public static class CommonSkins
    {
        private static readonly Dictionary<string, Skin> skins = new Dictionary<string, Skin>();

        public static Skin GetSkin(UserLookAndFeel lookAndFeel)
        {
            var name = (lookAndFeel ?? UserLookAndFeel.Default).ActiveSkinName ?? "";
            if (!skins.TryGetValue(name, out var skin)) skins[name] = skin = new Skin(name);
            return skin;
        }

    }

    public class SkinContainer
    {
        public SkinContainer(string skinName) { SkinName = skinName; }
        public string SkinName { get; }
        public override string ToString() => SkinName;
    }

    public class SkinContainerCollection : List<SkinContainer>
    {
        public SkinContainer this[string name] { get { foreach (var s in this) if (s.SkinName == name) return s; return null; } }
    }

    /// <summary>The skins that can be chosen: their names only.</summary>
    public class SkinManager
    {
        private static SkinManager defaultManager;
        public static SkinManager Default => defaultManager ?? (defaultManager = new SkinManager());

        public SkinContainerCollection Skins { get; } = new SkinContainerCollection { new SkinContainer("DevExpress Style") };
        public static bool AllowFormSkins { get; private set; }

        /// <summary>
        /// In this stub this only sets the flag. DevExpress also turns on skinning of form title
        /// bars and borders.
        /// </summary>
        public static void EnableFormSkins() => AllowFormSkins = true;

        internal void RegisterSkin(string name)
        {
            if (!string.IsNullOrEmpty(name) && Skins[name] == null) Skins.Add(new SkinContainer(name));
        }
    }
}

namespace DevExpress.UserSkins
{
    /// <summary>Registers the extra skins: their names become choosable.</summary>
    public static class BonusSkins
    {
        /// <summary>
        /// Empty in this stub, so no bonus skin names are added. DevExpress registers its bonus
        /// skins here, so they appear in SkinManager.
        /// </summary>
        public static void Register() { }
    }
}
