/*
 * Shows an artist's images from Last.fm for the user to choose from, loading them page by page
 * through the lookup object and marking pictures already in the collection. pageLoader fetches one
 * page into imagesReadFromPage, and its completion handler starts thumbnailLoader. That worker
 * downloads one thumbnail per run and restarts itself from its completion handler until the page
 * is used up, adding each downloaded image to ArtistInfo.ImageDataList and to the viewer. The size
 * filter and the hide-known check rebuild the view from ImageDataList without downloading again,
 * and checked items are written back to each ImageData's Use flag. Closing while a worker runs is
 * refused until that worker's completion handler closes the form again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace LookupExtensions
{
    /// <summary>
    /// Zeigt die Bilder des Artists zur Auswahl an; bereits bekannte Bilder werden markiert.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ImageSelectionForm : Form
    {
        // Steuert die maximale Anzahl der Bilder, die Last.fm pro Abfrage (Page) liefert.
        private const int maxImageCount = 50;

        /// <summary>
        /// Owns imageListPics, so disposing it in Dispose also releases the thumbnails.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Page number passed to GetArtistImagesPage. It starts at 0, Get More raises it and a
        /// failed request lowers it again.
        /// </summary>
        private int currentPage = 0;
        /// <summary>
        /// Set once a page returns fewer than maxImageCount images; after that Get More does
        /// nothing.
        /// </summary>
        private bool allImagesRead = false;
        /// <summary>
        /// Remembers an OK close across the refused closes while workers cancel, so the later Close
        /// from a completion handler, whose DialogResult need not be OK, still applies the
        /// selection.
        /// </summary>
        private bool okPressed = false;
        private System.Windows.Forms.ListView imagesListView;
        private System.Windows.Forms.ImageList imageListPics;
        private System.Windows.Forms.Button btnCheckAll;
        private System.Windows.Forms.Button btnUncheckAll;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblNote;
        private System.ComponentModel.BackgroundWorker pageLoader;
        private System.Windows.Forms.Label lblProgress;
        private System.Windows.Forms.Button btnGetMore;
        private System.ComponentModel.BackgroundWorker thumbnailLoader;

        /// <summary>
        /// Counts thumbnails downloaded without error across all pages; it feeds only the progress
        /// text.
        /// </summary>
        private int thumbnailsLoaded = 0;
        /// <summary>
        /// Position in imagesReadFromPage shared by thumbnailLoader's DoWork and completion
        /// handler; only the completion handler advances it.
        /// </summary>
        private int imagesReadIndex = 0;
        private int totalImagesExpected = 0;



        private TextBox txtMinImageHeight;
        private Label lblMinHeight;
        private Label lblDoublePictures;
        private Label lblMinWidth;
        private TextBox txtMinImageWidth;

        // Enthält die Bilder, die mit der aktuellen Abfrage die letzte Seite geliefert wurde.
        List<ImageData> imagesReadFromPage;
        /// <summary>
        /// Must be given through the second constructor before the form loads, because Load, both
        /// workers and the close handlers use it without a null check.
        /// </summary>
        private LastFmArtistLookup lastFmArtistLookup;
        private ComboBox cbxFilter;
        private Label lblImagesShown;
        private CheckBox chkHideWhenInCollection;
        /// <summary>
        /// These defaults are replaced in Load by the saved settings and later only by a text box
        /// value that parses as an int.
        /// </summary>
        private int minImageWidth = 400;
        private int minImageHeight = 400;

        /// <summary>
        /// Builds the controls only; the lookup stays unset.
        /// </summary>
        public ImageSelectionForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Last.fm -Informationen über den aktuellen Artist erzeugen/halten
        /// </summary>
        /// <param name="lastFmArtistLookup"></param>
        public ImageSelectionForm(LastFmArtistLookup lastFmArtistLookup) : this()
        {
            this.lastFmArtistLookup = lastFmArtistLookup;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both workers report through the same ProgressChanged handler. The order of the filter
        /// items matches the switch in AddImageToViewer: 0 no filter, 1 width OR height, 2 width
        /// AND height.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imagesListView = new System.Windows.Forms.ListView();
            this.imageListPics = new System.Windows.Forms.ImageList(this.components);
            this.btnCheckAll = new System.Windows.Forms.Button();
            this.btnUncheckAll = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblNote = new System.Windows.Forms.Label();
            this.pageLoader = new System.ComponentModel.BackgroundWorker();
            this.lblProgress = new System.Windows.Forms.Label();
            this.btnGetMore = new System.Windows.Forms.Button();
            this.thumbnailLoader = new System.ComponentModel.BackgroundWorker();
            this.txtMinImageHeight = new System.Windows.Forms.TextBox();
            this.lblMinHeight = new System.Windows.Forms.Label();
            this.lblDoublePictures = new System.Windows.Forms.Label();
            this.lblMinWidth = new System.Windows.Forms.Label();
            this.txtMinImageWidth = new System.Windows.Forms.TextBox();
            this.cbxFilter = new System.Windows.Forms.ComboBox();
            this.lblImagesShown = new System.Windows.Forms.Label();
            this.chkHideWhenInCollection = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // imagesListView
            // 
            this.imagesListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.imagesListView.CheckBoxes = true;
            this.imagesListView.LargeImageList = this.imageListPics;
            this.imagesListView.Location = new System.Drawing.Point(12, 32);
            this.imagesListView.Name = "imagesListView";
            this.imagesListView.Size = new System.Drawing.Size(604, 352);
            this.imagesListView.TabIndex = 0;
            this.imagesListView.UseCompatibleStateImageBehavior = false;
            // 
            // imageListPics
            // 
            this.imageListPics.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageListPics.ImageSize = new System.Drawing.Size(126, 126);
            this.imageListPics.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // btnCheckAll
            // 
            this.btnCheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCheckAll.Location = new System.Drawing.Point(460, 6);
            this.btnCheckAll.Name = "btnCheckAll";
            this.btnCheckAll.Size = new System.Drawing.Size(75, 20);
            this.btnCheckAll.TabIndex = 1;
            this.btnCheckAll.Text = "Mark All";
            this.btnCheckAll.UseVisualStyleBackColor = true;
            this.btnCheckAll.Click += new System.EventHandler(this.btnCheckAll_Click);
            // 
            // btnUncheckAll
            // 
            this.btnUncheckAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUncheckAll.Location = new System.Drawing.Point(541, 6);
            this.btnUncheckAll.Name = "btnUncheckAll";
            this.btnUncheckAll.Size = new System.Drawing.Size(75, 20);
            this.btnUncheckAll.TabIndex = 2;
            this.btnUncheckAll.Text = "Unmark All";
            this.btnUncheckAll.UseVisualStyleBackColor = true;
            this.btnUncheckAll.Click += new System.EventHandler(this.btnUncheckAll_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(460, 417);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(541, 417);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblNote
            // 
            this.lblNote.AutoSize = true;
            this.lblNote.Location = new System.Drawing.Point(12, 7);
            this.lblNote.Name = "lblNote";
            this.lblNote.Size = new System.Drawing.Size(168, 13);
            this.lblNote.TabIndex = 6;
            this.lblNote.Text = "Mark the pictures you want to get.";
            // 
            // pageLoader
            // 
            this.pageLoader.WorkerReportsProgress = true;
            this.pageLoader.WorkerSupportsCancellation = true;
            this.pageLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(this.pageLoader_DoWork);
            this.pageLoader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ProgressChanged);
            this.pageLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.pageLoader_RunWorkerCompleted);
            // 
            // lblProgress
            // 
            this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblProgress.AutoSize = true;
            this.lblProgress.Location = new System.Drawing.Point(12, 423);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(47, 13);
            this.lblProgress.TabIndex = 9;
            this.lblProgress.Text = "progress";
            // 
            // btnGetMore
            // 
            this.btnGetMore.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnGetMore.Location = new System.Drawing.Point(12, 390);
            this.btnGetMore.Name = "btnGetMore";
            this.btnGetMore.Size = new System.Drawing.Size(80, 23);
            this.btnGetMore.TabIndex = 8;
            this.btnGetMore.Text = "Get More";
            this.btnGetMore.UseVisualStyleBackColor = true;
            this.btnGetMore.Click += new System.EventHandler(this.btnGetMore_Click);
            // 
            // thumbnailLoader
            // 
            this.thumbnailLoader.WorkerReportsProgress = true;
            this.thumbnailLoader.WorkerSupportsCancellation = true;
            this.thumbnailLoader.DoWork += new System.ComponentModel.DoWorkEventHandler(this.thumbnailLoader_DoWork);
            this.thumbnailLoader.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.ProgressChanged);
            this.thumbnailLoader.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.thumbnailLoader_RunWorkerCompleted);
            // 
            // txtMinImageHeight
            // 
            this.txtMinImageHeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtMinImageHeight.Location = new System.Drawing.Point(396, 391);
            this.txtMinImageHeight.Name = "txtMinImageHeight";
            this.txtMinImageHeight.Size = new System.Drawing.Size(47, 20);
            this.txtMinImageHeight.TabIndex = 12;
            this.txtMinImageHeight.Text = "400";
            this.txtMinImageHeight.Validating += new System.ComponentModel.CancelEventHandler(this.txtMinImageHeight_Validating);
            this.txtMinImageHeight.Validated += new System.EventHandler(this.txtMinImageHeight_Validated);
            // 
            // lblMinHeight
            // 
            this.lblMinHeight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblMinHeight.AutoSize = true;
            this.lblMinHeight.Location = new System.Drawing.Point(355, 394);
            this.lblMinHeight.Name = "lblMinHeight";
            this.lblMinHeight.Size = new System.Drawing.Size(38, 13);
            this.lblMinHeight.TabIndex = 13;
            this.lblMinHeight.Text = "Height";
            // 
            // lblDoublePictures
            // 
            this.lblDoublePictures.AutoSize = true;
            this.lblDoublePictures.ForeColor = System.Drawing.Color.Red;
            this.lblDoublePictures.Location = new System.Drawing.Point(186, 7);
            this.lblDoublePictures.Name = "lblDoublePictures";
            this.lblDoublePictures.Size = new System.Drawing.Size(261, 13);
            this.lblDoublePictures.TabIndex = 11;
            this.lblDoublePictures.Text = "Pictures marked with [X] are already in your collection.";
            // 
            // lblMinWidth
            // 
            this.lblMinWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblMinWidth.AutoSize = true;
            this.lblMinWidth.Location = new System.Drawing.Point(265, 394);
            this.lblMinWidth.Name = "lblMinWidth";
            this.lblMinWidth.Size = new System.Drawing.Size(35, 13);
            this.lblMinWidth.TabIndex = 15;
            this.lblMinWidth.Text = "Width";
            // 
            // txtMinImageWidth
            // 
            this.txtMinImageWidth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtMinImageWidth.Location = new System.Drawing.Point(302, 391);
            this.txtMinImageWidth.Name = "txtMinImageWidth";
            this.txtMinImageWidth.Size = new System.Drawing.Size(46, 20);
            this.txtMinImageWidth.TabIndex = 14;
            this.txtMinImageWidth.Text = "400";
            this.txtMinImageWidth.Validating += new System.ComponentModel.CancelEventHandler(this.txtMinImageWidth_Validating);
            this.txtMinImageWidth.Validated += new System.EventHandler(this.txtMinImageWidth_Validated);
            // 
            // cbxFilter
            // 
            this.cbxFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbxFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxFilter.FormattingEnabled = true;
            this.cbxFilter.Items.AddRange(new object[] {
            "No Filter",
            "Minimum Width OR Height",
            "Minimum Width AND Height"});
            this.cbxFilter.Location = new System.Drawing.Point(107, 391);
            this.cbxFilter.Name = "cbxFilter";
            this.cbxFilter.Size = new System.Drawing.Size(153, 21);
            this.cbxFilter.TabIndex = 16;
            this.cbxFilter.SelectedIndexChanged += new System.EventHandler(this.cbxFilter_SelectedIndexChanged);
            // 
            // lblImagesShown
            // 
            this.lblImagesShown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblImagesShown.AutoSize = true;
            this.lblImagesShown.Location = new System.Drawing.Point(163, 423);
            this.lblImagesShown.Name = "lblImagesShown";
            this.lblImagesShown.Size = new System.Drawing.Size(47, 13);
            this.lblImagesShown.TabIndex = 17;
            this.lblImagesShown.Text = "progress";
            // 
            // chkHideWhenInCollection
            // 
            this.chkHideWhenInCollection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.chkHideWhenInCollection.AutoSize = true;
            this.chkHideWhenInCollection.Location = new System.Drawing.Point(455, 393);
            this.chkHideWhenInCollection.Name = "chkHideWhenInCollection";
            this.chkHideWhenInCollection.Size = new System.Drawing.Size(168, 17);
            this.chkHideWhenInCollection.TabIndex = 18;
            this.chkHideWhenInCollection.Text = "Hide images you already have";
            this.chkHideWhenInCollection.UseVisualStyleBackColor = true;
            this.chkHideWhenInCollection.CheckedChanged += new System.EventHandler(this.chkHideWhenInCollection_CheckedChanged);
            // 
            // ImageSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 447);
            this.Controls.Add(this.chkHideWhenInCollection);
            this.Controls.Add(this.lblImagesShown);
            this.Controls.Add(this.cbxFilter);
            this.Controls.Add(this.lblMinWidth);
            this.Controls.Add(this.txtMinImageWidth);
            this.Controls.Add(this.lblMinHeight);
            this.Controls.Add(this.txtMinImageHeight);
            this.Controls.Add(this.lblDoublePictures);
            this.Controls.Add(this.lblProgress);
            this.Controls.Add(this.btnGetMore);
            this.Controls.Add(this.lblNote);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnUncheckAll);
            this.Controls.Add(this.btnCheckAll);
            this.Controls.Add(this.imagesListView);
            this.MinimumSize = new System.Drawing.Size(640, 300);
            this.Name = "ImageSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Image Selection";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ImageSelectionForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ImageSelectionForm_FormClosed);
            this.Load += new System.EventHandler(this.ImageSelectionForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Affects only the items currently shown; images hidden by the filters keep their Use
        /// value.
        /// </summary>
        private void btnCheckAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < imagesListView.Items.Count; i++)
            {
                imagesListView.Items[i].Checked = true;
            }
        }

        private void btnUncheckAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < imagesListView.Items.Count; i++)
            {
                imagesListView.Items[i].Checked = false;
            }
        }

        /// <summary>
        /// Beim Schließen des Fensters wird erst überprüft, ob noch Bilder geladen werden,
        /// wenn ja, dann wird das Laden abgebrochen und das Fenster danach geschlossen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageSelectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Recorded here because DialogResult can change on the refused passes through this
            // handler.
            if (this.DialogResult == DialogResult.OK) okPressed = true;

            // A running worker cannot be stopped at once, so the close is refused and cancellation
            // requested; the worker's completion handler sees it and calls Close() again.
            if (pageLoader.IsBusy)
            {
                pageLoader.CancelAsync();
                e.Cancel = true;
            }
            else if (thumbnailLoader.IsBusy)
            {
                thumbnailLoader.CancelAsync();
                e.Cancel = true;
            }
            else
                if (okPressed)
            {
                // Form darf jetzt geschlossen werden.
                this.DialogResult = DialogResult.OK;

                // Setze die Information über die als zu behaltend markierten Bilder
                ApplyCheckedImages();

                // ApplyCheckedImages has just updated the shown items, so this scan over all
                // loaded images also counts hidden ones still marked from earlier.
                bool aPictureIsMarked = false;
                foreach (ImageData imageData in lastFmArtistLookup.ArtistInfo.ImageDataList)
                {
                    if (imageData.Use)
                    {
                        aPictureIsMarked = true;
                        break;
                    }
                }

                // OK lets the dialog close with nothing selected; any other answer keeps it open.
                if (!aPictureIsMarked) if (MessageBox.Show("Not any image is marked, no images will be added.", "Artist Images", MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        e.Cancel = true;
                        // The user goes on choosing, so a later Cancel or close box cancels.
                        okPressed = false;
                    }
            }
        }

        /// <summary>
        /// Only shown items are written, so hidden images keep their earlier Use value. It must run
        /// before the list is cleared or the dialog closes, or the user's checks are lost.
        /// </summary>
        private void ApplyCheckedImages()
        {
            // Die Information, welche Bilder zu behalten sind, sind Eigenschaften der Artist-Informationen
            for (int i = 0; i < imagesListView.Items.Count; i++)
            {
                ((ImageData)imagesListView.Items[i].Tag).Use = imagesListView.Items[i].Checked;
            }
        }

        /// <summary>
        /// Wird beim Laden des Formulars die ersten Bilder von Last.fm geholt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageSelectionForm_Load(object sender, EventArgs e)
        {
            // Einstellungen wiederherstellen
            cbxFilter.SelectedIndex = lastFmArtistLookup.FormSettingFilter;

            // The text boxes below are filled from these restored values, so the boxes and the
            // fields agree.
            minImageWidth = lastFmArtistLookup.FormSettingMinImageWidth;
            minImageHeight = lastFmArtistLookup.FormSettingMinImageHeight;

            // Restores the saved position and size.
            this.Left = lastFmArtistLookup.FormSettingLeft;
            this.Top = lastFmArtistLookup.FormSettingTop;
            this.Width = lastFmArtistLookup.FormSettingWidth;
            this.Height = lastFmArtistLookup.FormSettingHeight;
            this.chkHideWhenInCollection.Checked = lastFmArtistLookup.FormSettingHideWhenInCollection;

            this.txtMinImageWidth.Text = minImageWidth.ToString();
            this.txtMinImageHeight.Text = minImageHeight.ToString();
            
            btnGetMore.Text = string.Format("Get Next {0}", maxImageCount);
            lblImagesShown.Text = string.Empty;

            lblDoublePictures.Visible = false;

            // Clears the view, so a fresh load starts with no items and no thumbnails.
            imageListPics.Images.Clear();
            imagesListView.Items.Clear();

            thumbnailsLoaded = 0;

            // Runs after the filter index is restored, so the size inputs match the saved filter.
            HideShowElements();

            // Starts the first page with currentPage still 0.
            LoadImages();
        }

        /// <summary>
        /// Beim Schließen des Fensters werden die Fenster- und Filtereinstellungen
        /// im Lookup-Objekt gesichert.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageSelectionForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only after FormClosing allowed the close, so no worker is running any more.
            lastFmArtistLookup.FormSettingFilter = cbxFilter.SelectedIndex;

            lastFmArtistLookup.FormSettingMinImageWidth = minImageWidth;
            lastFmArtistLookup.FormSettingMinImageHeight = minImageHeight;

            lastFmArtistLookup.FormSettingLeft = this.Left;
            lastFmArtistLookup.FormSettingTop = this.Top;
            lastFmArtistLookup.FormSettingWidth = this.Width;
            lastFmArtistLookup.FormSettingHeight = this.Height;

            lastFmArtistLookup.FormSettingHideWhenInCollection = chkHideWhenInCollection.Checked;
        }

        /// <summary>
        /// Laden der nächsten Seite aktivieren (Background-Loop)
        /// </summary>
        private void LoadImages()
        {
            // Get More stays disabled until the page and all its thumbnails are done. This keeps
            // to one load chain at a time, and RunWorkerAsync would throw on a busy worker.
            imagesReadIndex = 0;
            btnGetMore.Enabled = false;
            this.pageLoader.RunWorkerAsync();
        }

        /// <summary>
        /// Laden der nächste Seite von Last.fm -> Background-Loop
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pageLoader_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // ReportProgress passes the text to the UI thread through ProgressChanged.
            pageLoader.ReportProgress(0, "Contacting Last.fm...");

            // The lookup fills imagesReadFromPage. A short page, for example 30 of 50, means no
            // later page will be requested.
            if (lastFmArtistLookup.GetArtistImagesPage(currentPage, maxImageCount, out imagesReadFromPage))
            {
                if (imagesReadFromPage.Count < maxImageCount)
                {
                    allImagesRead = true;
                }
            }
            else
            {
                // On failure imagesReadFromPage holds whatever the lookup returned, so the
                // completion handler checks it for null and empty. Get More asks for this page
                // again.
                pageLoader.ReportProgress(0, "Failed.");
                currentPage--;
            }
            
            // Cancellation is checked only after the request returns; the request itself is not
            // interrupted.
            if (pageLoader.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Lader der Abfrageseite ist durchlaufen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pageLoader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A close can come after DoWork has returned, when e.Cancelled is no longer set.
            if (e.Cancelled || pageLoader.CancellationPending)
            {
                this.Close();
            }
            else if (imagesReadFromPage == null || imagesReadFromPage.Count == 0)
            {
                // Keine Bilder auf dieser Seite, es gibt nichts zu laden.
                btnGetMore.Enabled = true;
            }
            else
            {
                // Sets the total for the progress text. For example, an ImageCount of 50 plus 50
                // new images gives "of 100".
                totalImagesExpected = lastFmArtistLookup.ArtistInfo.ImageCount + imagesReadFromPage.Count;
                // Laden der Thumbnails starten
                this.thumbnailLoader.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Laden der Bilder von der Last.fm -Abfrageseite
        /// Es wird jeweils immer nur ein Bild geladen 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thumbnailLoader_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs off the UI thread; with 3 thumbnails loaded, for example, it shows "Loading
            // image 4 of ...".
            thumbnailLoader.ReportProgress(0, string.Format("Loading image {0} of {1}...", thumbnailsLoaded + 1, totalImagesExpected));

            // Index läuft immer mit der eingelesenen Seite mit (und wird nicht in der Information gesetzt)
            ImageData imageData = imagesReadFromPage[imagesReadIndex];
            // An exception from the download reaches the completion handler as e.Error instead of
            // stopping the loop.
            imageData.ImageStream = lastFmArtistLookup.HttpRequestHelper.SaveWebImage(imageData.ReferenceThumbnail);

            if (thumbnailLoader.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Bild von Last.fm verarbeiten:
        /// Der Stream, der das Bild enthält, soll im Viewer angezeigt werden.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void thumbnailLoader_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // As with pageLoader, a cancel requested after DoWork returned is seen through
            // CancellationPending.
            if (e.Cancelled || thumbnailLoader.CancellationPending)
            {
                this.Close();
            }
            else
            {
                // The same entry DoWork used, since only this handler advances imagesReadIndex.
                ImageData imageData = imagesReadFromPage[imagesReadIndex];
                // Every loaded image joins the list, whether or not the filters show it, so
                // FillImageViewer can reapply the filters without loading again. An image whose
                // download failed has no stream and is left out.
                if (e.Error == null)
                {
                    lastFmArtistLookup.ArtistInfo.ImageDataList.Add(imageData);


                    AddImageToViewer(imageData);


                    thumbnailsLoaded++;
                }
                // Index läuft immer mit der eingelesenen Seite mit (und wird nicht in der Information gesetzt)
                imagesReadIndex++;

                // One worker run per image. Restarting from here works because the worker is no
                // longer busy once its completion handler runs.
                if (imagesReadIndex < imagesReadFromPage.Count)
                {
                    // Eine Runde Bild-Loader noch.
                    thumbnailLoader.RunWorkerAsync();
                }
                else
                {
                    // Fertig. Optional kann die nächste Page geladen werden.
                    lblProgress.Text = string.Format("{0} images loaded", lastFmArtistLookup.ArtistInfo.ImageDataList.Count);
                    // Re-enabled even after the last page, but once allImagesRead is set the click
                    // does nothing.
                    btnGetMore.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Bild zum Bildbetrachter hinzufügen, falls nicht herausgefiltert wird.
        /// </summary>
        /// <param name="imageData"></param>
        private void AddImageToViewer(ImageData imageData)
        {
            // The filter index chooses the rule. With minimums of 400 x 400, an image of 500 x 300
            // is shown under OR and hidden under AND. Any other index, such as -1, shows nothing.
            bool add = false;

            switch (cbxFilter.SelectedIndex)
            {
                case 0:
                    add = true;
                    break;
                case 1:
                    if (imageData.OrgWidth >= minImageWidth || imageData.OrgHeight >= minImageHeight)
                        add = true;
                    break;
                case 2:
                    if (imageData.OrgWidth >= minImageWidth && imageData.OrgHeight >= minImageHeight)
                        add = true;
                    break;
            }

            // Hiding known pictures overrides the size filter.
            if (chkHideWhenInCollection.Checked && imageData.KnownPic)
                add = false;

            if (add)
            {
                // The new thumbnail's index is Count - 1, which the list item uses as its image
                // index.
                Image img = Image.FromStream(imageData.ImageStream);
                imageListPics.Images.Add(img);

                // The caption shows the original size, for example "500 x 300 [X]" for a picture
                // already in the collection.
                ListViewItem item = new ListViewItem(string.Format("{0} x {1}{2}", imageData.OrgWidth, imageData.OrgHeight, imageData.KnownPic ? " [X]" : ""), imageListPics.Images.Count - 1);
                item.Tag = imageData;

                // Restores the earlier choice, so a rebuild keeps the user's checks.
                item.Checked = imageData.Use;

                imagesListView.Items.Add(item);

                if (imageData.KnownPic) lblDoublePictures.Visible = true;
            }

            // Hidden count is loaded minus shown; for example, 80 loaded and 60 shown gives
            // "Hidden Images: 20".
            lblImagesShown.Text =string.Format("Visible Images: {0}, Hidden Images: {1}",imagesListView.Items.Count, lastFmArtistLookup.ArtistInfo.ImageDataList.Count - imagesListView.Items.Count);
        }

        /// <summary>
        /// Der Bildbetrachter wird mit allen geladenen Bildern neu aufgebaut.
        /// </summary>
        private void FillImageViewer()
        {
            // Saves the current checks before the items holding them are cleared.
            ApplyCheckedImages();

            lblDoublePictures.Visible = false;

            imageListPics.Images.Clear();
            imagesListView.Items.Clear();

            foreach (ImageData imageData in lastFmArtistLookup.ArtistInfo.ImageDataList)
            {
                AddImageToViewer(imageData);
            }
        }


        /// <summary>
        /// Bildmaximum-Anzahl erhöhen -> Nächste Seite kommt von Last.fm
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnGetMore_Click(object sender, EventArgs e)
        {
            // Each click asks for the page after the last one read; currentPage starts at 0 for
            // the first load.
            if (allImagesRead == false)
            {
                // Asks for the next page; on failure pageLoader_DoWork lowers it again.
                currentPage++;
                LoadImages();
            }
        }

        /// <summary>
        /// Ausgabe von Loader-Fortschritt.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Both workers pass a string as UserState.
            lblProgress.Text = (string)e.UserState;
        }

        /// <summary>
        /// Closing on OK comes from the button's DialogResult, and FormClosing does the checking.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// The size inputs and the visible/hidden counter are shown only when a size filter is
        /// chosen.
        /// </summary>
        private void HideShowElements()
        {
            if (cbxFilter.SelectedIndex == 0)
            {
                lblMinHeight.Visible = false;
                lblMinWidth.Visible = false;
                txtMinImageHeight.Visible = false;
                txtMinImageWidth.Visible = false;
                lblImagesShown.Visible = false;
            }
            else
            {
                lblMinHeight.Visible = true;
                lblMinWidth.Visible = true;
                txtMinImageHeight.Visible = true;
                txtMinImageWidth.Visible = true;
                lblImagesShown.Visible = true;
            }
        }

        private void cbxFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            HideShowElements();

            // Rebuilds the view under the new rule from the images already loaded.
            FillImageViewer();
        }

        /// <summary>
        /// Text that does not parse cancels validation and keeps the old minimum; Validated, and so
        /// the rebuild, follows only a successful parse.
        /// </summary>
        private void txtMinImageWidth_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int w;
            if (!int.TryParse(txtMinImageWidth.Text, out w))
            {
                e.Cancel = true;
            }
            else
            {
                this.minImageWidth = w;
            }
        }

        private void txtMinImageWidth_Validated(object sender, EventArgs e)
        {
            // Reapplies the filters with the new minimum width.
            FillImageViewer();
        }

        private void txtMinImageHeight_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            int h;
            if (!int.TryParse(txtMinImageHeight.Text, out h))
            {
                e.Cancel = true;
            }
            else
            {
                this.minImageHeight = h;
            }
        }

        private void txtMinImageHeight_Validated(object sender, EventArgs e)
        {
            // Reapplies the filters with the new minimum height.
            FillImageViewer();
        }

        private void chkHideWhenInCollection_CheckedChanged(object sender, EventArgs e)
        {
            // Shows or hides pictures already in the collection without loading again.
            FillImageViewer();
        }
    }
}
