/*
 * Exposes one shared ResourceManager that reads the "SnagitDotNetRes.Resources" resources from the
 * assembly containing the Resources type.
 */
using System.Resources;

namespace SnagitDotNetRes
{
    public static class SnagitResources
    {
        public static ResourceManager Manager = new ResourceManager("SnagitDotNetRes.Resources",
                                                        typeof(Resources).Assembly);
    }
}
