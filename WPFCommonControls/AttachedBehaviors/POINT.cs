/*
 * Holds an integer x and y, and sequential layout keeps them in declaration order for marshaling
 * to native code.
 */
using System.Runtime.InteropServices;

namespace WPFCommonControls.AttachedBehaviors
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
       public int x;
       public int y;

       public POINT(int x, int y)
       {
          this.x = x;
          this.y = y;
       }
    }
}
