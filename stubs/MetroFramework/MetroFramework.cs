// Stand-in for the MetroFramework library (no package of it is served here): the dark theme, the accent
// styles and the form, button and label that the updater uses, drawn with plain Windows Forms.
using System.Drawing;
using System.Windows.Forms;

namespace MetroFramework
{
    /// <summary>
    /// The library's colour and theme enums hold more members than these, such as Green or Red
    /// styles; only the two listed per enum exist here.
    /// </summary>
    public enum MetroColorStyle { Blue, Purple }

    public enum MetroThemeStyle { Light, Dark }

    internal static class MetroPalette
    {
        public static Color Back(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? Color.FromArgb(25, 25, 25) : Color.White;

        public static Color Fore(MetroThemeStyle theme) => theme == MetroThemeStyle.Dark ? Color.Gainsboro : Color.Black;

        public static Color Accent(MetroColorStyle style) => style == MetroColorStyle.Purple ? Color.MediumPurple : Color.DeepSkyBlue;
    }
}

namespace MetroFramework.Forms
{
    public class MetroForm : Form
    {
        /// <summary>
        /// Only None exists in this stub; the library's form also offers drop and Aero shadows,
        /// while ShadowType here is stored and never acted on.
        /// </summary>
        public enum MetroFormShadowType { None }

        public MetroForm()
        {
            FormBorderStyle = FormBorderStyle.None;
        }

        public bool Resizable { get; set; } = true;
        public MetroFormShadowType ShadowType { get; set; }
        public MetroColorStyle Style { get; set; }
        public MetroThemeStyle Theme { get; set; }

        public override Color BackColor { get => MetroPalette.Back(Theme); set => base.BackColor = value; }
        public override Color ForeColor { get => MetroPalette.Fore(Theme); set => base.ForeColor = value; }

        protected override void OnLoad(System.EventArgs e)
        {
            if (!Resizable)
            {
                MinimumSize = MaximumSize = Size;
            }
            base.OnLoad(e);
        }

        // The form has no border: it draws its accent bar and its title itself.
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (var accent = new SolidBrush(MetroPalette.Accent(Style)))
            using (var title = new Font(Font.FontFamily, 18f))
            using (var fore = new SolidBrush(ForeColor))
            {
                e.Graphics.FillRectangle(accent, 0, 0, Width, 5);
                e.Graphics.DrawString(Text, title, fore, 20, 20);
            }
        }
    }
}

namespace MetroFramework.Controls
{
    public class MetroButton : Button
    {
        public MetroButton()
        {
            FlatStyle = FlatStyle.Flat;
        }

        public bool Highlight { get; set; }
        public MetroColorStyle Style { get; set; }
        public MetroThemeStyle Theme { get; set; }

        public override Color BackColor { get => MetroPalette.Back(Theme); set => base.BackColor = value; }
        public override Color ForeColor { get => MetroPalette.Fore(Theme); set => base.ForeColor = value; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (Highlight)
            {
                using (var border = new Pen(MetroPalette.Accent(Style), 2))
                {
                    e.Graphics.DrawRectangle(border, 1, 1, Width - 2, Height - 2);
                }
            }
        }
    }

    public class MetroLabel : Label
    {
        public bool CustomForeColor { get; set; }
        public MetroThemeStyle Theme { get; set; }
        public bool UseStyleColors { get; set; }

        public override Color BackColor { get => MetroPalette.Back(Theme); set => base.BackColor = value; }

        public override Color ForeColor
        {
            get => CustomForeColor ? base.ForeColor : UseStyleColors ? MetroPalette.Accent(MetroColorStyle.Blue) : MetroPalette.Fore(Theme);
            set => base.ForeColor = value;
        }
    }
}
