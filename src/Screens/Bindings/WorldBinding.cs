using com.beltelor.TLPGame.Purchases;
using UnityEngine;

namespace Assets.Code.Screens.Bindings {
  public class WorldBinding : MonoBehaviour {
    [SerializeField] bool _free;
    [SerializeField] IAP _iapData;
    public bool free => _free;
    public IAP iapData => _iapData;
  }
}
