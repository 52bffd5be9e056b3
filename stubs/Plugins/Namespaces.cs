// Stand-ins for outside libraries' namespaces that src/ only names in a `using`; nothing in them is called.
// Compiled into the game's assembly (an empty namespace exists only in the compilation that declares it).
namespace SFB { }
namespace SimpleJSON { }
namespace NativeGalleryNamespace { }
