// Stand-in for the maker's game library TLPGame (com.beltelor.TLPGame.*): clickable scene references, and the
// ads service, which is not rebuilt: no ad is ever shown, and suicide() turns ads off for good.
using System;
using com.beltelor.TLPLib.Components;
using UnityEngine;

namespace com.beltelor.TLPGame.Components {
  [Serializable]
  public class ClickableRuntimeSceneRef<A> {
    [SerializeField] UIClickForwarder _button;
    [SerializeField] A _sceneRef;
    public UIClickForwarder button => _button;
    public A sceneRef => _sceneRef;
  }
}

namespace com.beltelor.TLPGame.AdNetworks {
  public class TLPAds {
    public bool adsOn { get; private set; } = true;
    public void suicide() => adsOn = false;
  }
}
