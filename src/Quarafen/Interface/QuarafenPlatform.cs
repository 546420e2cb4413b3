/*
 * Public entry point whose static Initialize only forwards to the AdManager singleton's
 * Initialize.
 */
using Quarafen.Internal;

namespace Quarafen.Interface
{
    public class QuarafenPlatform
    {
        public static void Initialize()
        {
            AdManager.Instance.Initialize();
        }
    }
}
