/*
 * Adapts a MobileNotificationVM for display: a title translated through the Lang resources, an
 * origin glyph, a date string and colors. IconColor prefers the origin domain's color and falls
 * back to the warning-level color. That color is read from the application's resources, so it
 * needs a running application that defines FadRed, FadYellow and BlueTheme.
 */
using RenveTecCommon.Enum;
using RenveTecCommon.Models;
using System.Text;
using Xamarin.Forms;

namespace RenveTec.Models
{
    public class Notification
    {
        public MobileNotificationVM VM { get; set; }

        public string TranslatedTitle
        {
            // VM.Title is used as a resource key, not shown directly.
            get => TranslateManager.GetString(VM.Title);
        }

        public DomainObject Domain { get; set; } = null;

        public string OriginIcon
        {
            get
            {
                // Only AO, NC, Document and Comment have a glyph; any other origin shows an empty
                // string.
                switch (this.VM.Origin)
                {
                    case MobileNotificationOrigin.AO:
                        return "\uF1FA";

                    case MobileNotificationOrigin.NC:
                        return "\uF0E7";

                    case MobileNotificationOrigin.Document:
                        return FileConstants.Doc_icon;

                    case MobileNotificationOrigin.Comment:
                        return "\uF086";

                    default:
                        return "";
                }
            }
        }

        public Color WarningColor
        {
            get
            {
                // Info, Success and any other level all share BlueTheme; only Critical and Warning
                // get their own colors.
                switch (this.VM.WarningLevel)
                {
                    case MobileNotificationWarningLevel.Critical:
                        return (Color)Xamarin.Forms.Application.Current.Resources["FadRed"];

                    case MobileNotificationWarningLevel.Warning:
                        return (Color)Xamarin.Forms.Application.Current.Resources["FadYellow"];

                    case MobileNotificationWarningLevel.Info:
                        return (Color)Xamarin.Forms.Application.Current.Resources["BlueTheme"];

                    case MobileNotificationWarningLevel.Success:
                    default:
                        return (Color)Xamarin.Forms.Application.Current.Resources["BlueTheme"];
                }
            }
        }

        public Color IconColor
        {
            get => Domain != null ? Color.FromHex(Domain.HexColor) : this.WarningColor;
        }

        public string FormattedDateTime
        {
            // Uses a fixed day-first pattern with a 24-hour clock. The '/' placeholders take the
            // current culture's date separator.
            get => VM.SendDate.ToString("dd/MM/yyyy HH:mm");
        }

        protected System.Resources.ResourceManager TranslateManager = new System.Resources.ResourceManager(typeof(Translate.Lang));

        public Notification(MobileNotificationVM vm)
        {
            VM = vm;
            if (VM.OriginDomain != null)
            {
                Domain = new DomainObject(VM.OriginDomain.ToString());
            }
        }
    }
}
