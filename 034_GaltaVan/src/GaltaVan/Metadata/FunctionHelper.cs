/*
 * Maps a FunctionBase to the managed type or assembly behind it by testing its runtime kind.
 * Managed methods go through their declaring type, type functions go through their type, and
 * module functions go through their module when it is a ManagedModule. Any other kind, or a
 * missing type, gives null.
 */
using System;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.Metadata
{
    public static class FunctionHelper
    {
        public static ManagedType? GetTypeFromFunction(FunctionBase function)
        {
            if (function is ManagedMethod managedMethodFunc)
                return managedMethodFunc.DeclaringType;

            if (function is TypeFunction typeFunc)
                return typeFunc.Type;

            return null;
        }

        public static ManagedAssembly? GetAssemblyFromFunction(FunctionBase function)
        {
            if(function is ManagedMethod managedMethodFunc)
            {
                ManagedType? managedType = managedMethodFunc.DeclaringType;
                if(managedType != null)
                {
                    return managedType.Assembly;
                }

                return null;
            } else if (function is TypeFunction typeFunc)
            {
                ManagedType? managedType = typeFunc.Type;
                if (managedType != null)
                {
                    return managedType.Assembly;
                }
                return null;
            } else if (function is ModuleFunction moduleFunction)
            {
                // A module function counts only when its module is managed; any other module gives
                // null here and false in IsManaged.
                if(moduleFunction.Module is ManagedModule managedModule)
                {
                    return managedModule.Assembly;
                }

                return null;

            }

            return null;
        }

        public static ManagedAssembly? GetModuleFromFunction(this FunctionBase function)
        {
            return null;
        }

        /// <summary>
        /// Unlike GetAssemblyFromFunction, this returns true for a ManagedMethod or TypeFunction
        /// even when its type is null.
        /// </summary>
        public static bool IsManaged(FunctionBase function)
        {
            if (function is ManagedMethod)
                return true;

            if (function is TypeFunction)
                return true;

            if (function is ModuleFunction moduleFunction)
            {
                if(moduleFunction.Module is ManagedModule managedModule)
                {
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
