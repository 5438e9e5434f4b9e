// Stand-in for libraries whose namespaces src imports but never uses (Prime31's P31, DOTween's DG.Tweening,
// CouchLib, ASUI, UnionAssets.FLE): one empty declaration each, so the `using` lines resolve.
namespace P31 { internal class Unused { } }
namespace DG.Tweening { internal class Unused { } }
namespace CouchLib.Base { internal class Unused { } }
namespace ASUI { internal class Unused { } }
namespace UnionAssets.FLE { internal class Unused { } }
