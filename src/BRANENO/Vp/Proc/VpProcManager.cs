/*
 * Holds a set of painting procedure records together with fixed lookup tables of procedure-kind,
 * colour, brush, material and detail names. The manager owns a preallocated array of `VpProcSt`
 * records, and `NumberOfProcedure` marks how many of them are in use. `PointOfProcedure` is a
 * cursor into that array: `SetPoint` moves it, and `Get` deep-copies the record it points at into
 * a caller-supplied object. `Copy` replaces this manager's records with another manager's, and
 * each record copies itself field by field through `VpProcSt.Copy`. Every copy goes into existing
 * objects rather than sharing references, so edits to a retrieved record do not reach the stored
 * one.
 */
namespace BRANENO.Vp.Proc
{
    using BRANENO.Lib.MathEx;

    public class VpProcManager
    {
        /// <summary>
        /// Descriptive header for a procedure set; every string starts as "" and the signature
        /// fields start at fixed values.
        /// </summary>
        public class VpProcHeaderSt
        {
            public int Version;

            public string ID;
            public string Title;
            public string Description;
            public string Author;
            public string Copyright;
            public string Url;
            public string Password;
            public string BaseAgent;

            public string CodeSign;
            public int SignatureScale;
            public int SignatureTypeAnchor;
            public int SignaturePosX;
            public int SignaturePosY;
            public int SignatureRotation;
            public int SignatureWight;

            public VpProcHeaderSt()
            {
                Version = 100;
                ID = "";
                Title = "";
                Description = "";
                Author = "";
                Copyright = "";
                Url = "";
                Password = "";
                BaseAgent = "";
                CodeSign = "";
                SignatureScale = 1000;
                SignatureTypeAnchor = 0;
                SignaturePosX = 100;
                SignaturePosY = 100;
                SignatureRotation = 0;
                // Defaults to `PROC_MAX`, which is 256.
                SignatureWight = VpProcManager.PROC_MAX;
            }
        };

        /// <summary>
        /// One procedure record with two groups of parameter slots, integer and table, each sized
        /// `PROC_MAX_PARAM` (32).
        /// </summary>
        public class VpProcSt
        {
            public int ProcedureCode;
            public string NameProc;

            /// <summary>
            /// `Copy` carries this count over, but it does not limit the int slots copied; all 32
            /// are copied regardless.
            /// </summary>
            public int NumberOfInt;
            public string[] NameInt = new string[VpProcManager.PROC_MAX_PARAM];
            /// <summary>
            /// Each of the 32 int parameter slots holds three values.
            /// </summary>
            public int[,] ParamInt = new int[VpProcManager.PROC_MAX_PARAM, 3];
            public int[] CategoryInt = new int[VpProcManager.PROC_MAX_PARAM];

            public int NumberOfTable;
            public string[] NameTable = new string[VpProcManager.PROC_MAX_PARAM];
            /// <summary>
            /// Each table parameter slot holds a 3 by 4 block of values.
            /// </summary>
            public int[,,] ParamTable = new int[VpProcManager.PROC_MAX_PARAM, 3, 4];
            public int[] CategoryTable = new int[VpProcManager.PROC_MAX_PARAM];
            /// <summary>
            /// Takes 32 × 3 × 256 = 24,576 bytes per record, so the 256 records a manager
            /// preallocates hold about 6.3 MB of these bytes alone.
            /// </summary>
            public byte[,,] TableExpand = new byte[VpProcManager.PROC_MAX_PARAM, 3, VpProcManager.PROC_MAX];

            /// <summary>
            /// Names start as "" rather than null, because `string.Copy` in `Copy` throws on a null
            /// argument.
            /// </summary>
            public VpProcSt()
            {
                NameProc = "";
                for (int i = 0; i < VpProcManager.PROC_MAX_PARAM; i++)
                {
                    NameInt[i] = "";
                    NameTable[i] = "";
                }
            }

