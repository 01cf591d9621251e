/*
 * Exercises single Sweep Profile parts outside the host: recursive file and folder search, reading
 * and writing the comment of a .max compound file, list item comparison, spinner rounding, the
 * update check against WebStandIn, and the licence, new-folder and registration dialogs.
 * Dialogs.NewFolder gives each test its own scratch folder, and Dialogs.Answer shows a form
 * modally while running one action per dialog it opens, in order. Tests that change process-wide
 * settings, WebInfo.Protocol or XDG_DATA_HOME, restore them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using NPOI.HPSF;
using Prinotix.Manager.SweepProfile.Registration;
using Prinotix.Sweep;
using Button = System.Windows.Forms.Button;
using Prinotix.Sweep.Finder;
using Prinotix.Sweep.IO;
using Prinotix.Sweep.Settings;
using Prinotix.SweepProfile;
using Xunit;

namespace Prinotix.Tests
{
    public class SystemSearchTests
    {
        [Fact]
        public void ListsMatchingFilesAndFoldersToTheGivenDepth()
        {
            string root = Dialogs.NewFolder();
            // Files sit at depths 0, 1 and 2, with one name in upper case and one not matching the
            // pattern.
            foreach (string file in new[] { "a.max", "b.txt", @"s1/c.MAX", @"s1/s2/d.max" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, file)));
                File.WriteAllText(Path.Combine(root, file), "");
            }

            var files = new List<string>();
            // Depth 0 searches only the root itself; b.txt fails the pattern and the s1 files lie
            // deeper.
            SystemSearch.GetFiles(root, ref files, 0, "\\.(max)$");
            Assert.Equal(new[] { root + @"\a.max" }, files);
            SystemSearch.GetFiles(root, ref files, 1, "\\.(max)$");
            // c.MAX matches the lower-case pattern, so matching ignores case; the expected list
            // holds a.max once, so the first call's entry is not repeated, and d.max at depth 2
            // stays out.
            Assert.Equal(new[] { root + @"\a.max", root + @"\s1\c.MAX" }, files);

            var dirs = new[] { "kept" };
            // Depth -1 goes to every level; found folders are appended after the existing "kept"
            // entry.
            SystemSearch.GetDirectories(root, ref dirs, -1);
            Assert.Equal(new[] { "kept", root + @"\s1", root + @"\s1\s2" }, dirs);

            var none = new List<string>();
            // A folder that does not exist gives an empty result rather than an exception, here
            // with the default pattern.
            SystemSearch.GetFiles(Path.Combine(root, "missing"), ref none, 2);
            Assert.Empty(none);
        }
    }

    public class ModelMetaTests
    {
        [Fact]
        public void ReadsTheCommentOfAMaxFileAndSavesANewOneKeepingTheFileTime()
        {
            string file = Path.Combine(Dialogs.NewFolder(), "box.max");
            // Builds a minimal compound file holding only a summary information stream, enough for
            // ModelMeta to read.
            using (var root = OpenMcdf.RootStorage.Create(file))
            using (var stream = root.CreateStream(SummaryInformation.DEFAULT_STREAM_NAME))
            {
                var summary = PropertySetFactory.CreateSummaryInformation();
                // The trailing space is there to show that the comment read back is trimmed.
                summary.Comments = "old comment ";
                summary.Write(stream);
            }
            var time = new DateTime(2020, 1, 2, 3, 4, 5);
            // The write time is fixed so the test can see that Save puts it back afterwards.
            File.SetLastWriteTime(file, time);

            var meta = new ModelMeta(file);
            Assert.Equal("old comment", meta.Comment);
            meta.Update("new comment");
            Assert.True(meta.Save());

            Assert.Equal("new comment", new ModelMeta(file).Comment);
            // Saving changes the content but restores the earlier last-write time.
            Assert.Equal(time, File.GetLastWriteTime(file));

            File.WriteAllText(file, "not a compound file");
            // A file that is not a compound file gives an empty comment instead of throwing.
            Assert.Equal(string.Empty, new ModelMeta(file).Comment);
        }
    }

    public class SweepControlsTests
    {
        [Fact]
        public void AnItemAndItemsOfOneNameOrSizeCompareAsEqual()
        {
            // The two items match in text, width and height; empty sets only Text and is compared
            // with itself.
            var same = new[] { new ListItemWithControls { Text = "c", Width = 4, Height = 2 }, new ListItemWithControls { Text = "c", Width = 4, Height = 2 } };
            var empty = new ListItemWithControls { Text = "d" };
            // Every ItemCompare column, sorted descending, must find both pairs equal, comparing
            // to 0.
            foreach (ItemCompare column in Enum.GetValues(typeof(ItemCompare)))
            {
                var comparer = new ListViewComparer(column, SortOrder.Descending);
                Assert.Equal(new[] { 0, 0 }, new[] { comparer.Compare(same[0], same[1]), comparer.Compare(empty, empty) });
            }
        }

        [Fact]
        public void ASpinnerInWorldUnitsKeepsTheSignOfANegativeValue()
        {
            using (var spinner = new Prinotix.Sweep.Controls.DotnetMaxSpinnerExtended())
            {
                // Round is private, so reflection calls it on a live spinner.
                var round = typeof(Prinotix.Sweep.Controls.DotnetMaxSpinnerExtended).GetMethod("Round", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // 12.345 rounds to 12.35 either way: the minus sign and the unit suffix m are
                // kept.
                Assert.Equal(new[] { "-12.35m", "12.35m" }, System.Array.ConvertAll(new[] { "-12.345m", "12.345m" }, v => (string)round.Invoke(spinner, new object[] { v })));
            }
        }
    }

    public class SweepUpdateCheckTests
    {
        [Fact]
        public void PostsTheProductToTheServerAndReturnsTheVersionOfItsChannel()
        {
            // full.key is named but not created yet; its existence later changes which version is
            // returned.
            string updates = Dialogs.NewFolder(), checkFile = Path.Combine(updates, "full.key");
            // Offers three channels: beta 2.0.0, release 1.4.2 and full 1.5.0, with notes for
            // 1.4.2.
            File.WriteAllText(Path.Combine(updates, "SweepProfilePro.xml"), "<UpdateVersion><productName>SweepProfile</productName>" +
                "<versionbeta>2.0.0</versionbeta><versionrelease>1.4.2</versionrelease><fullversion>1.5.0</fullversion>" +
                "<whatnew version=\"1.4.2\">notes</whatnew></UpdateVersion>");
            // Saved so the finally can restore it, since other tests read this static setting.
            string protocol = WebInfo.Protocol;
            WebInfo.Protocol = "http";
            try
            {
                using (var web = WebStandIn.Start(updates))
                {
                    // Builds and runs one check for plugin with current version 1.4.0, the check
                    // file above and the given beta flag.
                    XmlUpdate.UpdateVersion Check(Product.Plugin plugin, bool beta) => new UpdateCheck(new UpdateCheck.UpdateInfo(
                        (IntPtr)(int)plugin, 0, "1.4.0", new List<int>(), checkFile, true, false, beta)).GetUpdateVersion();

                    var release = Check(Product.Plugin.SweepProfile, false);
                    Assert.Equal("1.4.2", release.VersionString);
                    // The integer form joins the digits of 1.4.2 into 142.
                    Assert.Equal(142, release.VersionInteger);
                    Assert.Equal("notes", release.GetWhatNewInfo(0)[0].Description);
                    // The SweepProfile plugin is posted as SweepProfilePro, which is why the
                    // answer comes from SweepProfilePro.xml.
                    Assert.Contains(web.Lines, l => l.StartsWith("version=1.4.0&product_name=SweepProfilePro&"));

                    // Creating the check file, even empty, moves the non-beta answer from
                    // versionrelease to fullversion; beta gets versionbeta.
                    File.WriteAllText(checkFile, "");
                    Assert.Equal("2.0.0", Check(Product.Plugin.SweepProfile, true).VersionString);
                    Assert.Equal("1.5.0", Check(Product.Plugin.SweepProfile, false).VersionString);

                    // A ModelsManager check returns null rather than a version.
                    Assert.Null(Check(Product.Plugin.ModelsManager, false));

                    // An answer without release notes has no notes to list.
                    File.WriteAllText(Path.Combine(updates, "SweepProfilePro.xml"), "<UpdateVersion><versionbeta>2.0.0</versionbeta>" +
                        "<versionrelease>1.4.2</versionrelease><fullversion>1.5.0</fullversion></UpdateVersion>");
                    Assert.Empty(Check(Product.Plugin.SweepProfile, false).GetWhatNewInfo(0));
                }
            }
            finally
            {
                WebInfo.Protocol = protocol;
            }
        }
    }

    public class SweepDialogTests
    {
        /// <summary>
        /// Shows the form modally, runs answer while it is open, and requires that it closed with
        /// OK.
        /// </summary>
        static LicenseKeyForm ShowKeyForm(Action<Form> answer)
        {
            var form = new LicenseKeyForm("Select file");
            DialogResult result = DialogResult.None;
            Dialogs.Answer(() => result = form.ShowDialog(), answer);
            Assert.Equal(DialogResult.OK, result);
            return form;
        }

        /// <summary>
        /// Looks controls up by name, so renaming them in the form breaks these tests.
        /// </summary>
        static void TypeAndApply(Form form, string box, string text)
        {
            form.Find<TextBox>(box).Text = text;
            form.Find<Button>("buttonApply").PerformClick();
        }

        [Fact]
        public void LicenseKeyFormHandsBackATypedKeyOrTheKeyOfAKeyFile()
        {
            // Surrounding spaces in the typed key are trimmed.
            Assert.Equal("ABC-123", ShowKeyForm(f => TypeAndApply(f, "licenseTextBox", "  ABC-123 ")).License);

            string keyFile = Path.Combine(Dialogs.NewFolder(), "a.key");
            File.WriteAllText(keyFile, "KEY-FROM-FILE\n");
            // With a key file path, License is the file's content with the trailing newline
            // trimmed.
            Assert.Equal("KEY-FROM-FILE", ShowKeyForm(f => TypeAndApply(f, "licenseFileTextBox", keyFile)).License);
        }

        [Fact]
        public void NewDirectoryFormCreatesTheNamedFolderAndRefusesAnExistingName()
        {
            string root = Dialogs.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Chairs"));
            var form = new NewDirectoryForm(root);
            string refusal = null;
            bool openAfterRefusal = false, nameBoxActive = false;
            DialogResult result = DialogResult.None;

            // The second action answers the message box that the first click opens, while the form
            // stays open behind it.
            Dialogs.Answer(() => result = form.ShowDialog(), f =>
            {
                // The name box must have focus as the form opens.
                nameBoxActive = f.ActiveControl == f.Find<TextBox>("textBoxCatalog");
                f.Find<TextBox>("textBoxCatalog").Text = "Chairs";
                f.Find<Button>("buttonOk").PerformClick();
                // After the refusal the form is still open, so a second name can be tried.
                openAfterRefusal = f.Visible;
                // " Tables " is trimmed, so the folder is created as Tables.
                f.Find<TextBox>("textBoxCatalog").Text = " Tables ";
                f.Find<Button>("buttonOk").PerformClick();
            }, box => { refusal = Dialogs.MessageText(box); box.Close(); });

            Assert.Equal("The directory is exist", refusal);
            Assert.True(openAfterRefusal);
            Assert.True(nameBoxActive);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(Path.Combine(root, "Tables"), form.NewPath);
            Assert.True(Directory.Exists(form.NewPath));
        }

        [Fact]
        public void RegistrationFormAppliesTheTypedKeyAndShowsTheRefusalOfTheLicenceLibrary()
        {
            // The licence folder follows XDG_DATA_HOME, so it is pointed at a scratch folder and
            // restored in the finally.
            string data = Dialogs.NewFolder(), oldData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            string caption = null, message = null;
            try
            {
                var form = new RegistrationForm((int)Product.Plugin.SweepProfile, "1.4.0", data);
                // Three steps in order: the registration form opens the key form, whose Apply
                // leads to the library's message box.
                Dialogs.Answer(() => form.ShowDialog(),
                    f => f.Find<Button>("buttonApplyLicense").PerformClick(),
                    keyForm => TypeAndApply(keyForm, "licenseTextBox", "SHORT-KEY"),
                    box => { caption = box.Text; message = Dialogs.MessageText(box); box.Close(); });
                // The key is stored under Prinotix in the data folder before the library refuses
                // it.
                Assert.Equal("SHORT-KEY", File.ReadAllText(Path.Combine(data, "Prinotix", "SweepProfile.key")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
            }
            // Caption and message are captured inside the step and checked after the environment
            // is restored.
            Assert.Equal("Sweep Profile registration", caption);
            Assert.Equal("The license is invalid.", message);
        }
    }
}
