/*
 * Gives a window for running ad-hoc SQL against the engine, server and database the user picks,
 * and showing the first lines of the resulting report. The constructor fills the fields from the
 * shared SqlServer and QueryControl settings. Each of the three run buttons passes a delegate to
 * runQuery, which writes the form's choices back into those settings, runs the delegate while the
 * Busy form is shown, and copies qc.output into the result box. The View button then opens the
 * full report through the same QueryControl instance, so it always shows the last run.
 */
namespace TorviFen
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using TorviFen.Properties;

    /// <summary>
    /// Ad-hoc queries: runs the typed query, a query file or the data dictionary on the chosen engine,
    /// server and database, shows the first lines of the report and opens the report viewer.
    /// </summary>
    public class AdHoc : Form
    {
        private System.ComponentModel.IContainer components;
        private Label engineLabel;
        private ComboBox engine;
        private Label serverLabel;
        private TextBox server;
        private Label databaseLabel;
        private TextBox database;
        private CheckBox showNull;
        private CheckBox external;
        private TextBox query;
        private Button run;
        private Button runFile;
        private Button dictionary;
        private Button view;
        private Button close;
        private TextBox result;

        /// <summary>
        /// One instance serves every run on this form, so its output holds the last report until
        /// the next run replaces it.
        /// </summary>
        private QueryControl qc = new QueryControl();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.engineLabel = new System.Windows.Forms.Label();
            this.engine = new System.Windows.Forms.ComboBox();
            this.serverLabel = new System.Windows.Forms.Label();
            this.server = new System.Windows.Forms.TextBox();
            this.databaseLabel = new System.Windows.Forms.Label();
            this.database = new System.Windows.Forms.TextBox();
            this.showNull = new System.Windows.Forms.CheckBox();
            this.external = new System.Windows.Forms.CheckBox();
            this.query = new System.Windows.Forms.TextBox();
            this.run = new System.Windows.Forms.Button();
            this.runFile = new System.Windows.Forms.Button();
            this.dictionary = new System.Windows.Forms.Button();
            this.view = new System.Windows.Forms.Button();
            this.close = new System.Windows.Forms.Button();
            this.result = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // engineLabel
            // 
            this.engineLabel.AutoSize = true;
            this.engineLabel.Location = new System.Drawing.Point(12, 15);
            this.engineLabel.Name = "engineLabel";
            this.engineLabel.Size = new System.Drawing.Size(40, 13);
            this.engineLabel.Text = "Engine";
            // 
            // engine
            // 
            this.engine.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.engine.Location = new System.Drawing.Point(64, 12);
            this.engine.Name = "engine";
            this.engine.Size = new System.Drawing.Size(130, 21);
            this.engine.TabIndex = 0;
            this.engine.SelectedIndexChanged += new System.EventHandler(this.engine_SelectedIndexChanged);
            // 
            // serverLabel
            // 
            this.serverLabel.AutoSize = true;
            this.serverLabel.Location = new System.Drawing.Point(210, 15);
            this.serverLabel.Name = "serverLabel";
            this.serverLabel.Size = new System.Drawing.Size(38, 13);
            this.serverLabel.Text = "Server";
            // 
            // server
            // 
            this.server.Location = new System.Drawing.Point(256, 12);
            this.server.Name = "server";
            this.server.Size = new System.Drawing.Size(150, 20);
            this.server.TabIndex = 1;
            // 
            // databaseLabel
            // 
            this.databaseLabel.AutoSize = true;
            this.databaseLabel.Location = new System.Drawing.Point(422, 15);
            this.databaseLabel.Name = "databaseLabel";
            this.databaseLabel.Size = new System.Drawing.Size(53, 13);
            this.databaseLabel.Text = "Database";
            // 
            // database
            // 
            this.database.Location = new System.Drawing.Point(483, 12);
            this.database.Name = "database";
            this.database.Size = new System.Drawing.Size(130, 20);
            this.database.TabIndex = 2;
            // 
            // showNull
            // 
            this.showNull.AutoSize = true;
            this.showNull.Location = new System.Drawing.Point(12, 42);
            this.showNull.Name = "showNull";
            this.showNull.Size = new System.Drawing.Size(76, 17);
            this.showNull.TabIndex = 3;
            this.showNull.Text = "Show nulls";
            this.showNull.UseVisualStyleBackColor = true;
            // 
            // external
            // 
            this.external.AutoSize = true;
            this.external.Location = new System.Drawing.Point(110, 42);
            this.external.Name = "external";
            this.external.Size = new System.Drawing.Size(64, 17);
            this.external.TabIndex = 4;
            this.external.Text = "External";
            this.external.UseVisualStyleBackColor = true;
            // 
            // query
            // 
            this.query.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.query.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.query.Location = new System.Drawing.Point(12, 66);
            this.query.Multiline = true;
            this.query.Name = "query";
            this.query.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.query.Size = new System.Drawing.Size(736, 80);
            this.query.TabIndex = 5;
            // 
            // run
            // 
            this.run.Location = new System.Drawing.Point(12, 154);
            this.run.Name = "run";
            this.run.Size = new System.Drawing.Size(75, 23);
            this.run.TabIndex = 6;
            this.run.Text = "Run";
            this.run.UseVisualStyleBackColor = true;
            this.run.Click += new System.EventHandler(this.run_Click);
            // 
            // runFile
            // 
            this.runFile.Location = new System.Drawing.Point(93, 154);
            this.runFile.Name = "runFile";
            this.runFile.Size = new System.Drawing.Size(75, 23);
            this.runFile.TabIndex = 7;
            this.runFile.Text = "Run file";
            this.runFile.UseVisualStyleBackColor = true;
            this.runFile.Click += new System.EventHandler(this.runFile_Click);
            // 
            // dictionary
            // 
            this.dictionary.Location = new System.Drawing.Point(174, 154);
            this.dictionary.Name = "dictionary";
            this.dictionary.Size = new System.Drawing.Size(75, 23);
            this.dictionary.TabIndex = 8;
            this.dictionary.Text = "Dictionary";
            this.dictionary.UseVisualStyleBackColor = true;
            this.dictionary.Click += new System.EventHandler(this.dictionary_Click);
            // 
            // view
            // 
            this.view.Enabled = false;
            this.view.Location = new System.Drawing.Point(255, 154);
            this.view.Name = "view";
            this.view.Size = new System.Drawing.Size(75, 23);
            this.view.TabIndex = 9;
            this.view.Text = "View";
            this.view.UseVisualStyleBackColor = true;
            this.view.Click += new System.EventHandler(this.view_Click);
            // 
            // close
            // 
            this.close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.close.Location = new System.Drawing.Point(673, 154);
            this.close.Name = "close";
            this.close.Size = new System.Drawing.Size(75, 23);
            this.close.TabIndex = 10;
            this.close.Text = "Close";
            this.close.UseVisualStyleBackColor = true;
            this.close.Click += new System.EventHandler(this.close_Click);
            // 
            // result
            // 
            this.result.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.result.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.result.Location = new System.Drawing.Point(12, 186);
            this.result.Multiline = true;
            this.result.Name = "result";
            this.result.ReadOnly = true;
            this.result.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.result.Size = new System.Drawing.Size(736, 322);
            this.result.TabIndex = 11;
            this.result.WordWrap = false;
            // 
            // AdHoc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.close;
            this.ClientSize = new System.Drawing.Size(760, 520);
            this.Controls.Add(this.result);
            this.Controls.Add(this.close);
            this.Controls.Add(this.view);
            this.Controls.Add(this.dictionary);
            this.Controls.Add(this.runFile);
            this.Controls.Add(this.run);
            this.Controls.Add(this.query);
            this.Controls.Add(this.external);
            this.Controls.Add(this.showNull);
            this.Controls.Add(this.database);
            this.Controls.Add(this.databaseLabel);
            this.Controls.Add(this.server);
            this.Controls.Add(this.serverLabel);
            this.Controls.Add(this.engine);
            this.Controls.Add(this.engineLabel);
            this.Name = "AdHoc";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public AdHoc(String table, String systemName)
        {
            // Must come first, because every line below writes to controls that it creates.
            InitializeComponent();
            this.Text = systemName + " Ad Hoc Query";
            query.Text = "select * from " + table;
            // Available and AvailableServersWithNos share indexes, so only engines flagged
            // available get listed. Selecting the current engine can raise
            // engine_SelectedIndexChanged, which fills the server box.
            for (int i = 0; i < SqlServer.AvailableServersWithNos.Length; i++)
                if (SqlServer.Available[i]) engine.Items.Add(SqlServer.AvailableServersWithNos[i]);
            engine.SelectedItem = SqlServer.AvailableServersWithNos[SqlServer.ServerNo];
            database.Text = SqlServer.Database;
            showNull.Checked = QueryControl.ShowNull;
        }

        private void engine_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Entries read "2=MySQL": the number before '=' is the server number.
            SqlServer.ServerNo = Int32.Parse(engine.Text.Split('=')[0]);
            // Loads the server name stored for the newly chosen engine. runQuery writes the box
            // back to SqlServer.Server before each run.
            server.Text = SqlServer.Server;
        }

        private void run_Click(object sender, EventArgs e)
        {
            runQuery(delegate
            {
                // The External box decides which QueryControl method runs the typed text.
                if (external.Checked) { qc.extQuery(query.Text); }
                else { qc.execQuery(query.Text); }
            });
        }

        private void runFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog open = new OpenFileDialog();
            open.InitialDirectory = Settings.Default.adHocDir;
            // Cancelling leaves the saved folder, the report and the View button as they were.
            if (open.ShowDialog() != DialogResult.OK) { return; }
            // remember the folder for the next file
            Settings.Default.adHocDir = Path.GetDirectoryName(open.FileName);
            // The folder is saved before the query runs, so it is kept even when the query throws.
            Settings.Default.Save();
            runQuery(delegate
            {
                if (external.Checked) { qc.extQueryFile(open.FileName); }
                else { qc.execQueryFile(open.FileName); }
            });
        }

        private void dictionary_Click(object sender, EventArgs e)
        {
            // Takes the dictionary SQL of the engine currently selected and ignores the External
            // box.
            runQuery(delegate { qc.execQuery(SqlServer.Dictionary); });
        }

        /// <summary>
        /// Applies the server, database and null choices, runs the query behind the Busy form, then
        /// shows the report's first lines.
        /// </summary>
        private void runQuery(MethodInvoker exec)
        {
            // These must be written before exec, because the query code reads them from this
            // shared state and not from the form.
            SqlServer.Server = server.Text;
            SqlServer.Database = database.Text;
            QueryControl.ShowNull = showNull.Checked;

            Busy busy = new Busy();
            busy.Show();
            // Lets the Busy form paint before exec blocks the UI thread.
            Application.DoEvents();
            // If exec throws, finally still closes Busy, and the exception skips the two lines
            // below, so the result box and View keep their previous state.
            try { exec(); }
            finally { busy.Close(); }

            result.Lines = qc.output;
            view.Enabled = true;
        }

        private void view_Click(object sender, EventArgs e)
        {
            qc.displayOutput();
        }

        private void close_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
