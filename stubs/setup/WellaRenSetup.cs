/*
 * Stand-in for the product's installer, served by the stand-in update server (stubs/serve-news.sh
 * builds it into stubs/news). Help > Install the new version starts it; it installs nothing and
 * only shows that it ran.
 */
using System;
using System.Windows.Forms;

static class WellaRenSetup
{
    static void Main()
    {
        Console.WriteLine("WellaRenSetup stand-in ran; nothing is installed.");
        MessageBox.Show("Stand-in setup: it ran and installs nothing.", "WellaRenSetup");
    }
}
