/*
 * Checks that building the form after a fresh reset fills packageTypes, guiStrings and the menu
 * captions from the English language file.
 */
using System;
using Xunit;

namespace DownloadOrganiser.Tests
{
	public class StartupTests
	{
		[Fact]
		public void ConstructorLoadsTheLanguageFile()
		{
			// Reset must run first, because it writes the registry langFile value that the
			// constructor reads.
			TestProgram.Reset();
			DDOForm form = new DDOForm();
			Assert.Equal("Duplicate", form.packageTypes[52]);
			Assert.DoesNotContain(null, form.packageTypes);
			Assert.DoesNotContain(null, form.guiStrings);
			Assert.Equal("Database", form.Menu.MenuItems[1].Text);
			form.Dispose();
		}
	}
}
