using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Welmetia.UI;
using Xunit;

namespace SolneLioDesktopSharing.Tests
{
	public class HelpTests
	{
		[Fact]
		public void TheFaqAndTheHomePageOpenInTheHelpViewer()
		{
			TheProgram.Start();
			string opened = Path.GetTempFileName();
			string viewer = Path.GetTempFileName();
			File.WriteAllText(viewer, "#!/bin/sh\necho \"$1\" >> " + opened + "\n");
			System.Diagnostics.Process.Start("chmod", "+x " + viewer).WaitForExit();
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);

			TheProgram.OnUi(() => TheProgram.MenuItem("Frequently Asked Questions...").PerformClick());
			TheProgram.OnUi(() => TheProgram.MenuItem("Welmetia Home Page...").PerformClick());

			// Polls until both clicks have written a line; GetTempFileName already created the
			// file, so reading it never fails for lack of it.
			string[] lines = TheProgram.WaitFor(() => File.ReadAllLines(opened).Length == 2 ? File.ReadAllLines(opened) : null, 10000);
			string faq = Assert.Single(lines, line => line.EndsWith("FAQ.htm"));
			// Backslashes become slashes so a Windows-style path opens on this file system.
			Assert.Contains("Share Desktop", File.ReadAllText(faq.Replace('\\', '/')));
			Assert.Contains("http://examplesoft.example", lines);
		}

		[Fact]
		public void AboutShowsTheProductVersionCopyrightYearsAndTheTrial()
		{
			TheProgram.Start();
			TheProgram.Post(() => TheProgram.MenuItem("About Welmetia SolneLio Desktop Sharing...").PerformClick());
			Form about = TheProgram.WaitForForm(form => form is HelpAboutForm);

			string[] shown = TheProgram.OnUi(() => about.Controls.Cast<Control>().Select(control => control.Text).ToArray());
			TheProgram.OnUi(() => about.Close());

			Assert.Contains("SolneLio Desktop Sharing", shown);
			Assert.Contains("Version 2.0.1", shown);
			// The end year follows the current UTC year.
			Assert.Contains("Copyright (c) 2005-" + DateTime.UtcNow.Year + " Welmetia, L.L.C.", shown);
			Assert.Contains("Trial version", shown);
		}
	}
}
