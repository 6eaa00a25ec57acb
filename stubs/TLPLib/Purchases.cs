// Stand-in for the maker's game library TLPGame (com.beltelor.TLPGame.*) services, not rebuilt: analytics prints
// each event; billing is supported and every purchase answers "not bought" unless a test lets the next one through.
using System;
using System.Collections.Generic;
using com.beltelor.TLPGame.Purchases;
using com.beltelor.TLPLib.Concurrent;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;

namespace com.beltelor.TLPGame.Analytics {
  public abstract record AnalyticsEvent;
  public sealed record AE_UIButtonClick(string button, string context = null) : AnalyticsEvent;
  public sealed record AE_IAPPurchase(string iapId, bool success) : AnalyticsEvent;

  public class TLPAnalytics {
    public readonly List<AnalyticsEvent> reported = new();
    public void report(AnalyticsEvent e) { reported.Add(e); Console.WriteLine($"  analytics: {e}"); }
  }
}

namespace com.beltelor.TLPGame.Purchases {
  [Serializable]
  public class IAP {
    public enum Type { Consumable, NonConsumable, Subscription }
    public string uniqueId;
    public Type type;
    public IAP(string uniqueId, Type type) { this.uniqueId = uniqueId; this.type = type; }
  }

  public sealed class SubscriptionHandler {
    public delegate SubscriptionHandler Factory(tlpiab.ITLPSupportedIAB iab, IAP iap);
    public static Option<Factory> factory => default;
    public IRxVal<bool> subscriptionActive { get; }
    public IRxVal<bool> contactingServer { get; }
  }
}

namespace com.beltelor.TLPGame.tlpiab {
  public interface ITLPIAB { Future<Option<ITLPSupportedIAB>> billingSupported { get; } }
  public interface ITLPSupportedIAB {
    IRxVal<Option<string>> getState(IAP iap);
    void trackStoreView();
    Future<Option<IABPurchase>> purchase(IAP iap);
  }

  public sealed class IABPurchase {
    public bool consumed { get; private set; }
    public void consume() => consumed = true;
  }

  public class TLPIAB : ITLPIAB, ITLPSupportedIAB {
    public sealed class IOSInitData { public static readonly IOSInitData instance = new(); }
    public sealed record AndroidInitData(string publicKey);
    public sealed record InitData(Either<IOSInitData, AndroidInitData> platform);

    bool letThrough;
    public int storeViews { get; private set; }
    public Future<Option<ITLPSupportedIAB>> billingSupported => Future.successful(F.some<ITLPSupportedIAB>(this));
    public IRxVal<Option<string>> getState(IAP iap) => RxRef.a(F.none<string>());
    public void trackStoreView() => storeViews++;
    public void letNextPurchaseThrough() => letThrough = true;
    public Future<Option<IABPurchase>> purchase(IAP iap) {
      var bought = letThrough ? F.some(new IABPurchase()) : F.none<IABPurchase>();
      letThrough = false;
      return Future.successful(bought);
    }
  }
}
