// The game's own namespaces that files import but from which nothing is used.
namespace Melnero
{
}

namespace BraveHeroClasses
{
}

namespace BeardyDictionary.Generic
{
}
