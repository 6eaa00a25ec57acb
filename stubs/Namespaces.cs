// Outside namespaces that the game imports but takes no type from.
namespace com.beltelor.TLPGame.Extensions {}
namespace com.beltelor.TLPLib.Tween {}
namespace Rackspace.Collections.Immutable {}
