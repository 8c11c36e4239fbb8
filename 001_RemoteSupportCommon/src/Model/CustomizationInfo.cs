/*
 * Plain settable container for customization display fields; a new instance has null strings and
 * FullMode false.
 */
namespace RemoteSupportCommon.Model
{
    public class CustomizationInfo
    {
        public string LogoUrl { get; set; }

        public string Name { get; set; }

        public string Subtitle { get; set; }

        public bool FullMode { get; set; }

        public string BuyNowLink { get; set; }

        public CustomizationInfo()
        {
        }
    }
}
