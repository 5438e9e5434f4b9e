// Namespaces of the game that files import without using anything from them.
namespace LocalizationKeys {
}

namespace EnumerableExtensions {
}

namespace DynamicAudio {
}
