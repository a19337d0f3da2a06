/*
 * Bundles a bitmap with polygon points, their offset and move, RGB and alpha, layer indices, code
 * and boldness; layer indices default to -1 and alpha to 255.
 */
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Geometric;
namespace BRANENO.Lib.Polygon
{
    public class CorePolygonParam
    {
        public CoreBitmapLayer Bitmap;
        public int NumberOfPoint;
        public bool IsScaled;
        public CorePointSt[] PolygonData;

        public int OffsetData;
        public int MoveX;
        public int MoveY;
        public int ColorR;
        public int ColorG;
        public int ColorB;
        public int IndexLayerRGB = -1;
        public int IndexLayerAlpha = -1;
        public int Code;
        public int Bold;
        public int AjagScale = 1;

        public int ColorA = 255;
    }
}
