// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api), an ad service that does not run
// here: loading always succeeds, showing prints a line and uses the loaded ad up.
using System;

namespace GoogleMobileAds.Api {
    public class AdRequest {
        public class Builder {
            public Builder AddTestDevice(string deviceId) {
                return this;
            }

            public AdRequest Build() {
                return new AdRequest();
            }
        }
    }

    public class InterstitialAd {
        private bool loaded;

        public InterstitialAd(string adUnitId) {
        }

        public void LoadAd(AdRequest request) {
            this.loaded = true;
        }

        public bool IsLoaded() {
            return this.loaded;
        }

        public void Show() {
            Console.WriteLine("ad: interstitial shown");
            this.loaded = false;
        }
    }
}
