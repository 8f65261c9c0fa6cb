namespace iTunesUtilities
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelLibrary = new System.Windows.Forms.Label();
            this.panelOptions = new System.Windows.Forms.FlowLayoutPanel();
            this.checkLookUpInfo = new System.Windows.Forms.CheckBox();
            this.checkLocal = new System.Windows.Forms.CheckBox();
            this.checkWeb = new System.Windows.Forms.CheckBox();
            this.checkAlbumInfo = new System.Windows.Forms.CheckBox();
            this.checkCovers = new System.Windows.Forms.CheckBox();
            this.checkAutoOpen = new System.Windows.Forms.CheckBox();
            this.checkArtistInfo = new System.Windows.Forms.CheckBox();
            this.checkArtistImage = new System.Windows.Forms.CheckBox();
            this.checkScriptIndex = new System.Windows.Forms.CheckBox();
            this.checkTracks = new System.Windows.Forms.CheckBox();
            this.checkRatings = new System.Windows.Forms.CheckBox();
            this.checkTrackNumbers = new System.Windows.Forms.CheckBox();
            this.checkOneTrackPerLine = new System.Windows.Forms.CheckBox();
            this.checkShorterInfo = new System.Windows.Forms.CheckBox();
            this.checkOptimiseForWeb = new System.Windows.Forms.CheckBox();
            this.checkAjaxSearches = new System.Windows.Forms.CheckBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.textTitle = new System.Windows.Forms.TextBox();
            this.labelTheme = new System.Windows.Forms.Label();
            this.comboTheme = new System.Windows.Forms.ComboBox();
            this.buttonCatalog = new System.Windows.Forms.Button();
            this.buttonDead = new System.Windows.Forms.Button();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelStatus = new System.Windows.Forms.Label();
            this.textLog = new System.Windows.Forms.TextBox();
            this.panelOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelLibrary
            // 
            this.labelLibrary.AutoEllipsis = true;
            this.labelLibrary.Location = new System.Drawing.Point(12, 9);
            this.labelLibrary.Name = "labelLibrary";
            this.labelLibrary.Size = new System.Drawing.Size(560, 20);
            this.labelLibrary.TabIndex = 0;
            // 
            // panelOptions
            // 
            // 
            // checkLookUpInfo
            // 
            this.checkLookUpInfo.AutoSize = true;
            this.checkLookUpInfo.Checked = true;
            this.checkLookUpInfo.Name = "checkLookUpInfo";
            this.checkLookUpInfo.TabIndex = 0;
            this.checkLookUpInfo.Text = "Look up info";
            this.checkLookUpInfo.UseVisualStyleBackColor = true;
            // 
            // checkLocal
            // 
            this.checkLocal.AutoSize = true;
            this.checkLocal.Checked = true;
            this.checkLocal.Name = "checkLocal";
            this.checkLocal.TabIndex = 1;
            this.checkLocal.Text = "Local covers";
            this.checkLocal.UseVisualStyleBackColor = true;
            // 
            // checkWeb
            // 
            this.checkWeb.AutoSize = true;
            this.checkWeb.Checked = true;
            this.checkWeb.Name = "checkWeb";
            this.checkWeb.TabIndex = 2;
            this.checkWeb.Text = "Web (last.fm)";
            this.checkWeb.UseVisualStyleBackColor = true;
            // 
            // checkAlbumInfo
            // 
            this.checkAlbumInfo.AutoSize = true;
            this.checkAlbumInfo.Checked = true;
            this.checkAlbumInfo.Name = "checkAlbumInfo";
            this.checkAlbumInfo.TabIndex = 3;
            this.checkAlbumInfo.Text = "Album info";
            this.checkAlbumInfo.UseVisualStyleBackColor = true;
            // 
            // checkCovers
            // 
            this.checkCovers.AutoSize = true;
            this.checkCovers.Checked = true;
            this.checkCovers.Name = "checkCovers";
            this.checkCovers.TabIndex = 4;
            this.checkCovers.Text = "Covers";
            this.checkCovers.UseVisualStyleBackColor = true;
            // 
            // checkAutoOpen
            // 
            this.checkAutoOpen.AutoSize = true;
            this.checkAutoOpen.Name = "checkAutoOpen";
            this.checkAutoOpen.TabIndex = 5;
            this.checkAutoOpen.Text = "Open when built";
            this.checkAutoOpen.UseVisualStyleBackColor = true;
            // 
            // checkArtistInfo
            // 
            this.checkArtistInfo.AutoSize = true;
            this.checkArtistInfo.Checked = true;
            this.checkArtistInfo.Name = "checkArtistInfo";
            this.checkArtistInfo.TabIndex = 6;
            this.checkArtistInfo.Text = "Artist info";
            this.checkArtistInfo.UseVisualStyleBackColor = true;
            // 
            // checkArtistImage
            // 
            this.checkArtistImage.AutoSize = true;
            this.checkArtistImage.Checked = true;
            this.checkArtistImage.Name = "checkArtistImage";
            this.checkArtistImage.TabIndex = 7;
            this.checkArtistImage.Text = "Artist image";
            this.checkArtistImage.UseVisualStyleBackColor = true;
            // 
            // checkScriptIndex
            // 
            this.checkScriptIndex.AutoSize = true;
            this.checkScriptIndex.Checked = true;
            this.checkScriptIndex.Name = "checkScriptIndex";
            this.checkScriptIndex.TabIndex = 8;
            this.checkScriptIndex.Text = "Script index";
            this.checkScriptIndex.UseVisualStyleBackColor = true;
            // 
            // checkTracks
            // 
            this.checkTracks.AutoSize = true;
            this.checkTracks.Checked = true;
            this.checkTracks.Name = "checkTracks";
            this.checkTracks.TabIndex = 9;
            this.checkTracks.Text = "Tracks";
            this.checkTracks.UseVisualStyleBackColor = true;
            // 
            // checkRatings
            // 
            this.checkRatings.AutoSize = true;
            this.checkRatings.Checked = true;
            this.checkRatings.Name = "checkRatings";
            this.checkRatings.TabIndex = 10;
            this.checkRatings.Text = "Ratings";
            this.checkRatings.UseVisualStyleBackColor = true;
            // 
            // checkTrackNumbers
            // 
            this.checkTrackNumbers.AutoSize = true;
            this.checkTrackNumbers.Checked = true;
            this.checkTrackNumbers.Name = "checkTrackNumbers";
            this.checkTrackNumbers.TabIndex = 11;
            this.checkTrackNumbers.Text = "Track numbers";
            this.checkTrackNumbers.UseVisualStyleBackColor = true;
            // 
            // checkOneTrackPerLine
            // 
            this.checkOneTrackPerLine.AutoSize = true;
            this.checkOneTrackPerLine.Name = "checkOneTrackPerLine";
            this.checkOneTrackPerLine.TabIndex = 12;
            this.checkOneTrackPerLine.Text = "One track per line";
            this.checkOneTrackPerLine.UseVisualStyleBackColor = true;
            // 
            // checkShorterInfo
            // 
            this.checkShorterInfo.AutoSize = true;
            this.checkShorterInfo.Name = "checkShorterInfo";
            this.checkShorterInfo.TabIndex = 13;
            this.checkShorterInfo.Text = "Shorter info";
            this.checkShorterInfo.UseVisualStyleBackColor = true;
            // 
            // checkOptimiseForWeb
            // 
            this.checkOptimiseForWeb.AutoSize = true;
            this.checkOptimiseForWeb.Name = "checkOptimiseForWeb";
            this.checkOptimiseForWeb.TabIndex = 14;
            this.checkOptimiseForWeb.Text = "Optimise for web";
            this.checkOptimiseForWeb.UseVisualStyleBackColor = true;
            // 
            // checkAjaxSearches
            // 
            this.checkAjaxSearches.AutoSize = true;
            this.checkAjaxSearches.Name = "checkAjaxSearches";
            this.checkAjaxSearches.TabIndex = 15;
            this.checkAjaxSearches.Text = "In-browser searches";
            this.checkAjaxSearches.UseVisualStyleBackColor = true;
            this.panelOptions.Location = new System.Drawing.Point(12, 32);
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.Size = new System.Drawing.Size(560, 100);
            this.panelOptions.TabIndex = 1;
            this.panelOptions.Controls.Add(this.checkLookUpInfo);
            this.panelOptions.Controls.Add(this.checkLocal);
            this.panelOptions.Controls.Add(this.checkWeb);
            this.panelOptions.Controls.Add(this.checkAlbumInfo);
            this.panelOptions.Controls.Add(this.checkCovers);
            this.panelOptions.Controls.Add(this.checkAutoOpen);
            this.panelOptions.Controls.Add(this.checkArtistInfo);
            this.panelOptions.Controls.Add(this.checkArtistImage);
            this.panelOptions.Controls.Add(this.checkScriptIndex);
            this.panelOptions.Controls.Add(this.checkTracks);
            this.panelOptions.Controls.Add(this.checkRatings);
            this.panelOptions.Controls.Add(this.checkTrackNumbers);
            this.panelOptions.Controls.Add(this.checkOneTrackPerLine);
            this.panelOptions.Controls.Add(this.checkShorterInfo);
            this.panelOptions.Controls.Add(this.checkOptimiseForWeb);
            this.panelOptions.Controls.Add(this.checkAjaxSearches);
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Location = new System.Drawing.Point(12, 143);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.TabIndex = 2;
            this.labelTitle.Text = "Title";
            // 
            // textTitle
            // 
            this.textTitle.Location = new System.Drawing.Point(60, 140);
            this.textTitle.Name = "textTitle";
            this.textTitle.Size = new System.Drawing.Size(260, 20);
            this.textTitle.TabIndex = 3;
            this.textTitle.Text = "My music catalogue";
            // 
            // labelTheme
            // 
            this.labelTheme.AutoSize = true;
            this.labelTheme.Location = new System.Drawing.Point(340, 143);
            this.labelTheme.Name = "labelTheme";
            this.labelTheme.TabIndex = 4;
            this.labelTheme.Text = "Theme";
            // 
            // comboTheme
            // 
            this.comboTheme.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboTheme.Location = new System.Drawing.Point(400, 140);
            this.comboTheme.Name = "comboTheme";
            this.comboTheme.Size = new System.Drawing.Size(172, 21);
            this.comboTheme.TabIndex = 5;
            // 
            // buttonCatalog
            // 
            this.buttonCatalog.Location = new System.Drawing.Point(12, 172);
            this.buttonCatalog.Name = "buttonCatalog";
            this.buttonCatalog.Size = new System.Drawing.Size(150, 27);
            this.buttonCatalog.TabIndex = 6;
            this.buttonCatalog.Text = "Build catalogue";
            this.buttonCatalog.UseVisualStyleBackColor = true;
            this.buttonCatalog.Click += new System.EventHandler(this.buttonCatalog_Click);
            // 
            // buttonDead
            // 
            this.buttonDead.Location = new System.Drawing.Point(170, 172);
            this.buttonDead.Name = "buttonDead";
            this.buttonDead.Size = new System.Drawing.Size(150, 27);
            this.buttonDead.TabIndex = 7;
            this.buttonDead.Text = "Remove dead tracks";
            this.buttonDead.UseVisualStyleBackColor = true;
            this.buttonDead.Click += new System.EventHandler(this.buttonDead_Click);
            // 
            // buttonAbort
            // 
            this.buttonAbort.Location = new System.Drawing.Point(497, 172);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(75, 27);
            this.buttonAbort.TabIndex = 8;
            this.buttonAbort.Text = "Abort";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 208);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(560, 18);
            this.progressBar.TabIndex = 9;
            // 
            // labelStatus
            // 
            this.labelStatus.AutoEllipsis = true;
            this.labelStatus.Location = new System.Drawing.Point(12, 230);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(560, 18);
            this.labelStatus.TabIndex = 10;
            // 
            // textLog
            // 
            this.textLog.Location = new System.Drawing.Point(12, 252);
            this.textLog.Multiline = true;
            this.textLog.Name = "textLog";
            this.textLog.ReadOnly = true;
            this.textLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textLog.Size = new System.Drawing.Size(560, 200);
            this.textLog.TabIndex = 11;
            this.textLog.WordWrap = false;
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(584, 464);
            this.Controls.Add(this.labelLibrary);
            this.Controls.Add(this.panelOptions);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.textTitle);
            this.Controls.Add(this.labelTheme);
            this.Controls.Add(this.comboTheme);
            this.Controls.Add(this.buttonCatalog);
            this.Controls.Add(this.buttonDead);
            this.Controls.Add(this.buttonAbort);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.textLog);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "Library Toolkit";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.panelOptions.ResumeLayout(false);
            this.panelOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelLibrary;
        private System.Windows.Forms.FlowLayoutPanel panelOptions;
        private System.Windows.Forms.CheckBox checkLookUpInfo;
        private System.Windows.Forms.CheckBox checkLocal;
        private System.Windows.Forms.CheckBox checkWeb;
        private System.Windows.Forms.CheckBox checkAlbumInfo;
        private System.Windows.Forms.CheckBox checkCovers;
        private System.Windows.Forms.CheckBox checkAutoOpen;
        private System.Windows.Forms.CheckBox checkArtistInfo;
        private System.Windows.Forms.CheckBox checkArtistImage;
        private System.Windows.Forms.CheckBox checkScriptIndex;
        private System.Windows.Forms.CheckBox checkTracks;
        private System.Windows.Forms.CheckBox checkRatings;
        private System.Windows.Forms.CheckBox checkTrackNumbers;
        private System.Windows.Forms.CheckBox checkOneTrackPerLine;
        private System.Windows.Forms.CheckBox checkShorterInfo;
        private System.Windows.Forms.CheckBox checkOptimiseForWeb;
        private System.Windows.Forms.CheckBox checkAjaxSearches;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.TextBox textTitle;
        private System.Windows.Forms.Label labelTheme;
        private System.Windows.Forms.ComboBox comboTheme;
        private System.Windows.Forms.Button buttonCatalog;
        private System.Windows.Forms.Button buttonDead;
        private System.Windows.Forms.Button buttonAbort;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label labelStatus;
        private System.Windows.Forms.TextBox textLog;
    }
}