            /// <summary>
            /// Deep copy from `src` into this record's existing arrays; no array references are
            /// shared.
            /// </summary>
            public void Copy(VpProcSt src)
            {
                int ip;
                int j;
                int k;

                ProcedureCode = src.ProcedureCode;
                // `string.Copy` yields a new string instance rather than the same reference.
                NameProc = string.Copy(src.NameProc);
                NumberOfInt = src.NumberOfInt;
                for (ip = 0; ip < VpProcManager.PROC_MAX_PARAM; ip++)
                {
                    NameInt[ip] = string.Copy(src.NameInt[ip]);
                    for (j = 0; j < 3; j++)
                    {
                        ParamInt[ip, j] = src.ParamInt[ip, j];
                    }
                    CategoryInt[ip] = src.CategoryInt[ip];
                }

                // Assigned before the `TableExpand` loop below, so that loop is bounded by the
                // source's table count.
                NumberOfTable = src.NumberOfTable;
                for (ip = 0; ip < VpProcManager.PROC_MAX_PARAM; ip++)
                {
                    NameTable[ip] = string.Copy(src.NameTable[ip]);
                    for (j = 0; j < 3; j++)
                    {
                        for (k = 0; k < 4; k++)
                        {
                            ParamTable[ip, j, k] = src.ParamTable[ip, j, k];
                        }
                    }
                    CategoryTable[ip] = src.CategoryTable[ip];
                }
                // Copies only the first `NumberOfTable` slots, for example 2 slots × 3 × 256 =
                // 1,536 bytes; slots from `NumberOfTable` up keep whatever this record held
                // before.
                for (ip = 0; ip < NumberOfTable; ip++)
                {
                    for (j = 0; j < 3; j++)
                    {
                        for (k = 0; k < VpProcManager.PROC_MAX; k++)
                        {
                            TableExpand[ip, j, k] = src.TableExpand[ip, j, k];
                        }
                    }
                }
            }
        };

        /// <summary>
        /// Sizes the `Procedure` array and the last dimension of `TableExpand`.
        /// </summary>
        public const int PROC_MAX = 256;
        public const int PROC_MAX_NAME = 32;
        public const int PROC_MAX_PARAM = 32;
        /// <summary>
        /// The colour, brush, material and detail name tables all share the 32-slot parameter size.
        /// </summary>
        public const int PROC_MAX_COLOR = PROC_MAX_PARAM;
        public const int PROC_MAX_BRUSH = PROC_MAX_PARAM;
        public const int PROC_MAX_MATERIAL = PROC_MAX_PARAM;
        public const int PROC_MAX_DETAIL = PROC_MAX_PARAM;
        public const int PROC_MAX_CATEGORY = 8;

        /// <summary>
        /// Covers codes 0 to 15 and sizes `CodeProc` and `NameProc`, which are indexed by these
        /// codes.
        /// </summary>
        public const int PROC_NUM = 16;
        public const int PROC_INVALID = 0;
        public const int PROC_AWARE = 1;
        public const int PROC_COLOR = 2;
        public const int PROC_FORM = 3;
        public const int PROC_GROUND = 4;
        public const int PROC_LOW = 5;
        public const int PROC_REGION = 6;
        public const int PROC_PLANE = 7;
        public const int PROC_LINE = 8;
        public const int PROC_RENDER = 9;
        public const int PROC_BLOT = 10;
        public const int PROC_FILTER = 11;
        public const int PROC_BRUSH = 12;
        public const int PROC_BRUSH_WIPE = 13;
        public const int PROC_BRUSH_TRACE = 14;
        public const int PROC_DETAIL = 15;

        /// <summary>
        /// Counts the three levels below, 0 to 2.
        /// </summary>
        public const int REQUEST_RANGE = 3;
        public const int REQUEST_SUBTLE = 0;
        public const int REQUEST_NORMAL = 1;
        public const int REQUEST_INTENSE = 2;

        /// <summary>
        /// A separate numbering that starts again at 0, so these values overlap the level constants
        /// above.
        /// </summary>
        public const int REQUEST_INVALID = 0;
        public const int REQUEST_MATERIAL = 1;
        public const int REQUEST_AWARENESS = 2;
        public const int REQUEST_FORM = 3;
        public const int REQUEST_COLOR = 4;
        public const int REQUEST_TOUCH = 5;

