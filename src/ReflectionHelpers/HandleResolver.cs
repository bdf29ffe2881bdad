using System;

namespace ReflectionHelpers
{
    internal static class HandleResolver
    {
        /// <summary>
        /// The handle of the type that a TypeDef or TypeRef metadata token names in this module.
        /// A token that names no type here throws ArgumentOutOfRangeException.
        /// </summary>
        internal static RuntimeTypeHandle ResolveTypeHandle(int token)
        {
            return typeof(HandleResolver).Module.ResolveType(token).TypeHandle;
        }
    }
}
