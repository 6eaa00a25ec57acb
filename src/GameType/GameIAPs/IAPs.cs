/*
 * Describes purchasable items: a non-consumable no-ads item, three subscription plans listed in
 * the order plan0, plan1, plan2 (a new array on each read), and a record bundling them with the
 * full-game item.
 */
using System.Collections.Generic;
using com.beltelor.TLPGame.Purchases;

namespace Assets.Code.GameType.GameIAPs {
  public static class IAPOptions {
    public static bool useUnlockCar;
  }

  public class NoAdsIAP : IAP {
    public NoAdsIAP(string uniqueId) : base(uniqueId, Type.NonConsumable) {}
  }

  public record SubscriptionPlans(IAP plan0, IAP plan1, IAP plan2) {
    public IEnumerable<IAP> plans => new[] { plan0, plan1, plan2 };
  }

  public record IAPs(IAP fullGame, NoAdsIAP noAds, SubscriptionPlans subscriptionPlans);
}