        /// <summary>
        /// `NumberOfProcedure` counts the records in use at the front of `Procedure`, and
        /// `PointOfProcedure` is the cursor that `Get` reads from.
        /// </summary>
        public int NumberOfProcedure;
        public int PointOfProcedure;

        public VpProcHeaderSt Header = new VpProcHeaderSt();

        /// <summary>
        /// Both arrays are indexed by the `PROC_*` codes; `CodeProc` maps each code to itself.
        /// </summary>
        public int[] CodeProc = new int[PROC_NUM];
        public string[] NameProc = new string[PROC_NUM];

        /// <summary>
        /// The constructor fills only the leading entries of these 32-slot tables, and the
        /// remaining slots stay null.
        /// </summary>
        public string[] NameColor = new string[PROC_MAX_COLOR];
        public string[] NameBrush = new string[PROC_MAX_BRUSH];
        public string[] NameMaterial = new string[PROC_MAX_MATERIAL];
        public string[] NameDetail = new string[PROC_MAX_DETAIL];
        /// <summary>
        /// Starts with 256 entries; `Copy` can enlarge it but never shrinks it.
        /// </summary>
        public VpProcSt[] Procedure = new VpProcSt[PROC_MAX];

        public VpProcManager()
        {
            NumberOfProcedure = 0;
            PointOfProcedure = 0;
            // Every slot gets a record up front, so `Get` and `Copy` find a non-null object at
            // each index below `PROC_MAX`.
            for (int i = 0; i < PROC_MAX; i++)
            {
                Procedure[i] = new VpProcSt();
            }

            // An identity mapping in which each code is stored at its own index.
            CodeProc[PROC_INVALID] = PROC_INVALID;
            CodeProc[PROC_AWARE] = PROC_AWARE;
            CodeProc[PROC_COLOR] = PROC_COLOR;
            CodeProc[PROC_FORM] = PROC_FORM;
            CodeProc[PROC_GROUND] = PROC_GROUND;
            CodeProc[PROC_LOW] = PROC_LOW;
            CodeProc[PROC_REGION] = PROC_REGION;
            CodeProc[PROC_PLANE] = PROC_PLANE;
            CodeProc[PROC_LINE] = PROC_LINE;
            CodeProc[PROC_RENDER] = PROC_RENDER;
            CodeProc[PROC_BLOT] = PROC_BLOT;
            CodeProc[PROC_FILTER] = PROC_FILTER;
            CodeProc[PROC_BRUSH] = PROC_BRUSH;
            CodeProc[PROC_BRUSH_WIPE] = PROC_BRUSH_WIPE;
            CodeProc[PROC_BRUSH_TRACE] = PROC_BRUSH_TRACE;
            CodeProc[PROC_DETAIL] = PROC_DETAIL;

            NameProc[PROC_INVALID] = "invalid";
            NameProc[PROC_AWARE] = "Aware";
            NameProc[PROC_COLOR] = "Color";
            NameProc[PROC_FORM] = "Form";
            NameProc[PROC_GROUND] = "Ground";
            NameProc[PROC_LOW] = "Low";
            NameProc[PROC_REGION] = "Region";
            NameProc[PROC_PLANE] = "Plane";
            NameProc[PROC_LINE] = "Line";
            NameProc[PROC_RENDER] = "Render";
            NameProc[PROC_BLOT] = "Blot";
            NameProc[PROC_FILTER] = "Filter";
            NameProc[PROC_BRUSH] = "Brush";
            NameProc[PROC_BRUSH_WIPE] = "Wipe";
            NameProc[PROC_BRUSH_TRACE] = "Trace";
            NameProc[PROC_DETAIL] = "Detail";

            // Fills 16 of the 32 colour slots.
            NameColor[0] = "Rabica";
            NameColor[1] = "Purts";
            NameColor[2] = "Quapeo";
            NameColor[3] = "Plince";
            NameColor[4] = "Saplet";
            NameColor[5] = "Patomis";
            NameColor[6] = "Ponit";
            NameColor[7] = "Liks";
            NameColor[8] = "Estpa";
            NameColor[9] = "Illena";
            NameColor[10] = "Ira";
            NameColor[11] = "Gotchi";
            NameColor[12] = "Edleen";
            NameColor[13] = "Vufea";
            NameColor[14] = "Parmi";
            NameColor[15] = "Farica";

            // Fills 8 of the 32 brush slots.
            NameBrush[0] = "Edleen";
            NameBrush[1] = "Gotchi";
            NameBrush[2] = "Patomis";
            NameBrush[3] = "Plince";
            NameBrush[4] = "Ponit";
            NameBrush[5] = "Purts";
            NameBrush[6] = "Saplet";
            NameBrush[7] = "Vufea";

            // Index 0 holds an empty string and 1 to 19 hold names, 20 slots in all.
            NameMaterial[0] = "";
            NameMaterial[1] = "PaperMedium";
            NameMaterial[2] = "PaperRough";
            NameMaterial[3] = "Washi";
            NameMaterial[4] = "PaperPastel";
            NameMaterial[5] = "CanvasFine";
            NameMaterial[6] = "CanvasMedium";
            NameMaterial[7] = "CanvasLoose";
            NameMaterial[8] = "CanvasCrossed";
            NameMaterial[9] = "CanvasHemp";
            NameMaterial[10] = "StuccoSmooth";
            NameMaterial[11] = "StuccoRough";
            NameMaterial[12] = "SandFine";
            NameMaterial[13] = "SandRough";
            NameMaterial[14] = "Plaster";
            NameMaterial[15] = "CorkNatural";
            NameMaterial[16] = "CorkMarble";
            NameMaterial[17] = "WoodSmooth";
            NameMaterial[18] = "WoodRough";
            NameMaterial[19] = "Stone";

            // Fills indices 0 to 16, 17 of the 32 detail slots.
            NameDetail[0] = "nop";
            NameDetail[1] = "x0";
            NameDetail[2] = "x1";
            NameDetail[3] = "x2";
            NameDetail[4] = "y0";
            NameDetail[5] = "y1";
            NameDetail[6] = "y2";
            NameDetail[7] = "xy1";
            NameDetail[8] = "xy2";
            NameDetail[9] = "yx1";
            NameDetail[10] = "yx2";
            NameDetail[11] = "dot1";
            NameDetail[12] = "dot2";
            NameDetail[13] = "quad1";
            NameDetail[14] = "quad2";
            NameDetail[15] = "diamond1";
            NameDetail[16] = "diamond2";
        }

