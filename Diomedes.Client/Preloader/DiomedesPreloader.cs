/*
 * Reports whether an assembly whose simple name is Diomedes.Preloader is loaded in the current app
 * domain.
 */
using System;
using System.Linq;

namespace Diomedes.Client.Preloader;

public static class DiomedesPreloader
{
    public static bool IsPresent()
    {
        return AppDomain.CurrentDomain.GetAssemblies().Any(it => it.GetName().Name == "Diomedes.Preloader");
    }
}
