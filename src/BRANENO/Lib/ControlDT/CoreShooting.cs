/*
 * Draws frames of a white square that turns and shrinks toward the picture's centre as a step
 * count advances. Setup fixes the centre and the half-diagonal as the starting size; SetStep then
 * Draw paints one frame straight onto the control's surface, and on the last step the control is
 * refreshed, which repaints it.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using BRANENO.Lib.Geometric;

namespace BRANENO.Lib.ControlDT
{
    public class CoreShooting
    {
        private PictureBox CntrolPicture;
        private int NumStep;
        private int Step;
        CoreAngle Angle = new CoreAngle();
        private Point[] PointFrame = new Point[5];
        private int Cx;
        private int Cy;
        private int R ;

        public void Setup(PictureBox picture, int numStep)
        {
            CntrolPicture = picture;
            // At least one step, so the divisions in Draw never divide by zero.
            NumStep = Math.Max(1, numStep);
            Cx = CntrolPicture.Width / 2;
            Cy = CntrolPicture.Height / 2;
            R = (int)Math.Sqrt(Cx * Cx + Cy * Cy);
        }
        public void SetStep(int step)
        {
            Step = step;
        }

        public void Draw()
        {
            Graphics gs = CntrolPicture.CreateGraphics();
            // The angle moves from 32 to 96 over the steps and the size falls from R to 0; the
            // corners are 64 angle units apart. Example: NumStep 4 and Step 2 give angle 64 and
            // half of R.
            int a = (32 + 64 * Step / NumStep) & 0xff;
            int r = R * (NumStep - Step) / NumStep;

            PointFrame[0].X = Cx + Angle.CosX(a, r);
            PointFrame[0].Y = Cy + Angle.SinX(a, r);

            PointFrame[1].X = Cx + Angle.CosX(a + 64, r);
            PointFrame[1].Y = Cy + Angle.SinX(a + 64, r);

            PointFrame[2].X = Cx + Angle.CosX(a + 128, r);
            PointFrame[2].Y = Cy + Angle.SinX(a + 128, r);

            PointFrame[3].X = Cx + Angle.CosX(a + 192, r);
            PointFrame[3].Y = Cy + Angle.SinX(a + 192, r);

            // The first corner is repeated to close the outline.
            PointFrame[4].X = Cx + Angle.CosX(a, r);
            PointFrame[4].Y = Cy + Angle.SinX(a, r);

            gs.DrawLines(Pens.White, PointFrame);

            gs.Dispose();

            if (Step >= NumStep)
            {
                CntrolPicture.Refresh();
            }

        }

    }
}
