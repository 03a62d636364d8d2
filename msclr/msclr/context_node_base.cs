/*
 * Base class shared by the marshaler helpers, with a static flag set to true.
 */
namespace msclr
{
    namespace interop
    {
        internal class context_node_base
        {
            public context_node_base()
            {
            }

            public static bool _Needs_Context = true;
        }
    }
}
