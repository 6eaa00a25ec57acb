namespace Assets.Code.Components {}
namespace Assets.Code.Screens.audio {}
namespace UI {}
