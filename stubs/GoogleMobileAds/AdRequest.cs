// Stand-in for Google Mobile Ads' request and placement types (GoogleMobileAds.Api): AdRequest with its Builder, AdSize, AdPosition.
namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        AdRequest() { }

        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();

        AdSize() { }
    }

    public enum AdPosition { Bottom = 1 }
}
