using System;
using System.Collections.Generic;
using System.Diagnostics;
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
        private LastFmStandIn standIn;

        public ImageSelectionFormTest(LastFmStandIn standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public void LoadsFiltersAndReturnsTheTickedPicture()
        {
            LastFmArtistLookup lookup = new LastFmArtistLookup("Cher", "key", new string[] { this.standIn.UrlOf("b.png") });
            lookup.ApiRoot = this.standIn.ApiRoot;
            lookup.FormSettingWidth = 700;
            string progress = null;
            int restoredWidth = 0;
            List<string> loaded = new List<string>();
            List<string> filtered = new List<string>();
            DialogResult result = DialogResult.None;

            Thread uiThread = new Thread(delegate()
            {
                using (ImageSelectionForm form = new ImageSelectionForm(lookup))
                {
                    ListView imagesListView = (ListView)form.Controls["imagesListView"];
                    Stopwatch clock = Stopwatch.StartNew();
                    System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                    timer.Interval = 100;
                    timer.Tick += delegate
                    {
                        progress = form.Controls["lblProgress"].Text;
                        if (progress == "3 images loaded")
                        {
                            timer.Stop();
                            restoredWidth = form.Width;
                            loaded.AddRange(Labels(imagesListView));
                            // Minimum width AND height, both 400.
                            ((ComboBox)form.Controls["cbxFilter"]).SelectedIndex = 2;
                            filtered.AddRange(Labels(imagesListView));
                            imagesListView.Items[0].Checked = true;
                            ((Button)form.Controls["btnOK"]).PerformClick();
                        }
                        else if (clock.Elapsed.TotalSeconds > 30)
                        {
                            timer.Stop();
                            form.Close();
                        }
                    };
                    timer.Start();
                    result = form.ShowDialog();
                }
            });
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            uiThread.Join();

            Assert.Equal("3 images loaded", progress);
            Assert.Equal(700, restoredWidth);
            Assert.Equal(new string[] { "500 x 600", "450 x 300 [X]", "200 x 200" }, loaded);
            Assert.Equal(new string[] { "500 x 600" }, filtered);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(new bool[] { true, false, false }, lookup.ArtistInfo.ImageDataList.ConvertAll(delegate(ImageData imageData) { return imageData.Use; }));
            Assert.Equal(2, lookup.FormSettingFilter);
            Assert.Equal(700, lookup.FormSettingWidth);
        }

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
