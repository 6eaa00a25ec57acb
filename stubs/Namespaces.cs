// Outside namespaces that the game imports but takes no type from.
namespace com.beltelor.TLPGame.Extensions {}
namespace com.beltelor.TLPLib.Tween {}
namespace Rackspace.Collections.Immutable {}
namespace AppodealAds.Unity.Api {}
namespace com.beltelor.TLPLib.Collection {}
namespace com.beltelor.TLPLib.Collection.Mut {}
namespace com.beltelor.TLPLib.Optional {}
