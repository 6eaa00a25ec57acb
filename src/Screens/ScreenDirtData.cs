using System;
using Assets.Code.Cars;
using com.beltelor.TLPLib.Reactive;
using UnityEngine;

namespace Assets.Code.Screens {
  [Serializable] public class ScreenDirtData {
    public GameObject dirt;

    public class Init : IDisposable {
      readonly ISubscription subscription;
      public Init(ScreenDirtData data, BaseCar car) => subscription = car.collisions.subscribe(_ => data.dirt.SetActive(true));
      public void Dispose() => subscription.unsubscribe();
    }
  }
}
