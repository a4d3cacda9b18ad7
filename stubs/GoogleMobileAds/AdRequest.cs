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
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize SmartBanner = new AdSize(-1, -2);

        public int Width { get; private set; }
        public int Height { get; private set; }

        public AdSize(int width, int height) { Width = width; Height = height; }
    }

    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }
}
