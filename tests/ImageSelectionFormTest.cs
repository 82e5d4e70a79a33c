using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using LookupExtensions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Shows the dialog as the host does, on its own UI thread, and works it as a user would.
    /// </summary>
    public class ImageSelectionFormTest : IClassFixture<LastFmStandIn>
    {
        /// <summary>
        /// Set once by UiThread and shared by every test in the class. Invoke on this control is
        /// how ShowDialog reaches the UI thread.
        /// </summary>
        private static Control uiThreadControl;
        private LastFmStandIn standIn;

        public ImageSelectionFormTest(LastFmStandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void LoadsFiltersAndReturnsTheTickedPicture()
        {
            // The known-picture list names b.png, which is why the 450 x 300 row is later labelled
            // with [X].
            LastFmArtistLookup lookup = new LastFmArtistLookup("Cher", "key", new string[] { this.standIn.UrlOf("b.png") });
            lookup.ApiRoot = this.standIn.ApiRoot;
            // Set before the form opens, so the test can see it restored as the form's width and
            // find it unchanged afterwards.
            lookup.FormSettingWidth = 700;
            string progress = null;
            int restoredWidth = 0;
            List<string> loaded = new List<string>();
            List<string> filtered = new List<string>();

            // The delegate runs on the UI thread at each timer tick until the form closes.
            DialogResult result = ShowDialog(lookup, delegate(ImageSelectionForm form)
            {
                ListView imagesListView = (ListView)form.Controls["imagesListView"];
                progress = form.Controls["lblProgress"].Text;
                // The loaded.Count test makes this branch run only once. Later ticks that still
                // see the same label must not add the labels a second time.
                if (progress == "3 images loaded" && loaded.Count == 0)
                {
                    restoredWidth = form.Width;
                    loaded.AddRange(Labels(imagesListView));
                    // Minimum width AND height, both 400.
                    ((ComboBox)form.Controls["cbxFilter"]).SelectedIndex = 2;
                    // Read straight after SelectedIndex changes, so the list must be refiltered
                    // synchronously. Only 500 x 600 passes the filter.
                    filtered.AddRange(Labels(imagesListView));
                    // The only row left is the first image in the lookup's list, which is why Use
                    // comes out as true, false, false.
                    imagesListView.Items[0].Checked = true;
                    ((Button)form.Controls["btnOK"]).PerformClick();
                }
            });

            Assert.Equal("3 images loaded", progress);
            Assert.Equal(700, restoredWidth);
            Assert.Equal(new string[] { "500 x 600", "450 x 300 [X]", "200 x 200" }, loaded);
            Assert.Equal(new string[] { "500 x 600" }, filtered);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(new bool[] { true, false, false }, lookup.ArtistInfo.ImageDataList.ConvertAll(delegate(ImageData imageData) { return imageData.Use; }));
            // The chosen filter index is written back to the lookup when OK closes the form.
            Assert.Equal(2, lookup.FormSettingFilter);
            Assert.Equal(700, lookup.FormSettingWidth);
        }

        [Fact]
        public void CancelAfterDecliningToAddNothingCancels()
        {
            // There are no known pictures, so no row starts ticked and OK first raises a question.
            LastFmArtistLookup lookup = new LastFmArtistLookup("Cher", "key", new string[0]);
            lookup.ApiRoot = this.standIn.ApiRoot;
            int questions = 0;
            bool okClicked = false;

            DialogResult result = ShowDialog(lookup, delegate(ImageSelectionForm form)
            {
                Form question = null;
                // Any open form other than the dialog itself is taken to be the question raised by
                // OK.
                foreach (Form open in Application.OpenForms)
                {
                    if (open != form)
                    {
                        question = open;
                    }
                }
                if (question != null)
                {
                    // The first "Not any image is marked" question is declined, any other accepted.
                    questions++;
                    // Setting DialogResult on a modal form closes it. Cancel declines the question
                    // and returns to the selection form.
                    question.DialogResult = questions == 1 ? DialogResult.Cancel : DialogResult.OK;
                }
                else if (!okClicked && form.Controls["lblProgress"].Text == "3 images loaded")
                {
                    // Clicked after this tick, so that the question's own loop runs the timer.
                    okClicked = true;
                    // The okClicked flag keeps this branch from firing again once the question has
                    // closed and the label still reads the same.
                    form.BeginInvoke((MethodInvoker)delegate { ((Button)form.Controls["btnOK"]).PerformClick(); });
                }
                else if (questions == 1)
                {
                    ((ListView)form.Controls["imagesListView"]).Items[0].Checked = true;
                    ((Button)form.Controls["btnCancel"]).PerformClick();
                }
            });

            // Only one question is asked: Cancel closes the form even with an item ticked.
            Assert.Equal(1, questions);
            Assert.Equal(DialogResult.Cancel, result);
        }

        [Fact]
        public void APictureThatFailsToDownloadIsLeftOut()
        {
            // The stand-in's page, with the first picture's file gone.
            string page = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            using (WebClient client = new WebClient())
            {
                File.WriteAllText(page, client.DownloadString(this.standIn.ApiRoot + "?method=artist.getimages&artist=Cher").Replace("a.png", "gone.png"));
            }
            LastFmArtistLookup lookup = new LastFmArtistLookup("Cher", "key", new string[0]);
            // The lookup is pointed at the saved page through a file URI.
            lookup.ApiRoot = new Uri(page).AbsoluteUri;
            string progress = null;
            List<string> loaded = new List<string>();

            ShowDialog(lookup, delegate(ImageSelectionForm form)
            {
                progress = form.Controls["lblProgress"].Text;
                if (progress == "2 images loaded")
                {
                    loaded.AddRange(Labels((ListView)form.Controls["imagesListView"]));
                    // Closes without OK; the dialog result is not checked in this test.
                    form.Close();
                }
            });

            Assert.Equal("2 images loaded", progress);
            // The 500 x 600 picture is dropped, and no row has [X] because no picture is known.
            Assert.Equal(new string[] { "450 x 300", "200 x 200" }, loaded);
        }

        /// <summary>
        /// Shows the dialog on the UI thread and calls step every 100 ms while it is open; after
        /// 30 s it is closed.
        /// </summary>
        private static DialogResult ShowDialog(LastFmArtistLookup lookup, Action<ImageSelectionForm> step)
        {
            DialogResult result = DialogResult.None;
            // Invoke blocks until the delegate returns, modal loop included, so result is already
            // set when it is read below.
            UiThread().Invoke((MethodInvoker)delegate()
            {
                using (ImageSelectionForm form = new ImageSelectionForm(lookup))
                {
                    Stopwatch clock = Stopwatch.StartNew();
                    // A Windows Forms timer ticks on the UI thread inside ShowDialog's loop, so
                    // step can touch controls directly.
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                    timer.Interval = 100;
                    timer.Tick += delegate
                    {
                        // After 30 s the dialog is closed, so a stuck test fails on its asserts
                        // instead of hanging.
                        if (clock.Elapsed.TotalSeconds > 30)
                        {
                            timer.Stop();
                            form.Close();
                        }
                        else
                        {
                            step(form);
                        }
                    };
                    timer.Start();
                    result = form.ShowDialog();
                    timer.Stop();
                }
            });
            return result;
        }

        /// <summary>
        /// A control on the tests' one UI thread, started on first use: Mono's Windows Forms posts
        /// the workers' events to the first thread that ran a message loop.
        /// </summary>
        private static Control UiThread()
        {
            // The tests of one class run one at a time, so no lock is needed.
            if (uiThreadControl == null)
            {
                // The caller waits for this event, so uiThreadControl is never null on return.
                ManualResetEvent started = new ManualResetEvent(false);
                Thread uiThread = new Thread(delegate()
                {
                    uiThreadControl = new Control();
                    uiThreadControl.CreateControl();
                    started.Set();
                    // Application.Run without a form keeps the loop alive for the thread's life.
                    // IsBackground lets the test process exit anyway.
                    Application.Run();
                });
                uiThread.IsBackground = true;
                // Windows Forms needs a single-threaded apartment.
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
                started.WaitOne();
            }
            return uiThreadControl;
        }

        /// <summary>
        /// Returns the item texts in display order, which reflects the current filter.
        /// </summary>
        private static List<string> Labels(ListView listView)
        {
            List<string> labels = new List<string>();
            foreach (ListViewItem item in listView.Items)
            {
                labels.Add(item.Text);
            }
            return labels;
        }
    }
}
