namespace Assets.Code.Components {}
namespace Assets.Code.Screens.audio {}
namespace UI {}
namespace Assets.Code.Screens.Forwarded {}
namespace Assets.Code.UI {}
