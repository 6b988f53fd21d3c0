// Stand-in for the ad networks (the AdMob interstitial, the i-mobile native ad, the title's web view):
// no network; each prints what it would show.
using UnityEngine;
using UnityEngine.UI;

namespace Ads
{
    public static class Interstitial
    {
        static bool bLoaded;
        public static void Request() { bLoaded = true; }
        public static void Show()
        {
            if (!bLoaded) return;
            bLoaded = false;
            Debug.Log("[ad] interstitial");
        }
    }

    public static class NativeAd
    {
        public static void Show(Text title, RawImage banner, GameObject panel)
        {
            title.text = "[ad] native";
            banner.texture = new Texture2D(320, 100);
            panel.SetActive(true);
            Debug.Log("[ad] native");
        }
    }

    public static class WebView
    {
        public static void Show(string url) { Debug.Log("[ad] web view " + url); }
    }
}
