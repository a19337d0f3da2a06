/*
 * Two attribute bytes, the same Focus and Edge pair that VpPlaneSt and VpRegionSt carry.
 */
using System.Runtime.InteropServices;
using BRANENO;

namespace BRANENO.Vp.Plane
{
    [StructLayout(LayoutKind.Sequential,Pack=4)]
    public struct VpPlaneAtrSt
    {
        public byte Focus;     // テクスチャ用属性値ビット列
        public byte Edge;
    };
}
