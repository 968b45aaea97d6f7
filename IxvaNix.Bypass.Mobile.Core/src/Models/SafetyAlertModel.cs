/*
 * Holds one safety alert for display: its texts, category, display time in seconds and the
 * underlying Alert. Setting SvgImage to Base64 SVG text also builds the image source that
 * SVGImageSource exposes.
 */
using System;
using System.IO;
using Xamarin.Forms;
using FFImageLoading.Svg.Forms;

namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public class SafetyAlertModel
    {
        private string _svgImage;
        private ImageSource _svgImageSource;

        public string Id { get; set; }
        public string AlertDescription { get; set; }
        public string AlertMessage { get; set; }
        public string AlertSecondaryMessage { get; set; }
        public string AlertCategory { get; set; }
        public int DisplayTimeSeconds { get; set; }
        public Alert BaseAlert { get; set; }

        public string SvgImage
        {
            get
            {
                return _svgImage;
            }
            set
            {
                _svgImage = value;

                // A null or empty value leaves the previous image source in place.
                if (!string.IsNullOrEmpty(_svgImage))
                {
                    // The stream factory decodes the Base64 text only when the image is loaded, at
                    // 200 by 200, so invalid Base64 fails then rather than here.
                    _svgImageSource = SvgImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(SvgImage)), 200, 200, true, null);
                }
            }
        }

        /// <summary>
        /// Read-only. It is set only through SvgImage.
        /// </summary>
        public ImageSource SVGImageSource
        {
            get
            {
                return _svgImageSource;
            }
        }
    }
}
