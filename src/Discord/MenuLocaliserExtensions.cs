// Project type: MenuLocaliser.LocalizeMenu as an extension method on GameObject.
using UnityEngine;

namespace Discord
{
    public static class MenuLocaliserExtensions
    {
        public static void LocalizeMenu(this GameObject root) { MenuLocaliser.LocalizeMenu(root); }
    }
}
