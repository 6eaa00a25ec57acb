using com.beltelor.TLPGame.Purchases;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class WorldBinding : MonoBehaviour {
    public bool free;
    public IAP iapData;
  }
}