        /// <summary>
        /// Clamps the requested index into the used range; for example, with 5 procedures, 9
        /// becomes 4 and -2 becomes 0.
        /// </summary>
        public void SetPoint(int point)
        {
            point = CoreMath.MinMax(point, 0, NumberOfProcedure - 1);
            PointOfProcedure = point;
        }

        /// <summary>
        /// Overwrites `param` with the record under the cursor, so `param` must already exist and
        /// later edits to it leave the stored record unchanged.
        /// </summary>
        public void Get(VpProcSt param)
        {
            param.Copy(Procedure[PointOfProcedure]);
        }

        /// <summary>
        /// Takes the record count and records from `other`, but this manager's `Header` is left as
        /// it was.
        /// </summary>
        public void Copy(VpProcManager other)
        {
            NumberOfProcedure = other.NumberOfProcedure;
            // Reset so the cursor stays valid even when `other` holds fewer records.
            PointOfProcedure = 0;
            // `Array.Resize` keeps the existing records and adds null slots; for example, a count
            // of 300 adds slots 256 to 299.
            if (NumberOfProcedure > Procedure.Length)
            {
                System.Array.Resize(ref Procedure, NumberOfProcedure);
            }
            // Only the first `NumberOfProcedure` records are copied; any records past that keep
            // their old contents.
            for (int i = 0; i < NumberOfProcedure; i++)
            {
                // Fills the null slots left by the resize before copying into them.
                if (Procedure[i] == null)
                {
                    Procedure[i] = new VpProcSt();
                }
                Procedure[i].Copy(other.Procedure[i]);
            }
        }
    };
}
