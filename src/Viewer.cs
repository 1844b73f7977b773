/*
 * Shows a text report in a read-only-style window and lets the user open it in another program or
 * print it. The view overloads chain into each other: the two-file form enables Excel, the
 * one-file form enables Word and reads the lines, and the array form keeps them in rep and fills
 * the text box. The Excel and Word buttons share one Process, and each ends the previous display
 * before starting the next. Printing lays rep out page by page and repeats the first headerLines
 * lines at the top of each continuation page. Main in this file sets the engine and database file
 * before running the first form.
 */
namespace TorviFen
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.IO;
    using System.Drawing.Printing;
    using System.Drawing;

    public class Viewer : Form
    {
        private System.ComponentModel.IContainer components;
        private TextBox rView;
        private Button excel;
        private Button word;
        private Button close;
        private Button print;
        private Label msg;

        private String txtFile;
        private String csvFile;
        /// <summary>
        /// Number of leading report lines treated as column headings and repeated on every printed
        /// page after the first; it defaults to 0.
        /// </summary>
        private Int32 headerLines;

        private String systemName = "";

        private String LF = Environment.NewLine;

        private bool dispProcStarted = false;
        /// <summary>
        /// One Process object is reused for each display, so a new click can end the program
        /// started by the last click.
        /// </summary>
        private Process dispProc = new Process();

        private bool landscape = false;

        private String[] rep;
        /// <summary>
        /// Index of the next rep line to print; it carries state from one PrintPage call to the
        /// next and is reset before each print.
        /// </summary>
        private int linesPrinted;
        private float paperWidth;
        private float paperHeight;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.rView = new System.Windows.Forms.TextBox();
            this.excel = new System.Windows.Forms.Button();
            this.word = new System.Windows.Forms.Button();
            this.close = new System.Windows.Forms.Button();
            this.print = new System.Windows.Forms.Button();
            this.msg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // rView
            // 
            this.rView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rView.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rView.Location = new System.Drawing.Point(12, 12);
            this.rView.Multiline = true;
            this.rView.Name = "rView";
            this.rView.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.rView.Size = new System.Drawing.Size(563, 262);
            this.rView.TabIndex = 0;
            this.rView.WordWrap = false;
            this.rView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.rView_KeyDown);
            // 
            // excel
            // 
            this.excel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.excel.Enabled = false;
            this.excel.Location = new System.Drawing.Point(12, 291);
            this.excel.Name = "excel";
            this.excel.Size = new System.Drawing.Size(46, 23);
            this.excel.TabIndex = 1;
            this.excel.Text = "Excel";
            this.excel.UseVisualStyleBackColor = true;
            this.excel.Click += new System.EventHandler(this.excel_Click);
            // 
            // word
            // 
            this.word.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.word.Enabled = false;
            this.word.Location = new System.Drawing.Point(74, 291);
            this.word.Name = "word";
            this.word.Size = new System.Drawing.Size(41, 23);
            this.word.TabIndex = 2;
            this.word.Text = "Word";
            this.word.UseVisualStyleBackColor = true;
            this.word.Click += new System.EventHandler(this.word_Click);
            // 
            // close
            // 
            this.close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.close.Location = new System.Drawing.Point(523, 291);
            this.close.Name = "close";
            this.close.Size = new System.Drawing.Size(52, 23);
            this.close.TabIndex = 3;
            this.close.Text = "Close";
            this.close.UseVisualStyleBackColor = true;
            this.close.Click += new System.EventHandler(this.close_Click);
            // 
            // print
            // 
            this.print.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.print.Location = new System.Drawing.Point(135, 291);
            this.print.Name = "print";
            this.print.Size = new System.Drawing.Size(44, 23);
            this.print.TabIndex = 4;
            this.print.Text = "Print";
            this.print.UseVisualStyleBackColor = true;
            this.print.Click += new System.EventHandler(this.print_Click);
            // 
            // msg
            // 
            this.msg.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.msg.AutoSize = true;
            this.msg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.msg.Location = new System.Drawing.Point(226, 296);
            this.msg.Name = "msg";
            this.msg.Size = new System.Drawing.Size(0, 13);
            this.msg.TabIndex = 5;
            // 
            // Viewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.close;
            this.ClientSize = new System.Drawing.Size(587, 326);
            this.Controls.Add(this.msg);
            this.Controls.Add(this.print);
            this.Controls.Add(this.close);
            this.Controls.Add(this.word);
            this.Controls.Add(this.excel);
            this.Controls.Add(this.rView);
            this.Name = "Viewer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Report Viewer";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        public Viewer()
        {
            InitializeComponent();
            // The size is taken after InitializeComponent, so it overrides the designer size; a
            // 1920×1040 working area gives a 1728×936 window.
            this.Size = new System.Drawing.Size(SystemInformation.WorkingArea.Width * 90 / 100,
                                                SystemInformation.WorkingArea.Height * 90 / 100);
        }

        public void view(String txtFile, String csvFile)
        {
            this.csvFile = csvFile;
            excel.Enabled = true;
            view(txtFile);
        }

        public void view(String txtFile)
        {
            this.txtFile = txtFile;
            word.Enabled = true;
            Stack<String> st = new Stack<String>();
            String ln;
            StreamReader sr = new StreamReader(txtFile);
            while ((ln = sr.ReadLine()) != null) { st.Push(ln); }
            sr.Close();
            String[] rep = new String[st.Count];
            // load base zero array from last to first
            for (int i = st.Count - 1; i >= 0; i--)
                rep[i] = st.Pop();
            view(rep);
        }

        public void view(String[] rep)
        {
            // Kept for printing, which reads rep directly rather than the text box, so edits made
            // in the box are not printed.
            this.rep = rep;
            // Each line needs Environment.NewLine for the multiline TextBox to break it. The text is
            // built first and set once: setting it line by line takes minutes on a long report.
            var text = new System.Text.StringBuilder();
            foreach (String r in rep) { text.Append(r + LF); }
            rView.Text = text.ToString();
            rView.Focus();
            rView.SelectionStart = 0;
            rView.SelectionLength = 0;
        }

        public int HeaderLinesCount
        {get {return headerLines;} set {headerLines = value;}}

        public String SystemName
        { get { return systemName; } set { systemName = value; } }

       public bool Landscape
        { get { return landscape; } set { landscape = value; } }

        private void close_Click(object sender, EventArgs e)
        {
            // The display program is ended before the form is disposed, so no viewer is left open
            // on the temporary file.
            if (dispProcStarted && !dispProc.HasExited) { dispProc.Kill(); }
            this.Dispose();
        }

        private void excel_Click(object sender, EventArgs e)
        {
            // required to ensure Excel closed before opening (required for XLS)
            if (dispProcStarted && ! dispProc.HasExited) { dispProc.Kill(); }
            // csvFile is set only by the two-file view, and Excel is enabled only there.
            dispProc.StartInfo.FileName = csvFile;
            // On .NET Framework, Start shell-executes by default, so the file opens in its
            // associated application. Start is false when the file went to a running instance.
            dispProcStarted = startDisplay();
        }
        private void word_Click(object sender, EventArgs e)
        {
            if (dispProcStarted && ! dispProc.HasExited) { dispProc.Kill(); }
            dispProc.StartInfo.FileName = txtFile;
            dispProcStarted = startDisplay();
        }

        /// <summary>
        /// Mono on Linux does not hand a document on to its opener, so there the file goes to
        /// xdg-open, with its path as the file system has it.
        /// </summary>
        private bool startDisplay()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The path goes in as a quoted argument and xdg-open becomes the program; the next
                // Excel or Word click resets FileName, so this change does not carry over.
                dispProc.StartInfo.Arguments = "\"" + Path.GetFullPath(dispProc.StartInfo.FileName) + "\"";
                dispProc.StartInfo.FileName = "xdg-open";
            }
            return dispProc.Start();
        }

        private void print_Click(object sender, EventArgs e)
        {
            PrintDocument document = new PrintDocument();
            document.PrintPage += new PrintPageEventHandler(pd_PrintPage);
            document.OriginAtMargins = true;
            document.DefaultPageSettings.Landscape = landscape;

            // PrintDocument margins are in hundredths of an inch, so each margin is half an inch.
            Margins margins = new Margins(50, 50, 50, 50);
            // define these margins in code as there is a default printer problem when there is no default printer defined
            document.DefaultPageSettings.Margins = margins;

            PrintDialog printDialog = new PrintDialog();
            printDialog.Document = document;

            // Reset before the dialog so every print starts at the first report line.
            linesPrinted = 0;
            DialogResult result = printDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                document.Print();
            }
        }

        void pd_PrintPage(object sender, PrintPageEventArgs ev)
        {
            // Assumed true and cleared at the end once every line is printed; the print system
            // calls this method again for each page while it stays true.
            ev.HasMorePages = true;
            Graphics g = ev.Graphics;

            // output area 96% in case print on the limit
            paperWidth = ev.MarginBounds.Width / 100f * 96;
            // OriginAtMargins puts (0,0) at the top-left margin corner; the date line is then
            // placed one line height above paperHeight plus 50.
            paperHeight = ev.MarginBounds.Height / 100f * 96;
            Font f = new Font("Courier new", 9,FontStyle.Regular);
            Font fd = new Font("Courier new", 8,FontStyle.Italic);

            // get lineheight
            float lineHeight = f.GetHeight();
            // get height of the date area
            float datey =  paperHeight + 50 - lineHeight;

            // Lines per page; if MarginBounds.Height is 1000 and lineHeight is 15, paperHeight is
            // 960 and pageheight is 64.
            Double pageheight = paperHeight / lineHeight;

            Brush b = new SolidBrush(Color.Black);
            // print date at the bottom
            g.DrawString(String.Format(systemName + " Date printed:{0:dd/MM/yy}", DateTime.Now), fd, b, 0, datey);

            // loop lines until end of page
            // process even multi page reports

            float ypos = 0;
            // Starts at 1, so the break below comes after pageheight lines. With pageheight 64,
            // page one holds 64 lines, and a continuation page with 2 header lines holds those 2
            // plus 62 report lines.
            Int32 linesInPage = 1;

            // linesPrinted is above zero only after the first page, so the headings are not
            // printed twice on page one.
            if (linesPrinted > 0)
            {
                // Print Header on continuation pages
                for (int i = 0; i < headerLines; i++)
                {
                    g.DrawString(rep[i], f, b, 0, ypos);
                    ypos += lineHeight;
                    linesInPage++;
                }
            }
            // print the report (linesprinted changes in case of a page break)
            for (int i = linesPrinted; i < rep.Length; i++)
            {
                g.DrawString(rep[i], f, b, 0, ypos);
                ypos += lineHeight;
                linesPrinted++;
                // decide when to break
                if (++linesInPage > pageheight) { break; } 
            }

            // detect overprinting or under printing
            if (linesPrinted >= rep.Length)
            { ev.HasMorePages = false; }
            // Fonts and brush are created fresh for each page and released here.
            f.Dispose(); fd.Dispose(); b.Dispose();
        }

        private void rView_KeyDown(object sender, KeyEventArgs e)
        {
            // F12 shows the current header line count in the status label.
            if (e.KeyCode == Keys.F12) { msg.Text = "Header lines="+headerLines.ToString(); }
        }
    }
    /// <summary>
    /// Selects SQL Compact and a database name, sets the database file (a first command-line
    /// argument replaces the built-in path), and then runs the AdHoc form until it closes.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.SetCompatibleTextRenderingDefault(false);
            SqlServer.ServerNo = 0;
            SqlServer.Database="GTCBB2";
            SqlServer.CeConnString = @"Data Source=C:\Users\jsmith\System\C#\application\GTCBB Ver2\GTCBB\bin\Debug\Resources\GTCBB2.sdf";
            // The database file may be given as the first argument.
            if (args.Length > 0) SqlServer.CeConnString = "Data Source=" + args[0];
            // The shared SqlServer settings must be set before this call, because the forms read
            // them as they work.
            Application.Run(new AdHoc("RoomCodes", "ALDENOR"));

        }
    }
}
