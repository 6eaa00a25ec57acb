/*
 * Runs an unlock screen. It exposes the buy-one, buy-all and watch-ad buttons, can hide the no-ads
 * object, and binds the item and all-content price labels to reactive optional prices.
 */
using Assets.Code.Screens.enums;
using com.beltelor.TLPLib.Components;
using com.beltelor.TLPLib.Functional;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.Screens.Unlock {
  public class UnlockScreenBinding : ScreenBehaviour {
    [SerializeField] UIClickForwarder _buyOneItem, _buyAllContent, _watchAd;
    [SerializeField] GameObject _noAds;
    [SerializeField] Text _itemPrice, _allContentPrice;

    public class Init : DefaultScreen {
      readonly UnlockScreenBinding backing;
      public override GameObject gameObject => backing.gameObject;
      public UIClickForwarder buyOneItem => backing._buyOneItem;
      public UIClickForwarder buyAllContent => backing._buyAllContent;
      public UIClickForwarder watchAd => backing._watchAd;
      public bool buyAllContentHasPrice { get; private set; }

      public Init(UnlockScreenBinding backing, ScreensEnum type) : base(type) => this.backing = backing;

      public void disableNoAds() => backing._noAds.SetActive(false);
      /// <summary>
      /// A missing price shows as empty text.
      /// </summary>
      public void setItemPrice(IRxVal<Option<string>> price) => price.subscribe(p => backing._itemPrice.text = p.getOrElse(""));
      public void setAllContentPrice(IRxVal<Option<string>> price) => price.subscribe(p => {
        backing._allContentPrice.text = p.getOrElse("");
        // False until a price arrives, and false again whenever the price becomes none.
        buyAllContentHasPrice = p.isSome;
      });
    }
  }
}
