/*
 * Builds a tab that shows search results either as a map or as a list over the same area, with a
 * search box, a toggle button and a legend. The constructor connects the map control's events to
 * the list, the status label and the spinner, then starts a search with no query. A search sends
 * the text box contents to the map control, or null while the grey italic prompt is showing. The
 * list is rebuilt from the map's overlay items whenever they change while the list is shown.
 * Clicking a list row opens that item's bubble on the map and switches back to map view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace winboingo
{
    class MapTab : UserControl
    {
        /// <summary>
        /// Grey for the prompt text; the regular colour takes over once the user focuses the box.
        /// </summary>
        private readonly Color SearchBoxPrompt = Color.FromArgb(153, 153, 153);
        private readonly Color SearchBoxRegular = Color.Black;
        // one image each for all the rows: a row's image is not freed when the rows are cleared
        private readonly Bitmap FreeBall = Properties.Resources.free_ball;
        private readonly Bitmap DraviniaBall = Properties.Resources.dravinia_ball;
        /// <summary>
        /// A 1x1 bitmap fills the image cell of each address row, so that cell shows no ball.
        /// </summary>
        private readonly Bitmap NoBall = new Bitmap(1, 1);

        /// <summary>
        /// Backing field for SearchBoxPromptMode: true while the box holds the prompt rather than
        /// user text.
        /// </summary>
        private bool SearchBoxPromptModeValue;
        private bool ShowListValue;

        private IContainer components;
        private MapControl mapControl;
        private TextBox searchTextBox;
        private DraviniaButton searchButton;
        private DraviniaButton toggleButton;
        private PictureBox pictureBox1;
        private Label staticDraviniaLegend;
        private PictureBox pictureBox2;
        private Label staticFreeLegend;
        private DataGridView ListDataView;
        private PictureBox Spinner;
        private Label SearchError;
        private Label LegendLine;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel ListPanel;
        private Label HeaderLine;
        private Label IconHeader;
        private Label labelAddress;
        private Label labelDistance;
        private DataGridViewImageColumn Type;
        private DataGridViewTextBoxColumn LocationName;
        private DataGridViewTextBoxColumn Distance;


        public MapTab()
        {
            // Must run first, because every control field used below is created there.
            InitializeComponent();

            if (Program.KillFree)
            {
                pictureBox2.Visible = false;
                staticFreeLegend.Visible = false;
            }

            searchButton.BaseImage = Properties.Resources.DoSearchNormal;
            searchButton.DepressedImage = Properties.Resources.DoSearchDepressed;
            searchButton.MouseOverImage = Properties.Resources.DoSearchMouseover;
            // This also replaces the italic font set in InitializeComponent and disposes it.
            SearchBoxPromptMode = true;
            mapControl.OverlayItemsChanged += UpdateData;
            // These handlers are attached before the first search below. Status text and spinner
            // updates go through Program.Invoke, as the list update does.
            mapControl.StatusBarChanged += (status) => Program.Invoke(() => SearchError.Text = status);
            mapControl.BusyChanged += (busy) => Program.Invoke(() => Spinner.Visible = busy);

            ListDataView.AdvancedColumnHeadersBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.Single;

            // Prompt mode is on at this point, so the first search passes null as its query.
            StartSearch(null, null);
        }

        private bool SearchBoxPromptMode
        {
            get
            {
                return SearchBoxPromptModeValue;
            }
            set
            {
                // The new font is built from the current one, so the old font is disposed only
                // after its replacement has been assigned.
                Font previousFont = searchTextBox.Font;
                if (value)
                {
                    searchTextBox.Text = Properties.Resources.MAP_SEARCH_BOX_BACKGROUND;
                    searchTextBox.ForeColor = SearchBoxPrompt;
                    searchTextBox.Font = new Font(searchTextBox.Font, FontStyle.Italic);
                }
                else
                {
                    // Because this clears the text, the Enter handler turns prompt mode off only
                    // while the prompt is showing.
                    searchTextBox.Text = "";
                    searchTextBox.ForeColor = SearchBoxRegular;
                    searchTextBox.Font = new Font(searchTextBox.Font, FontStyle.Regular);
                }
                previousFont.Dispose();
                SearchBoxPromptModeValue = value;
            }
        }

        public bool ShowList
        {
            get
            {
                return ShowListValue;
            }
            set
            {
                // The map and the list panel have the same bounds, so bringing one to the front
                // hides the other. The toggle button then shows the icons for the view it would
                // switch to.
                if (value)
                {
                    ListPanel.BringToFront();
                    toggleButton.BaseImage = Properties.Resources.MapViewNormal;
                    toggleButton.DepressedImage = Properties.Resources.MapViewDepressed;
                    toggleButton.MouseOverImage = Properties.Resources.MapViewMouseover;
                }
                else
                {
                    mapControl.BringToFront();
                    toggleButton.BaseImage = Properties.Resources.ListViewNormal;
                    toggleButton.DepressedImage = Properties.Resources.ListViewDepressed;
                    toggleButton.MouseOverImage = Properties.Resources.ListViewMouseover;
                }
                toggleButton.Invalidate();
                ShowListValue = value;

                ListDataView.Rows.Clear(); // trigger re-population next we're visible
                // When the list is being hidden, this returns at once and the grid stays empty.
                UpdateData();
            }
        }

        internal void UpdateData()
        {
            // This check runs before the work is handed to Program.Invoke. While the map is shown,
            // the list is not kept current.
            if (ShowList != true) return;

            Program.Invoke(() =>
            {
                // Once the control is disposed, the grid is left untouched.
                if (IsDisposed) return;

                try
                {
                    ListDataView.SuspendLayout();
                    ListDataView.Rows.Clear();

                    var items = mapControl.OverlayItems;
                    if (items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            // The count is checked before each item, and each item adds two rows.
                            // At most 100 items are listed: after the 100th item the count is 200
                            // and the loop stops.
                            if (ListDataView.Rows.Count >= 200) break;
                            // Items are filtered by their distance from the map focus. For
                            // example, 0.0126 × 3958.76 × 2 ≈ 99.8 is kept, while 0.013 gives ≈
                            // 102.9 and is skipped.
                            if ((item.Location.Distance(mapControl.MapFocus) * 3958.76 * 2) > 100) continue;

                            var row1 = new DataGridViewRow { Height = 15, MinimumHeight = 15, Tag = item };
                            // The shown distance uses item.Distance with the same scale and one
                            // decimal place, so 0.001 becomes "7.9 mi".
                            row1.CreateCells(ListDataView, item.Free ? FreeBall : DraviniaBall,
                                item.Name, string.Format("{0:F1} mi", (item.Distance * 3958.76 * 2)));

                            row1.Cells[0].Style.Alignment = DataGridViewContentAlignment.BottomCenter;
                            row1.Cells[2].Style.Alignment = DataGridViewContentAlignment.BottomRight;
                            row1.Cells[2].Style.Padding = new Padding(0, 0, 10, 0);
                            ListDataView.Rows.Add(row1);

                            // A second row for the same item has a blank image, the address joined
                            // onto one line, and no distance value. Both rows carry the item in
                            // Tag, so a click on either one selects it.
                            var row2 = new DataGridViewRow { Height = 15, MinimumHeight = 15, Tag = item };
                            row2.CreateCells(ListDataView, NoBall, item.Address.Replace("\n", ", "));
                            ListDataView.Rows.Add(row2);
                        }
                    }
                }
                finally
                {
                    // This runs even if building the rows throws, so layout is never left
                    // suspended.
                    ListDataView.ResumeLayout();
                }
            });
        }

        private void onSearchBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Pressing Return starts the same search as the search button.
                StartSearch(null, null);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.F7)
            {
                throw new Exception("Don't do that!");
            }
        }

        private void onSearchBoxEnter(object sender, EventArgs e)
        {
            if (SearchBoxPromptMode)
            {
                SearchBoxPromptMode = false;
            }
        }

        private void onSearchBoxLeave(object sender, EventArgs e)
        {
            // Text made only of whitespace counts as empty and brings the prompt back.
            if (searchTextBox.Text.Trim() == "")
            {
                SearchBoxPromptMode = true;
            }
        }

        private void onToggleClick(object sender, EventArgs e)
        {
            ShowList = !ShowList;
        }

        private void onListDataCellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row index -1 is the column header row, which has no item.
            if (e.RowIndex != -1)
            {
                // the row's own item: items too far away have no rows
                mapControl.HotspotBubble = (MapControl.OverlayItem)ListDataView.Rows[e.RowIndex].Tag;
                // Switching back to the map makes the opened bubble visible.
                ShowList = false;
            }
        }

        /// <summary>
        /// The unused event parameters let this method also act as the search button's Click
        /// handler.
        /// </summary>
        private void StartSearch(object unused1, EventArgs unused2)
        {
            mapControl.Search(SearchBoxPromptMode ? null : searchTextBox.Text);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base Control.Dispose also disposes the child controls added in
            // InitializeComponent.
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            this.ListDataView = new System.Windows.Forms.DataGridView();
            this.searchTextBox = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.staticDraviniaLegend = new System.Windows.Forms.Label();
            this.LegendLine = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.staticFreeLegend = new System.Windows.Forms.Label();
            this.Spinner = new System.Windows.Forms.PictureBox();
            this.SearchError = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.ListPanel = new System.Windows.Forms.Panel();
            this.labelDistance = new System.Windows.Forms.Label();
            this.labelAddress = new System.Windows.Forms.Label();
            this.IconHeader = new System.Windows.Forms.Label();
            this.HeaderLine = new System.Windows.Forms.Label();
            this.toggleButton = new winboingo.DraviniaButton();
            this.searchButton = new winboingo.DraviniaButton();
            this.mapControl = new winboingo.MapControl();
            this.Type = new System.Windows.Forms.DataGridViewImageColumn();
            this.LocationName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Distance = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.ListDataView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Spinner)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.ListPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ListDataView
            // 
            this.ListDataView.AllowUserToAddRows = false;
            this.ListDataView.AllowUserToDeleteRows = false;
            this.ListDataView.AllowUserToResizeColumns = false;
            this.ListDataView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(97)))), ((int)(((byte)(99)))), ((int)(((byte)(101)))));
            this.ListDataView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.ListDataView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.ListDataView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ListDataView.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.ListDataView.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Verdana", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.ListDataView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.ListDataView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.ListDataView.ColumnHeadersVisible = false;
            this.ListDataView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Type,
            this.LocationName,
            this.Distance});
            this.ListDataView.Cursor = System.Windows.Forms.Cursors.Default;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.BottomLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.ListDataView.DefaultCellStyle = dataGridViewCellStyle3;
            this.ListDataView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.ListDataView.EnableHeadersVisualStyles = false;
            this.ListDataView.Location = new System.Drawing.Point(0, 27);
            this.ListDataView.MultiSelect = false;
            this.ListDataView.Name = "ListDataView";
            this.ListDataView.ReadOnly = true;
            this.ListDataView.RowHeadersVisible = false;
            this.ListDataView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.ListDataView.RowTemplate.Height = 15;
            this.ListDataView.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.ListDataView.Size = new System.Drawing.Size(376, 301);
            this.ListDataView.TabIndex = 0;
            this.ListDataView.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.onListDataCellClick);
            // 
            // searchTextBox
            // 
            this.searchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.searchTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.searchTextBox.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.searchTextBox.Location = new System.Drawing.Point(8, 6);
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.Size = new System.Drawing.Size(247, 15);
            this.searchTextBox.TabIndex = 2;
            this.searchTextBox.Enter += new System.EventHandler(this.onSearchBoxEnter);
            this.searchTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.onSearchBoxKeyUp);
            this.searchTextBox.Leave += new System.EventHandler(this.onSearchBoxLeave);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::winboingo.Properties.Resources.dravinia_ball;
            this.pictureBox1.Location = new System.Drawing.Point(83, 393);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // staticDraviniaLegend
            // 
            this.staticDraviniaLegend.AutoSize = true;
            this.staticDraviniaLegend.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.staticDraviniaLegend.Location = new System.Drawing.Point(98, 395);
            this.staticDraviniaLegend.Name = "staticDraviniaLegend";
            this.staticDraviniaLegend.Size = new System.Drawing.Size(138, 12);
            this.staticDraviniaLegend.TabIndex = 7;
            this.staticDraviniaLegend.Text = "MAP_DRAVINIA_CHECKBOX";
            // 
            // LegendLine
            // 
            this.LegendLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.LegendLine.Location = new System.Drawing.Point(13, 391);
            this.LegendLine.Name = "LegendLine";
            this.LegendLine.Size = new System.Drawing.Size(376, 1);
            this.LegendLine.TabIndex = 1;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::winboingo.Properties.Resources.free_ball;
            this.pictureBox2.Location = new System.Drawing.Point(223, 393);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(16, 16);
            this.pictureBox2.TabIndex = 8;
            this.pictureBox2.TabStop = false;
            // 
            // staticFreeLegend
            // 
            this.staticFreeLegend.AutoSize = true;
            this.staticFreeLegend.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Pixel);
            this.staticFreeLegend.Location = new System.Drawing.Point(237, 395);
            this.staticFreeLegend.Name = "staticFreeLegend";
            this.staticFreeLegend.Size = new System.Drawing.Size(120, 12);
            this.staticFreeLegend.TabIndex = 9;
            this.staticFreeLegend.Text = "MAP_FREE_CHECKBOX";
            // 
            // Spinner
            // 
            this.Spinner.Image = global::winboingo.Properties.Resources.SmallSpinner;
            this.Spinner.Location = new System.Drawing.Point(320, 10);
            this.Spinner.Name = "Spinner";
            this.Spinner.Size = new System.Drawing.Size(30, 30);
            this.Spinner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Spinner.TabIndex = 10;
            this.Spinner.TabStop = false;
            this.Spinner.Visible = false;
            // 
            // SearchError
            // 
            this.SearchError.Font = new System.Drawing.Font("Verdana", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.SearchError.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(213)))), ((int)(((byte)(43)))), ((int)(((byte)(30)))));
            this.SearchError.Location = new System.Drawing.Point(10, 40);
            this.SearchError.Name = "SearchError";
            this.SearchError.Size = new System.Drawing.Size(376, 17);
            this.SearchError.TabIndex = 11;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel1.Controls.Add(this.searchTextBox);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(13, 10);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(5, 3, 0, 0);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(262, 27);
            this.flowLayoutPanel1.TabIndex = 12;
            // 
            // ListPanel
            // 
            this.ListPanel.Controls.Add(this.labelDistance);
            this.ListPanel.Controls.Add(this.labelAddress);
            this.ListPanel.Controls.Add(this.IconHeader);
            this.ListPanel.Controls.Add(this.ListDataView);
            this.ListPanel.Controls.Add(this.HeaderLine);
            this.ListPanel.Location = new System.Drawing.Point(10, 60);
            this.ListPanel.Name = "ListPanel";
            this.ListPanel.Size = new System.Drawing.Size(376, 329);
            this.ListPanel.TabIndex = 13;
            // 
            // labelDistance
            // 
            this.labelDistance.Font = new System.Drawing.Font("Verdana", 10.5F, System.Drawing.FontStyle.Bold);
            this.labelDistance.Location = new System.Drawing.Point(298, 0);
            this.labelDistance.Margin = new System.Windows.Forms.Padding(0);
            this.labelDistance.Name = "labelDistance";
            this.labelDistance.Size = new System.Drawing.Size(78, 17);
            this.labelDistance.TabIndex = 17;
            this.labelDistance.Text = "MAP_LIST_HEADER_DISTANCE";
            // 
            // labelAddress
            // 
            this.labelAddress.Font = new System.Drawing.Font("Verdana", 10.5F, System.Drawing.FontStyle.Bold);
            this.labelAddress.Location = new System.Drawing.Point(48, 0);
            this.labelAddress.Margin = new System.Windows.Forms.Padding(0);
            this.labelAddress.Name = "labelAddress";
            this.labelAddress.Size = new System.Drawing.Size(250, 17);
            this.labelAddress.TabIndex = 16;
            this.labelAddress.Text = "MAP_LIST_HEADER_NAME";
            // 
            // IconHeader
            // 
            this.IconHeader.Font = new System.Drawing.Font("Verdana", 10.5F, System.Drawing.FontStyle.Bold);
            this.IconHeader.Location = new System.Drawing.Point(0, 0);
            this.IconHeader.Margin = new System.Windows.Forms.Padding(0);
            this.IconHeader.Name = "IconHeader";
            this.IconHeader.Size = new System.Drawing.Size(48, 17);
            this.IconHeader.TabIndex = 15;
            this.IconHeader.Text = "MAP_LIST_HEADER_ICON";
            // 
            // HeaderLine
            // 
            this.HeaderLine.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.HeaderLine.Location = new System.Drawing.Point(0, 20);
            this.HeaderLine.Name = "HeaderLine";
            this.HeaderLine.Size = new System.Drawing.Size(376, 1);
            this.HeaderLine.TabIndex = 14;
            // 
            // toggleButton
            // 
            this.toggleButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.toggleButton.FlatAppearance.BorderSize = 0;
            this.toggleButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.toggleButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.toggleButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.toggleButton.ForeColor = System.Drawing.Color.White;
            this.toggleButton.Location = new System.Drawing.Point(354, 8);
            this.toggleButton.Name = "toggleButton";
            this.toggleButton.Size = new System.Drawing.Size(32, 32);
            this.toggleButton.TabIndex = 5;
            this.toggleButton.UseVisualStyleBackColor = true;
            this.toggleButton.Click += new System.EventHandler(this.onToggleClick);
            // 
            // searchButton
            // 
            this.searchButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.searchButton.FlatAppearance.BorderSize = 0;
            this.searchButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.White;
            this.searchButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.searchButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.searchButton.ForeColor = System.Drawing.Color.White;
            this.searchButton.Location = new System.Drawing.Point(281, 8);
            this.searchButton.Name = "searchButton";
            this.searchButton.Size = new System.Drawing.Size(32, 32);
            this.searchButton.TabIndex = 4;
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new System.EventHandler(this.StartSearch);
            // 
            // mapControl
            // 
            this.mapControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mapControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mapControl.Location = new System.Drawing.Point(10, 60);
            this.mapControl.Margin = new System.Windows.Forms.Padding(2);
            this.mapControl.Name = "mapControl";
            this.mapControl.Size = new System.Drawing.Size(376, 329);
            this.mapControl.TabIndex = 0;
            // 
            // Type
            // 
            this.Type.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.BottomLeft;
            this.Type.DefaultCellStyle = dataGridViewCellStyle4;
            this.Type.FillWeight = 1F;
            this.Type.HeaderText = "Type";
            this.Type.MinimumWidth = 48;
            this.Type.Name = "Type";
            this.Type.ReadOnly = true;
            this.Type.Width = 48;
            // 
            // LocationName
            // 
            this.LocationName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.LocationName.HeaderText = "Location Name";
            this.LocationName.MinimumWidth = 248;
            this.LocationName.Name = "LocationName";
            this.LocationName.ReadOnly = true;
            this.LocationName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.LocationName.Width = 248;
            // 
            // Distance
            // 
            this.Distance.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Distance.FillWeight = 1F;
            this.Distance.HeaderText = "Distance";
            this.Distance.MinimumWidth = 64;
            this.Distance.Name = "Distance";
            this.Distance.ReadOnly = true;
            this.Distance.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.Distance.Width = 64;
            // 
            // MapTab
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.ListPanel);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.SearchError);
            this.Controls.Add(this.Spinner);
            this.Controls.Add(this.LegendLine);
            this.Controls.Add(this.staticFreeLegend);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.staticDraviniaLegend);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.toggleButton);
            this.Controls.Add(this.searchButton);
            this.Controls.Add(this.mapControl);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "MapTab";
            this.Size = new System.Drawing.Size(398, 413);
            ((System.ComponentModel.ISupportInitialize)(this.ListDataView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Spinner)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ListPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
