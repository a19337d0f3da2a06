/*
 * Checks the program's string table and forms against its source and resources. It scans the src
 * tree for keys read by name, adds keys made from painter and material names, and asserts each has
 * a non-empty string. It checks the format and shape of certain strings, and builds each form to
 * see that it has a title and a minimum size. Table makes a new ResourceManager on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Geometric;
using BRANENO.Vp.Base;
using Xunit;

namespace WellaRen.Tests
{
    public class ResourceTests
    {
        static ResourceManager Table() => new ResourceManager("WellaRen.ResourceBraneno", typeof(FormMain).Assembly);

        // the folder src of this checkout, beside the tests folder this file was compiled from
        static string SourceFolder([CallerFilePath] string here = "")
        {
            // CallerFilePath fills here at compile time, so from
            // tests/WellaRen.Tests/ResourceTests.cs the two .. steps reach the checkout root, then
            // src.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "src"));
        }

        [Fact]
        public void EveryKeyTheCodeReadsIsInTheStringTable()
        {
            // keys read by name (LocRM.GetString("…") and the table's own properties), and the keys
            // made from painter and material names
            var keys = new SortedSet<string>();
            // Captures the word-character key of a string literal given as the first argument;
            // keys passed in a variable or built by concatenation are not matched, so painter and
            // material names are added below.
            Regex read = new Regex("(?:LocRM\\.GetString|ResourceManager\\.GetString)\\(\"(\\w+)\"");
            foreach (string file in Directory.GetFiles(SourceFolder(), "*.cs", SearchOption.AllDirectories))
            {
                foreach (Match m in read.Matches(File.ReadAllText(file)))
                {
                    keys.Add(m.Groups[1].Value);
                }
            }
            // Guards the scan itself: an empty key set, from a wrong folder or regex, would pass
            // the check below.
            Assert.Contains("OpenMotif", keys);
            Assert.Contains("MessageInvalidScore", keys);
            VpBase vp = new VpBase();
            AppVp6Desktop app = new AppVp6Desktop();
            for (int i = 0; i < 16; i++) keys.Add(vp.GetPainterName(i));
            for (int i = 0; i < 20; i++) keys.Add(app.GetMaterialName(i));

            ResourceManager table = Table();
            // GetString gives null for a key not in the table, and an empty value counts as
            // missing too.
            string[] missing = keys.Where(k => string.IsNullOrEmpty(table.GetString(k))).ToArray();
            Assert.Empty(missing);
        }

        [Fact]
        public void StringsFitTheirUse()
        {
            ResourceManager t = Table();
            // the size-limit texts are read back by keeping their digits only
            foreach (string k in new[] { "LimitFormX", "LimitFormY" })
            {
                // Formatting with 1920 and stripping non-digits must leave exactly 1920, so the
                // text may carry no other digit.
                Assert.Equal("1920", Regex.Replace(string.Format(t.GetString(k), 1920), "[^0-9]", ""));
            }
            foreach (string k in new[] { "LimitFormXnon", "LimitFormYnon" })
            {
                Assert.DoesNotMatch("[0-9]", t.GetString(k));
            }
            Assert.Contains("2.0.1", string.Format(t.GetString("MessageInstall"), new Version(2, 0, 1)));
            foreach (string k in new[] { "UrlHome", "UrlPurchase", "UrlNews" })
            {
                // Only an absolute http address passes; https fails. The key is the failure
                // message.
                Assert.True(Uri.TryCreate(t.GetString(k), UriKind.Absolute, out Uri u) && u.Scheme == Uri.UriSchemeHttp, k);
            }
            Assert.Matches("^\\w+$", t.GetString("PathHelp"));
        }

        [Fact]
        public void EveryFormBuildsFromItsResources()
        {
            // InitializeComponent reads WellaRen.<Form>.resources and throws without it
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            using (FormMain main = new FormMain())
            {
                AppVp6Desktop app = new AppVp6Desktop();
                CoreBitmapLayer layer = new CoreBitmapLayer(10);
                layer.Setup(8, 6, 3, false);
                Form[] forms =
                {
                    new FormImage(main, layer, "picture.jpg", "Rabica", app.SettingApp, new CoreRect()),
                    new FormManager(main, app),
                    new FormMaterial(main, app),
                    new FormPainters(main, app, layer),
                    new FormRegist(main, app),
                    new FormMessage(main.LocRM),
                };
                Assert.Equal("WellaRen", main.Text);
                Assert.Equal(5, main.MainMenuStrip.Items.Count);
                foreach (Form f in forms)
                {
                    Assert.False(string.IsNullOrEmpty(f.Text), f.GetType().Name);
                    // Each form's client area must be at least 300 by 200.
                    Assert.True(f.ClientSize.Width >= 300 && f.ClientSize.Height >= 200, f.GetType().Name);
                    f.Dispose();
                }
            }
        }
    }
}
