using com.beltelor.LORVARELLib.Android;
using UnityEngine;

namespace com.beltelor.LORVARELGame.AdNetworks {
  /// <summary>
  /// Wraps the MobFox Java banner, added to the activity at the top or bottom of the screen; every
  /// call is marshalled to the Android UI thread.
  /// </summary>
  public class MobFoxBanner : IBannerAd {
    // android.view.Gravity: TOP | CENTER_HORIZONTAL and BOTTOM | CENTER_HORIZONTAL.
    const int GRAVITY_TOP = 48 | 1, GRAVITY_BOTTOM = 80 | 1;
    // android.view.ViewGroup.LayoutParams.WRAP_CONTENT
    const int WRAP_CONTENT = -2;
    // android.view.View.VISIBLE and GONE
    const int VISIBLE = 0, GONE = 8;

    AndroidJavaObject banner;

    public MobFoxBanner(Configuration.MobFoxCfg cfg, MobFoxBannerAdListener listener, bool isTop) {
      AndroidActivity.runOnUI(() => {
        var activity = AndroidActivity.current.java;
        banner = new AndroidJavaObject(
          "com.mobfox.sdk.bannerads.Banner", activity, 320, 50
        );
        banner.Call("setListener", listener);
        banner.Call("setInventoryHash", cfg.propertyId);
        // Hidden until shown, so a loading banner does not appear on its own.
        banner.Call("setVisibility", GONE);
        var layoutParams = new AndroidJavaObject(
          "android.widget.FrameLayout$LayoutParams",
          WRAP_CONTENT, WRAP_CONTENT, isTop ? GRAVITY_TOP : GRAVITY_BOTTOM
        );
        activity.Call("addContentView", banner, layoutParams);
      });
    }

    public void load() => AndroidActivity.runOnUI(() => banner.Call("load"));

    public void setVisibility(bool visible) =>
      AndroidActivity.runOnUI(() => banner.Call("setVisibility", visible ? VISIBLE : GONE));
  }
}
