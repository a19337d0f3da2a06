using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.RegistApp;
using BRANENO.Vp.Proc;
using BRANENO.Vp.Score;
using Xunit;

namespace WellaRen.Tests
{
    public class ScoreTests
    {
        // an app whose slots live in a folder of their own, with the score marks of Assets\Score (beside the tests) loaded
        static AppVp6Desktop App(string dir)
        {
            var app = new AppVp6Desktop();
            app.PathAppData = app.Manager.PathData = dir;
            Directory.CreateDirectory(Path.Combine(dir, "Slot1"));
            app.LoadScoreImage(null);
            return app;
        }

        static string Folder() => Path.Combine(Path.GetTempPath(), "ScoreTests" + Guid.NewGuid().ToString("N"));

        // a coloured picture, with a grey frame in its middle when frame > 0
        static void SavePicture(string path, int w, int h, int tone, int frame = 0)
        {
            var layer = new CoreBitmapLayer(0);
            layer.Setup(w, h, 3);
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++)
            {
                bool isFrame = frame > 0 && x >= w / 4 && x < w * 3 / 4 && y >= h / 4 && y < h * 3 / 4;
                layer.Bitmap[layer.GetIndex(x, y, 0)] = (byte)(isFrame ? frame : (tone + y) % 256);
                layer.Bitmap[layer.GetIndex(x, y, 1)] = (byte)(isFrame ? frame : (40 + x) % 256);
                layer.Bitmap[layer.GetIndex(x, y, 2)] = (byte)(isFrame ? frame : 200);
            }
            CoreBitmapLayerDT.SaveLayer(path, layer);
        }

        // what FormManager.ScoreLoad does with the picture of a file
        static bool Load(VpProcScore manager, string file)
        {
            Bitmap bitmap = CoreBitmapLayerDT.LoadBitmap(file);
            manager.BitmapScoore.Setup(bitmap.Width, bitmap.Height, 6, false);
            CoreBitmapLayerDT.Input(manager.BitmapScoore, bitmap, null, 0, 0, null, true);
            return manager.IsScoreImage();
        }

