/*
 * Places a signature image on a canvas layer and lets the user drag or resize it in a PictureBox.
 * The placement is kept in two forms that are converted back and forth. One is a size-independent
 * spec: Scale, TypeAnchor, PosX and PosY, in units of the canvas diagonal times 10000. The other
 * is an absolute rectangle held in the doubles Fx1..Fy2 and mirrored, truncated, in RectSign.
 * SetupSign must run before SetupCanvas, because SpecToPoint reads the copied signature's size,
 * and SetupCanvas turns the spec into a rectangle. The mouse methods edit the doubles and redraw,
 * and MouseUp rebuilds the spec through PointToSpec. Draw and GetBackgroundImage read the current
 * RectSign.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.Geometric;

namespace BRANENO.Lib.Signature
{
    using Color = System.Drawing.Color;
    public class CoreSignatureDraw
    {
        /* --------------------------
            Sign Spec
         --------------------------- */
        public int   Scale;      // 10000 * Length / MaxLength
        /// <summary>
        /// Values 0–2 measure PosY from the y=0 edge of RectCanvas, with the signature at the
        /// right, centre or left. Values 3–5 do the same from the far y edge. Value 6 treats PosX
        /// and PosY as fractions of the free space. Any other value uses PosX and PosY as plain
        /// offsets.
        /// </summary>
        public int   TypeAnchor; // 配置タイプ 0〜6
        /// <summary>
        /// For anchors 0 and 3 this is the gap to the right edge; for anchors 2 and 5 it is the gap
        /// to the left edge. Centred anchors ignore it.
        /// </summary>
        public int   PosX;       // 10000 * sx / MaxLength
        public int   PosY;       // 10000 * sy / MaxLength
        public int   Rotation;   // 0〜255
        /// <summary>
        /// Passed unchanged as the weight argument of Overlay in Draw; SetupSign clamps it to
        /// 0–256.
        /// </summary>
        public int   Wight;      // 256 - 0 〜 256

        /// <summary>
        /// Assigned only by a SetupCanvas call with a non-null layer; Draw writes into it and
        /// GetBackgroundImage reads from it.
        /// </summary>
        private CoreBitmapLayer  LayerCanvas;   // メインレイヤー
        /// <summary>
        /// All Fx/Fy values are relative to this rectangle's x1,y1, and its width and height bound
        /// dragging.
        /// </summary>
        private CoreRect         RectCanvas;    // 切出位置
        /// <summary>
        /// Diagonal of RectCanvas, the unit for Scale and the positions; a 300×400 canvas gives
        /// 500.
        /// </summary>
        private double           SizeCanvas;    // スケールの基準
        
        /// <summary>
        /// Private copy filled by SetupSign; its SizeX/SizeY give the aspect ratio used when a
        /// corner is dragged.
        /// </summary>
        private CoreBitmapLayer  LayerSign;     // 署名レイヤー
        /// <summary>
        /// Always RectCanvas origin plus the truncated Fx/Fy values, so it is in canvas (and
        /// monitor) pixel coordinates.
        /// </summary>
        public CoreRect          RectSign;      // 署名位置
        
        /// <summary>
        /// Fx1..Fy2 are the signature corners relative to RectCanvas, kept as doubles. MouseMove
        /// adds deltas to them and truncates only when it writes RectSign, so sub-pixel steps are
        /// not lost between moves.
        /// </summary>
        private double Fx1;
        private double Fy1;
        private double Fx2;
        private double Fy2;

        /// <summary>
        /// Needed by DrawUI and all mouse methods; stays null until SetupUI.
        /// </summary>
        private PictureBox PictureCanvas;

        /* --------------------------
            Mouse OP
        --------------------------- */
        public enum MouseOpType
        {
            /// <summary>
            /// Pointer lies outside RectCanvas.
            /// </summary>
            Out,
            /// <summary>
            /// Pointer is inside the canvas but not on the signature; this is also the idle state
            /// after a drag.
            /// </summary>
            Nop,
            /// <summary>
            /// Pointer is inside RectSign, so dragging translates the whole box.
            /// </summary>
            Move,

            /// <summary>
            /// The four Point values mean the pointer is within 5 px of a RectSign corner; dragging
            /// then resizes the box at that corner.
            /// </summary>
            PointTL,
            PointTR,
            PointBL,
            PointBR,
        }

        /// <summary>
        /// Set by MouseDown and cleared by MouseUp; while it is set, MouseMove edits the box
        /// instead of hit-testing.
        /// </summary>
        private bool  IsLButtonDown;
        /// <summary>
        /// Written by SetOpType and reset to Nop by MouseUp and SetupUI; MouseMove's switch acts on
        /// it.
        /// </summary>
        public  MouseOpType MouseOP;
        /// <summary>
        /// Last pointer position in the flipped, bottom-left-origin coordinates; each move applies
        /// only the delta from here.
        /// </summary>
        private Point       MouseOrgPoint;

        /* ========================================
                    Constructor
        =========================================== */
        public CoreSignatureDraw()
        {
            // LayerCanvas and PictureCanvas remain null until SetupCanvas and SetupUI supply them.
            LayerSign  = new CoreBitmapLayer(10);
            RectSign   = new CoreRect();
            RectCanvas = new CoreRect();
        }

        /* ========================================
                    Canvas設定
        =========================================== */
        public void SetupSign(
                        CoreBitmapLayer layerSign, 
                        int scale = 1000, 
                        int typeAnchor = 0, 
                        int posX = 100, 
                        int posY = 100, 
                        int rotation = 0,
                        int wight = 256)
        {
            // MouseOverめんどいので署名画像をコピー
            LayerSign.Setup(layerSign);

            // Out-of-range inputs are pinned rather than rejected: typeAnchor -1 becomes 0, and
            // posX 12000 becomes 10000.
            TypeAnchor = Math.Min(6,   Math.Max(0, typeAnchor));
            Scale      = Math.Min(10000, Math.Max(0, scale));
            PosX       = Math.Min(10000, Math.Max(0, posX));
            PosY       = Math.Min(10000, Math.Max(0, posY));
            Rotation   = Math.Min(256,   Math.Max(0, rotation));
            Wight      = Math.Min(256,   Math.Max(0, wight));
        }

        /* ========================================
                    Canvas設定
        =========================================== */
        public void SetupCanvas(
            CoreBitmapLayer layerCanvas, 
            CoreRect        rectCanvas = null)
        {
            // A null layer keeps the previous one; SetupUI and GetBackgroundImage rely on this to
            // change only the rectangle.
            if( layerCanvas != null )
            {
                LayerCanvas = layerCanvas;
            }
            
            if( rectCanvas != null )
            {
                // Copies the coordinates, so later edits to the caller's rectangle do not move the
                // canvas.
                RectCanvas.Set(
                    rectCanvas.x1,
                    rectCanvas.y1,
                    rectCanvas.x2,
                    rectCanvas.y2);
            }
            else
            {
                // With no rectangle the whole layer is used; this needs LayerCanvas to have been
                // set by an earlier call.
                RectCanvas.Set(0, 0, LayerCanvas.SizeX, LayerCanvas.SizeY);
            }
            
            // Example: a 300×400 region gives 500, so Scale 1000 makes the signature diagonal 50
            // px.
            SizeCanvas = Math.Sqrt(
                RectCanvas.Width()  * (double)RectCanvas.Width() +
                RectCanvas.Height() * (double)RectCanvas.Height());

            // 署名位置の計算
            SpecToPoint();
        }

        /* ========================================
            UI設定 : MonitorはPictureBoxの
        =========================================== */
        public void SetupUI(PictureBox pictureCanvas, CoreRect rectMonitor)
        {
            PictureCanvas = pictureCanvas;

            this.SetupCanvas(null, rectMonitor);

            DrawUI();

            IsLButtonDown = false;
            MouseOP = MouseOpType.Nop;
            
            /*
               PictureBoxのOriginは対象画面の左上だが
               ここで使う座標は左下としたい。
             */
        }

        /* ========================================
            スペック値　→　位置指定
            * RectCanvasの位置は関係ない
            * （画像の左上を基準に考える）
        =========================================== */
        public void SpecToPoint()
        {
            // 比率から、実際のサイズへ変換するための係数
            // 10000 * Length / MaxLength
            double maxLen = Math.Sqrt(
                LayerSign.SizeX * (double)LayerSign.SizeX + 
                LayerSign.SizeY * (double)LayerSign.SizeY);

            // The floor of 1 keeps an empty signature from dividing by zero.
            maxLen = Math.Max(1,maxLen);

            // 署名サイズ
            double sgnLen  = SizeCanvas * Scale / 10000.0;
            // The signature diagonal is split in the image's own proportions: sgnLen 50 with a
            // 30×40 signature (diagonal 50) gives 30×40.
            double sgnLenX = sgnLen * LayerSign.SizeX / maxLen;
            double sgnLenY = sgnLen * LayerSign.SizeY / maxLen;

            // 実際のオフセット値
            double dx = SizeCanvas * PosX / 10000.0;
            // Offsets use the same diagonal unit: PosX 1000 on a diagonal of 500 gives 50 px.
            double dy = SizeCanvas * PosY / 10000.0;

            // 絶対位置計算 : Canvas Origin is Left-Bottum
            // 1〜3 : TOP
            // 4〜6 : Bottom
            // 1〜6 : Base (Right/Left)
            // 7〜  : Free Pos
            switch( TypeAnchor )
            {
                // The right edge sits dx in from the canvas width; with width 300, dx 50 and width
                // 30, Fx2 is 250 and Fx1 is 220.
                case 0: // 1. TOP Right
                    Fx2 = RectCanvas.Width() - dx;
                    Fy1 = dy;
                    Fx1 = Fx2 - sgnLenX;
                    Fy2 = Fy1 + sgnLenY;
                    break;

                // Centred horizontally, so PosX has no effect; y is measured from the y=0 edge.
                case 1: // 2. Top Center
                    Fx1 = (RectCanvas.Width() - sgnLenX) * 0.5;
                    Fy1 = dy;
                    Fx2 = Fx1 + sgnLenX;
                    Fy2 = Fy1 + sgnLenY;
                    break;

                case 2: // 3. Top Left
                    Fx1 = dx;
                    Fy1 = dy;
                    Fx2 = Fx1 + sgnLenX;
                    Fy2 = Fy1 + sgnLenY;
                    break;

                // Anchored to the right edge and to the far y edge (Height), with the box growing
                // back toward y=0.
                case 3: // 4. Bottom Right (?)
                    Fx2 = RectCanvas.Width()  - dx;
                    Fy2 = RectCanvas.Height() - dy;
                    Fx1 = Fx2 - sgnLenX;
                    Fy1 = Fy2 - sgnLenY;
                    break;

                // Centred horizontally and measured from the far y edge.
                case 4: // 5. Bottom Center (?)
                    Fx1 = (RectCanvas.Width() - sgnLenX) * 0.5;
                    Fy2 = RectCanvas.Height() - dy;
                    Fx2 = Fx1 + sgnLenX;
                    Fy1 = Fy2 - sgnLenY;
                    break;

                // Left edge at dx, measured from the far y edge.
                case 5: // 6. Bottom Left (?)
                    Fx1 = dx;
                    Fy2 = RectCanvas.Height() - dy;
                    Fx2 = Fx1 + sgnLenX;
                    Fy1 = Fy2 - sgnLenY;
                    break;

                // PosX is a fraction of the free width: 0 is flush with x=0 and 10000 is flush
                // with the opposite edge. With width 300, signature width 30 and PosX 5000, Fx1 is
                // 135.
                case 6: //. Base 
                    Fx1 = (RectCanvas.Width()  - sgnLenX) * PosX / 10000.0;
                    Fy1 = (RectCanvas.Height() - sgnLenY) * PosY / 10000.0;
                    Fx2 = Fx1 + sgnLenX;
                    Fy2 = Fy1 + sgnLenY;
                    break;

                // Reached only when TypeAnchor is set directly to a value outside 0–6, since
                // SetupSign clamps it.
                default: // Free Pos
                    Fx1 = dx;
                    Fy1 = dy;
                    Fx2 = Fx1 + sgnLenX;
                    Fy2 = Fy1 + sgnLenY;
                    break;
            }
            
            // The doubles are truncated toward zero here; Fx1..Fy2 keep their fractional parts.
            RectSign.Set(
                RectCanvas.x1 + (int)Fx1,
                RectCanvas.y1 + (int)Fy1,
                RectCanvas.x1 + (int)Fx2,
                RectCanvas.y1 + (int)Fy2);
        }

        /* ========================================
            位置指定　→　スペック値
        =========================================== */
        public void PointToSpec()
        {
            // 署名の対角線の長さ
            double diagonal = Math.Sqrt(
                (Fx2-Fx1)*(Fx2-Fx1) + (Fy2-Fy1)*(Fy2-Fy1));

            // Scale is the signature diagonal over the canvas diagonal: a 30×40 box on a 500
            // diagonal gives 1000. The floor of 1 guards against a zero canvas.
            SizeCanvas = Math.Max(1,SizeCanvas);

            // スケール
            Scale = (int)(10000 * diagonal / SizeCanvas);

            // 中央からのずれで水平配置を探す
            int offCenter = Math.Abs((int)(Fx1+Fx2)/2 - RectCanvas.Width()/2) * 5;

            // 底辺が高い位置にある画像は上辺から判断
            if( Fy1 < RectCanvas.Height()-Fy2 )
            {
                // The box is nearer the y=0 edge, so PosY is its gap to that edge and only anchors
                // 0–2 are chosen here.
                PosY = (int)(10000 * Fy1/SizeCanvas);

                // The side with the smaller gap wins: a larger left gap anchors to the right, with
                // PosX measured from the right edge.
                if( Fx1 > RectCanvas.Width() - Fx2 )
                {
                    TypeAnchor = 0;
                    PosX = (int)(10000 * (RectCanvas.Width() - Fx2) / SizeCanvas);
                }
                else
                {
                    TypeAnchor = 2;
                    PosX = (int)(10000 * Fx1 / SizeCanvas);
                }

                // offCenter is five times the distance between the box centre and the canvas
                // centre; the centred anchor is chosen only when that is smaller than both side
                // gaps. Width 300 with a box at 130–170 gives 0, so it is centred. A box at
                // 100–140 gives 150, which is not below 100, so it is not.
                if( offCenter < (int)Fx1 && offCenter < RectCanvas.Width() - (int)Fx2 )
                {
                    TypeAnchor = 1;
                }
            }
            else
            {
                // The box is nearer the far y edge, so PosY is its gap to Height and anchors 3–5
                // are used. PointToSpec never produces 6.
                PosY = (int)(10000 * (RectCanvas.Height() - Fy2) / SizeCanvas);

                if( Fx1 > RectCanvas.Width() - Fx2 )
                {
                    TypeAnchor = 3;
                    PosX = (int)(10000 * (RectCanvas.Width() - Fx2)/ SizeCanvas);
                }
                else
                {
                    TypeAnchor = 5;
                    PosX = (int)(10000 * Fx1 / SizeCanvas);
                }

                // As above; the PosX set by the side branch remains but is ignored for a centred
                // anchor.
                if( offCenter < (int)Fx1 && offCenter < RectCanvas.Width() - (int)Fx2 )
                {
                    TypeAnchor = 4;
                }
            }
        }

        /* ========================================
                            描画
        =========================================== */
        public void Draw()
        {
            // Blends the signature copy into the canvas layer at RectSign using Wight.
            LayerCanvas.Overlay(LayerSign, RectSign, null, Wight);
        }

        /* ------------------------------
            マーカー描画
        --------------------------------- */
        public void DrawUI()
        {
            // CreateGraphics draws straight onto the control, so the marks disappear at the next
            // repaint and DrawUI must run again after any change.
            Graphics g = PictureCanvas.CreateGraphics();
            
            // Refresh repaints the control first, which erases the previous frame's marks before
            // the new ones are drawn.
            PictureCanvas.Refresh();

            int x1 = RectSign.x1;
            // RectSign uses a bottom-left origin but GDI+ uses top-left, so y is flipped. With
            // Height 200 and RectSign y 10..50, screen y becomes 150..190.
            int y1 = PictureCanvas.Height - RectSign.y2;
            int x2 = RectSign.x2;
            int y2 = PictureCanvas.Height - RectSign.y1;

            Pen markPen = new Pen(Color.White, 1.0f);

            // 署名枠
            g.DrawLine(markPen, x1, y1, x2, y1);
            g.DrawLine(markPen, x2, y1, x2, y2);
            g.DrawLine(markPen, x2, y2, x1, y2);
            g.DrawLine(markPen, x1, y2, x1, y1);
            
            markPen.Dispose();

            /* -----------------
                四隅のポイント
            -------------------- */
            int N = 7;  // 7 x 7 矩形
            // N2 is 3, so each 7×7 dot is centred on its corner.
            int N2 = N/2;

            SolidBrush markBrush = new SolidBrush(Color.White);

            g.FillEllipse(markBrush, x1-N2, y1-N2, N, N);
            g.FillEllipse(markBrush, x2-N2, y1-N2, N, N);
            g.FillEllipse(markBrush, x1-N2, y2-N2, N, N);
            g.FillEllipse(markBrush, x2-N2, y2-N2, N, N);
            
            markBrush.Dispose();

            g.Dispose();
        }

        /* ========================================
            マウス操作
        =========================================== */
        public bool MouseDown()
        {
            // A repeated down event while the button is held is ignored and returns false.
            if( !IsLButtonDown )
            {
                IsLButtonDown = true;

                /* ---------------------------
                    相対位置の取得
                ------------------------------ */
                Point p1 = Cursor.Position;

                // フォームの左上からの相対位置に変換
                Point p2 = PictureCanvas.PointToClient(p1);

                // 現在位置を記録
                p2.Y = PictureCanvas.Height - p2.Y;
                // Stored in the same flipped coordinates that SetOpType and MouseMove use.
                MouseOrgPoint = p2;

                // 画像出力
                return SetOpType(p2);
            }
            return false;
        }

        public bool MouseUp()
        {
            // Commits only if a press was recorded; a stray up event returns false.
            if( IsLButtonDown )
            {
                IsLButtonDown = false;

                // Any operation other than Nop, including Out, converts the dragged box back to
                // spec values; the true result tells the caller the spec changed.
                if( MouseOP != MouseOpType.Nop )
                {
                    PointToSpec();
                    MouseOP = MouseOpType.Nop;
                    return true;
                }
            }
            return false;
        }

        public bool MouseMove()
        {
            /* ---------------------------
                相対位置の取得
            ------------------------------ */
            Point p1 = Cursor.Position;

            // フォームの左上からの相対位置に変換
            Point p2 = PictureCanvas.PointToClient(p1);

            // 現在位置を記録
            p2.Y = PictureCanvas.Height - p2.Y;

            // Without a held button, MouseMove only hit-tests so the cursor shape follows the
            // pointer.
            if( IsLButtonDown )
            {
                // Nothing happens for Nop or a zero movement, so MouseOrgPoint keeps the last
                // applied position.
                if( MouseOP != MouseOpType.Nop && p2 != MouseOrgPoint )
                {
                    // dy is only applied by Move; corner drags derive height from the width.
                    double dx = (p2.X - MouseOrgPoint.X);
                    double dy = (p2.Y - MouseOrgPoint.Y);

                    // These are taken before the switch so a Move keeps the original size during
                    // clamping; the resize cases overwrite them with the new size.
                    double ww = Fx2 - Fx1;
                    double hh = Fy2 - Fy1;

                    double wwCanvas = RectCanvas.Width();
                    double hhCanvas = RectCanvas.Height();

                    switch( MouseOP )
                    {
                        case MouseOpType.Move:
                            Fx1 += dx;
                            Fy1 += dy;
                            Fx2 += dx;
                            Fy2 += dy;
                            break;

                        // The width changes at Fx1 and the height follows the signature's aspect
                        // ratio with Fy2 fixed. A 300×150 image at width 120 gets height 60.
                        case MouseOpType.PointTL:
                            Fx1 += dx;
                            SizeLimitFX1();
                            ww = Fx2 - Fx1;
                            hh = ww * LayerSign.SizeY/LayerSign.SizeX;
                            Fy1 = Fy2 - hh;
                            break;

                        // Same as above, but the width changes at Fx2.
                        case MouseOpType.PointTR:
                            Fx2 += dx;
                            SizeLimitFX2();
                            ww = Fx2 - Fx1;
                            hh = ww * LayerSign.SizeY/LayerSign.SizeX;
                            Fy1 = Fy2 - hh;
                            break;

                        // Width changes at Fx1 while Fy1 stays fixed and Fy2 moves.
                        case MouseOpType.PointBL:
                            Fx1 += dx;
                            SizeLimitFX1();
                            ww = Fx2 - Fx1;
                            hh = ww * LayerSign.SizeY/LayerSign.SizeX;
                            Fy2 = Fy1 + hh;
                            break;

                        // Width changes at Fx2 while Fy1 stays fixed and Fy2 moves.
                        case MouseOpType.PointBR:
                            Fx2 += dx;
                            SizeLimitFX2();
                            ww = Fx2 - Fx1;
                            hh = ww * LayerSign.SizeY/LayerSign.SizeX;
                            Fy2 = Fy1 + hh;
                            break;
                    }

                    // Left-Right Check
                    if( Fx1 < 0 )
                    {
                        // A box past an edge is shifted back inside with its size kept, not
                        // shrunk.
                        Fx1 = 0;
                        Fx2 = ww;
                    }
                    if( Fx2 > wwCanvas )
                    {
                        Fx2 = wwCanvas;
                        Fx1 = wwCanvas - ww;
                    }

                    // Top-Bottom Check
                    if( Fy1 < 0 )
                    {
                        // Same shift for y; a box taller than the canvas ends with Fy1 negative,
                        // because the second check runs last.
                        Fy1 = 0;
                        Fy2 = hh;
                    }
                    if( Fy2 > hhCanvas )
                    {
                        Fy2 = hhCanvas;
                        Fy1 = hhCanvas - hh;
                    }

                    // Move
                    RectSign.Set(
                        RectCanvas.x1 + (int)Fx1, 
                        RectCanvas.y1 + (int)Fy1, 
                        RectCanvas.x1 + (int)Fx2, 
                        RectCanvas.y1 + (int)Fy2);

                    // The next move's delta is measured from here, so motion is applied step by
                    // step.
                    MouseOrgPoint = p2;

                    // Redraws the markers at once.
                    DrawUI();

                    return true;
                }
            }
            else
            {
                // The hit-test result is discarded, and hovering always returns false.
                SetOpType(p2);
            }
            return false;
        }

        // 署名サイズの制限
        private void SizeLimitFX1()
        {
            // Keeps the width between 50 px and the canvas width by moving Fx1 with Fx2 fixed.
            // With Fx2 at 200, dragging Fx1 to 180 gives width 20 and resets Fx1 to 150. On a
            // canvas narrower than 50 the second check wins.
            double ww = Fx2 - Fx1;
            double wwCanvas = RectCanvas.Width();

            // 縮小側の制限
            double lmin = 50;
            if( ww < lmin )
            {
                ww = lmin;
                Fx1 = Fx2 - ww;
            }

            // 拡大側の制限
            if( ww > wwCanvas )
            {
                ww = wwCanvas;
                Fx1 = Fx2 - ww;
            }
        }

        // 署名サイズの制限
        private void SizeLimitFX2()
        {
            // Mirror of SizeLimitFX1 that moves Fx2 with Fx1 fixed.
            double ww = Fx2 - Fx1;
            double wwCanvas = RectCanvas.Width();

            // 縮小側の制限
            double lmin = 50;
            if( ww < lmin )
            {
                ww = lmin;
                Fx2 = Fx1 + ww;
            }

            // 拡大側の制限
            if( ww > wwCanvas )
            {
                ww = wwCanvas;
                Fx2 = Fx1 + ww;
            }
        }


        // 署名状態の設定
        private bool SetOpType(Point cp)
        {
            // Corners are tested before the interior, so a press within 5 px of a corner resizes
            // instead of moving. On a box under 10 px wide the earlier tests take precedence.
            if( Math.Abs(cp.X - RectSign.x1) < 5 && Math.Abs(cp.Y - RectSign.y1) < 5 )
            {
                PictureCanvas.Cursor = Cursors.SizeNESW;
                MouseOP = MouseOpType.PointTL;
                return true;
            }
            if( Math.Abs(cp.X - RectSign.x1) < 5 && Math.Abs(cp.Y - RectSign.y2) < 5 )
            {
                PictureCanvas.Cursor = Cursors.SizeNWSE;
                MouseOP = MouseOpType.PointBL;
                return true;
            }
            if( Math.Abs(cp.X - RectSign.x2) < 5 && Math.Abs(cp.Y - RectSign.y1) < 5 )
            {
                PictureCanvas.Cursor = Cursors.SizeNWSE;
                MouseOP = MouseOpType.PointTR;
                return true;
            }
            if( Math.Abs(cp.X - RectSign.x2) < 5 && Math.Abs(cp.Y - RectSign.y2) < 5 )
            {
                PictureCanvas.Cursor = Cursors.SizeNESW;
                MouseOP = MouseOpType.PointBR;
                return true;
            }
            // Inside the box but away from the corners means the whole box moves.
            if( RectSign.In(cp.X, cp.Y) )
            {
                PictureCanvas.Cursor = Cursors.SizeAll;
                MouseOP = MouseOpType.Move;
                return true;
            }
            // Off the signature, the state depends only on whether the point lies in the canvas;
            // both cases return false.
            if( RectCanvas.In(cp.X, cp.Y) )
            {
                PictureCanvas.Cursor = Cursors.Default;
                MouseOP = MouseOpType.Nop;
            }
            else
            {
                PictureCanvas.Cursor = Cursors.Hand;
                MouseOP = MouseOpType.Out;
            }
            return false;
        }

        public System.Drawing.Bitmap GetBackgroundImage(
            int sizeX, 
            int sizeY
            )
        {
            // Saves the monitor rectangle before switching to the full layer. SetupCanvas then
            // recomputes RectSign from the unchanged spec at full-layer resolution, so the region
            // is cut out at the layer's own size.
            CoreRect rectSv = new CoreRect(RectCanvas);

            //　最大サイズで取込む
            this.SetupCanvas(null, null);

            // The caller receives this bitmap and is responsible for disposing of it.
            System.Drawing.Bitmap bmpDstOmote = new System.Drawing.Bitmap(sizeX, sizeY);
            
            // 画像プレビュー
            System.Drawing.Bitmap bmpSrc = new System.Drawing.Bitmap(RectSign.Width(),RectSign.Height());
            
            // Copies the part of the canvas layer under the full-resolution RectSign into bmpSrc,
            // which has the same size.
            CoreBitmapLayerDT.Output(
                LayerCanvas,
                bmpSrc,
                null,
                0,0,
                RectSign,true);

            Graphics gg = Graphics.FromImage(bmpDstOmote);
            gg.InterpolationMode = InterpolationMode.HighQualityBicubic;
            
            // The cut-out is stretched to sizeX×sizeY, so its aspect ratio is not kept unless the
            // caller matches it.
            gg.DrawImage(bmpSrc,0,0,sizeX,sizeY);
            bmpSrc.Dispose();
            
            gg.Dispose();

            // Canvas位置を戻す
            this.SetupCanvas(null, rectSv);

            // The restore has already rerun SpecToPoint with the saved rectangle, so RectSign is
            // back in monitor coordinates, up to truncation.
            return bmpDstOmote;
        }
    }
}
