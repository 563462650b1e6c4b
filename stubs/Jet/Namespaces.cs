// Stand-in for framework namespaces that src files import but take no types from: each only has to exist.
namespace Jet.Utils { internal static class NamespaceMarker { } }
namespace Jet.Tutorials { internal static class NamespaceMarker { } }
namespace Jet.Shops { internal static class NamespaceMarker { } }
namespace Jet.Math2D { internal static class NamespaceMarker { } }
namespace Jet.Managers { internal static class NamespaceMarker { } }
namespace Jet.IO { internal static class NamespaceMarker { } }
namespace Jet.Easings { internal static class NamespaceMarker { } }
namespace Jet.Animation { internal static class NamespaceMarker { } }
namespace Jet.Actions { internal static class NamespaceMarker { } }
namespace Jet.Social { internal static class NamespaceMarker { } }
namespace Stores { internal static class NamespaceMarker { } }
namespace STORE_ACCESS { internal static class NamespaceMarker { } }