        [Fact]
        public void ScoreOfARecipeDecodesBackToTheRecipeAndAPhotoIsRefused()
        {
            string dirA = Folder(), dirB = Folder();
            try
            {
                // a painter's recipe, written by the editor and installed as slot 1 the way a regular painter is
                var recipe = new VpProcEditor();
                foreach (int code in new[] { VpProcManager.PROC_AWARE, VpProcManager.PROC_COLOR, VpProcManager.PROC_FORM, VpProcManager.PROC_GROUND,
                                             VpProcManager.PROC_BRUSH, VpProcManager.PROC_BRUSH_WIPE, VpProcManager.PROC_BRUSH, VpProcManager.PROC_BRUSH_WIPE })
                {
                    var st = new VpProcManager.VpProcSt { ProcedureCode = code };
                    recipe.Default(st);
                    recipe.Add(st);
                }
                Directory.CreateDirectory(dirA);
                recipe.SaveSource(Path.Combine(dirA, "Tester.vps"));
                var appA = App(dirA);
                appA.File.Load(Path.Combine(dirA, "Tester.vps"));
                appA.File.FileData.AddIntoCache("Tester.vps");
                VpProcScore m = appA.Manager;
                m.InitOverride(0, 0, "Tester", "A painter of tests");
                Assert.Equal(8, m.NumberOfProcedure);
                foreach (string name in new[] { "Title_OR.png", "Info_OR.png", "Cmp_OR.png" })   // the slot's header pictures
                    SavePicture(m.GetSlotFilename(name), 64, 24, 30);

                m.Header.Author = "Ann Tester";
                m.Header.Copyright = "(c) Ann Tester";
                m.OverrideCorrect(false);          // the form a decoded slot is brought into
                m.CorrectBrushScalePower();

                // the flow of the score: the header, then one class per procedure that has score properties
                var flow = new List<int[]> { new[] { 0, 0 } };
                for (int np = 0; np < m.NumberOfProcedure; np++)
                    if (m.OverridePropertyPict[m.Procedure[np].ProcedureCode] != null) flow.Add(new[] { m.Procedure[np].ProcedureCode, np });
                m.NumberOfFlow = flow.Count;
                for (int i = 0; i < flow.Count; i++) { m.OverrideClassPict[i] = flow[i][0]; m.OverrideProcedureIndex[i] = flow[i][1]; }
                m.EncodeScore(false, true);        // the binary block holds the recipe before the edits

                // the user's edits, carried by the bars only: Appearance of the first and the second Wipe, Rect of Form (signed)
                m.Procedure[5].ParamInt[1, 1] = 37;
                m.Procedure[7].ParamInt[1, 1] = 63;
                m.Procedure[2].ParamInt[0, 1] = -40;
                var expected = new VpProcManager.VpProcSt[m.NumberOfProcedure];
                for (int i = 0; i < expected.Length; i++) { expected[i] = new VpProcManager.VpProcSt(); expected[i].Copy(m.Procedure[i]); }
                m.EncodeScore(false, false);
                string score = Path.Combine(dirA, "score.png");
                Assert.True(CoreBitmapLayerDT.SaveLayer(score, m.BitmapScoore));

                // a new score slot of another app reads it back
                var appB = App(dirB);
                VpProcScore d = appB.Manager;
                d.InitOverride(0, 0, "score", "description");
                Assert.True(Load(d, score));
                Assert.True(d.DecodeScore(true) && d.IsSkeletonModified);
                Assert.True(d.DecodeScore(false));
                Assert.NotEqual(VpProcScore.SCORE_STATUS.Error, d.ScoreStatus);

                Assert.Equal(("Tester", "Ann Tester", "(c) Ann Tester", "Tester"), (d.Header.Title, d.Header.Author, d.Header.Copyright, d.Header.BaseAgent));
                Assert.Equal(expected.Length, d.NumberOfProcedure);
                for (int np = 0; np < expected.Length; np++)
                {
                    VpProcManager.VpProcSt e = expected[np], g = d.Procedure[np];
                    Assert.Equal(e.ProcedureCode, g.ProcedureCode);
                    for (int j = 0; j < e.NumberOfInt; j++) Assert.True(e.ParamInt[j, 1] == g.ParamInt[j, 1], $"proc {np} int {j}");
                    for (int j = 0; j < e.NumberOfTable; j++)
                    {
                        for (int k = 0; k < 4; k++) Assert.True(e.ParamTable[j, 1, k] == g.ParamTable[j, 1, k], $"proc {np} table {j}.{k}");
                        for (int i = 0; i < VpProcManager.PROC_MAX; i++) Assert.True(e.TableExpand[j, 1, i] == g.TableExpand[j, 1, i], $"proc {np} table {j}[{i}]");
                    }
                }

                // a picture that is no score, even with a frame in the class grey, is refused
                string photo = Path.Combine(dirB, "photo.png");
                SavePicture(photo, 300, 200, 20, VpProcScore.ColorClass);
                Assert.False(Load(d, photo));
                Assert.False(d.DecodeScore(true));
            }
            finally
            {
                foreach (string dir in new[] { dirA, dirB }) if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AWrongNameOrKeyAndABadRegistFileLeaveTheTrial()
        {
            var regist = new CoreNameRegist(8, 672, 2);        // as FormRegist and FormMain.InitApp check
            Assert.False(regist.CheckValid("Ann Tester", "ABCD-EFGH-1234"));
            Assert.False(regist.CheckValid("Ann Tester", ""));

            // FormMain.InitApp reads regist.txt while the settings say trial: one not valid keeps IsRegistered at 0
            string path = Path.Combine(Path.GetTempPath(), "ScoreTests" + Guid.NewGuid().ToString("N") + ".txt");
            try
            {
                regist.Save(path, "Ann Tester", "ABCD-EFGH-1234");
                Assert.False(regist.CheckLoad(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // ---- trimming a decoded score's procedures

        [Fact]
        public void TrimOfWipesWithNoBrushBeforeThemEnds()
        {
            string dir = Folder();
            try
            {
                // Wipes first and after a Color, while the score showed no Wipe class: neither can go with its brush
                VpProcScore m = App(dir).Manager;
                foreach (int code in new[] { VpProcManager.PROC_BRUSH_WIPE, VpProcManager.PROC_COLOR, VpProcManager.PROC_BRUSH_WIPE })
                {
                    var st = new VpProcManager.VpProcSt { ProcedureCode = code };
                    m.Default(st);
                    m.Add(st);
                }
                for (int i = 0; i < m.DetectedInstance.Length; i++) m.DetectedInstance[i] = -1;
                m.DetectedInstance[VpProcManager.PROC_BRUSH_WIPE] = 0;
                Assert.True(Task.Run(() => m.TrimProcedureWithScore()).Wait(10000), "the trim did not end");
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
