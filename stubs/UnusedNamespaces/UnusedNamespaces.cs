// Stand-in for outside assets' namespaces that the game imports but from which it uses nothing
// (I2 Localization, CodeControl, Game Data Editor, SimpleUI). A namespace in a referenced assembly
// exists only through a type in it, so each holds one internal placeholder.
namespace I2.Loc
{
	internal static class Placeholder
	{
	}
}

namespace CodeControl
{
	internal static class Placeholder
	{
	}
}

namespace GameDataEditor
{
	internal static class Placeholder
	{
	}
}

namespace SimpleUI
{
	internal static class Placeholder
	{
	}
}
