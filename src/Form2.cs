/*
 * Drives a shift-handover reconciliation window: a product grid turns stock, inbound and remaining
 * counts into sold quantities and amounts, a second grid from Class1 holds expense lines, and a
 * chain of amount boxes derives a cash figure. The constructor builds the controls, seeds default
 * products, then overlays stock and price from the newest saved CSV. Cell edits run
 * CalculateSoldColumn then CalculateSettlementAmount, which rebuilds the "合计" row carrying the
 * total in its seventh cell. Saving writes a 15-field CSV named by the tabulation time and uploads
 * it to OSS; picking a saved name reads it back into grids, combo boxes and text boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Diagnostics;
using Aliyun.OSS; // 引入阿里云OSS库
using AccountReconciliationApp1;
using System.Data;
using Microsoft.VisualBasic;
using System.Linq;
using System.Threading.Tasks;

namespace AccountReconciliationApp
{
    public partial class Form2 : Form
    {
        
        /// <summary>
        /// Public amount boxes placed in the right-hand column by InitializeAmountTextBoxes;
        /// CalculateButton_Click reads them and writes the derived ones (3, 5, 6, 7, 9, 12, 11)
        /// back as text, so their Text has to stay parseable as a decimal, optionally ending in 元.
        /// </summary>
        public TextBox amountTextBox1;
        public TextBox amountTextBox2;
        public TextBox amountTextBox3;
        public TextBox amountTextBox5;
        public TextBox amountTextBox6;
        public TextBox amountTextBox7;
        public TextBox amountTextBox8;
        public TextBox amountTextBox9;
        public TextBox amountTextBox10;
        public TextBox amountTextBox11;
        public TextBox amountTextBox12;
        /// <summary>
        /// Free text saved as the textBox20数据 column on the first CSV data row only;
        /// CalculateButton_Click also parses it as a decimal subtracted last, so non-numeric text
        /// shows a format message there and counts as 0.
        /// </summary>
        public TextBox consumptionTextBox;  //消费

        /// <summary>
        /// Raised at the start of SavedTablesComboBox_SelectedIndexChanged, after the file loader
        /// has run but before amountTextBox4 is refreshed from the selected file.
        /// </summary>
        public event EventHandler SavedTablesComboBoxSelectedIndexChanged;
        /// <summary>
        /// Raised at the end of CalculateSettlementAmount, after totalSettlementAmount, totalLabel
        /// and the 合计 row have been updated.
        /// </summary>
        public event EventHandler TotalSettlementAmountUpdated;
        public ComboBox SavedTablesComboBox { get; set; }

        /// <summary>
        /// Password handed to the constructor and compared with the dialog entry in
        /// ReconciliationButton_Click; the parameterless constructor leaves it null.
        /// DeleteButton_Click does not use it and reads passwordFilePath instead.
        /// </summary>
        private string password;
        private string passwordHint;

        private Button dataEntryButton;
        private Button reconciliationButton;
        private Panel dataEntryPanel;
        private Panel reconciliationPanel;
        private Panel topButtonPanel;
        private DataGridView dataGridView;
        private DateTimePicker tabulationDateTimePicker;
        private Label shiftLabel;
        private ComboBox shiftComboBox;
        private Label cashierLabel;
        private ComboBox cashierComboBox;
        private Label pettyCashLabel;
        private ComboBox pettyCashComboBox;

        /// <summary>
        /// Relative path, so it resolves against the process's current directory rather than
        /// Application.StartupPath; DeleteButton_Click treats the whole file content as the
        /// expected password.
        /// </summary>
        private string passwordFilePath = "password.txt";
        private bool isTotalRowAdded = false;
        private ContextMenuStrip contextMenuStrip;
        private ComboBox savedTablesComboBox;
        private Button saveButton;
        private Button addProductButton;
        private Button deleteButton;

        private int additionalMargin = 20;
        private int smallMargin = 5;
        private Label totalLabel;
        private TableLayoutPanel tableLayoutPanel;
        /// <summary>
        /// This const named Margin hides the inherited Control.Margin property inside the class, so
        /// Margin here is the integer 10 used as the left offset of the date pickers.
        /// </summary>
        private const int Margin = 10;
        /// <summary>
        /// Used both as the product grid's width and as the upper bound for totalLabel's width in
        /// DataGridView_SizeChanged; the seven columns set in InitializeDataGridView add up to 732
        /// pixels.
        /// </summary>
        private const int MaxTotalRowWidth = 793;
        /// <summary>
        /// Receives the grid created by Class1.CreateNewPanelWithTextBoxAndDataGridView at the end
        /// of InitializeAmountTextBoxes.
        /// </summary>
        DataGridView newDataGridView;

        /// <summary>
        /// Ends with a separator and is combined with file names for save, load, delete and OSS
        /// sync; FillStockColumnFromLatestFile builds the same path itself, so changing
        /// DataSavePath does not change which folder that method reads.
        /// </summary>
        private string dataSavePath = Application.StartupPath + "\\SavedData\\";
        public string DataSavePath
        {
            get { return dataSavePath; }
            set { dataSavePath = value; }
        }

        // 初始化 totalSettlementAmount
        private decimal totalSettlementAmount = 0;
        /// <summary>
        /// Read-only view of the total last computed by CalculateSettlementAmount;
        /// ResetFormToInitialState sets it back to 0. GetSettlementAmountFromTotalRow instead
        /// re-reads the 合计 row from the grid.
        /// </summary>
        public decimal TotalSettlementAmount
        {
            get { return totalSettlementAmount; }
        }

        private TextBox amountTextBox4;
        private Button calculateButton;
        private Button updateDataButton;
        /// <summary>
        /// Ticks every 1000 ms on the UI thread and sets endDateTimePicker to the current time, so
        /// the query's end bound keeps following the clock.
        /// </summary>
        private Timer updateTimer;
        /// <summary>
        /// Relative path; each non-empty line becomes one cashier choice in UpdateCashierComboBox.
        /// </summary>
        private const string cashierFileName = "收银员.txt";
        private DateTimePicker startDateTimePicker;
        private DateTimePicker endDateTimePicker;

        // 阿里云OSS配置信息（密钥写在 App.config 里）
        private static readonly string accessKeyId = System.Configuration.ConfigurationManager.AppSettings["OssAccessKeyId"];
        /// <summary>
        /// Both keys are static readonly and read from appSettings once, when the type is first
        /// used; a missing key yields null, which is passed on to the OssClient constructor as it
        /// is.
        /// </summary>
        private static readonly string accessKeySecret = System.Configuration.ConfigurationManager.AppSettings["OssAccessKeySecret"];
        private const string endpoint = "oss-cn-chengdu.aliyuncs.com";
        private const string bucketName = "example-bucket";
        /// <summary>
        /// Created once per form by InitializeOssClient and shared by SaveButton_Click for single
        /// uploads and UpdateDataButton_Click for listing, uploads and downloads.
        /// </summary>
        private OssClient ossClient;

        /// <summary>
        /// Container created in InitializeComponent and disposed in Dispose(bool).
        /// </summary>
        private System.ComponentModel.IContainer components = null;               

        /// <summary>
        /// Delegates with a null password and hint, so ReconciliationButton_Click then compares the
        /// entered text against null.
        /// </summary>
        public Form2() : this(null, null) // 面板、按钮都在带密码的构造函数里创建
        {
        }

        /// <summary>
        /// Builds the whole UI in code, and the order matters: addProductButton must exist before
        /// InitializeAmountTextBoxes because InitializeTopInfo positions the saved-tables box from
        /// its Right edge, and the grid must exist before FillStockColumnFromLatestFile runs.
        /// </summary>
        public Form2(string password, string passwordHint)
        {
            this.password = password;
            this.passwordHint = passwordHint;

            // The window opens maximised, which the fixed pixel positions further right on
            // dataEntryPanel rely on to be visible.
            this.WindowState = FormWindowState.Maximized;

            // Runs before the other setup so components exists; its default size and "Form2" title
            // are applied first and the title is replaced by the Text assignment that follows.
            InitializeComponent();
            // Creates the OSS client with the endpoint and keys configured above; nothing is sent
            // to the service until a save or sync.
            InitializeOssClient();
            // Loaded from a relative path, so TB.ico has to be present in the current directory
            // for the constructor to complete.
            this.Icon = new Icon("TB.ico");
            this.Text = "交班对账";

            savedTablesComboBox = new ComboBox();

            savedTablesComboBox.SelectedIndexChanged += SavedTablesComboBox_SelectedIndexChanged;

            // Two rows: the first takes all remaining height for dataEntryPanel, the second is
            // fixed at 30 pixels and holds totalLabel; the second column is sized at 0 percent, so
            // only column 0 shows content.
            tableLayoutPanel = new TableLayoutPanel();
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.RowCount = 2;
            tableLayoutPanel.ColumnCount = 2;

            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));

            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 0f));

            this.Controls.Add(tableLayoutPanel);

            // Docked at the top and holding only reconciliationButton, which is docked to its
            // right side.
            topButtonPanel = new Panel();
            topButtonPanel.Dock = DockStyle.Top;
            topButtonPanel.Height = 30;
            this.Controls.Add(topButtonPanel);

            // Main surface: the date pickers, buttons, product grid, amount boxes and the Class1
            // panel are all added here, and several methods locate txtRemark and the Class1 grid
            // by searching this panel's Controls.
            dataEntryPanel = new Panel();
            dataEntryPanel.Dock = DockStyle.Fill;
            dataEntryPanel.BackColor = Color.FromArgb(255, 192, 203); // 设置背景颜色为粉色

            tableLayoutPanel.Controls.Add(dataEntryPanel, 0, 0);

            // Its Right edge (195 + 80 = 275) positions the saved-tables combo box created in
            // InitializeTopInfo, at x = 280.
            addProductButton = new Button();
            addProductButton.Text = "新增商品";
            addProductButton.Width = 80;
            addProductButton.Height = 20;
            addProductButton.Click += AddProductButton_Click;
            addProductButton.Location = new Point(195, 2);
            dataEntryPanel.Controls.Add(addProductButton);

            // 新增“消费 ”字段
            Label consumptionLabel = new Label();
            // Caption above consumptionTextBox, which InitializeAmountTextBoxes places at (800,
            // 128).
            consumptionLabel.Text = "消费：";
            consumptionLabel.Location = new Point(795, 108);
            consumptionLabel.Size = new Size(350, 20); // 调整宽度以确保文字完全显示
            consumptionLabel.Font = new Font("宋体", 12, FontStyle.Regular);
            dataEntryPanel.Controls.Add(consumptionLabel);

            // 新增“备注 ”字段
            Label remarkLabel = new Label();
            // Caption above txtRemark at (800, 85), which is created near the end of
            // InitializeAmountTextBoxes.
            remarkLabel.Text = "备注：";
            remarkLabel.Location = new Point(795, 63);
            remarkLabel.Size = new Size(350, 20); // 调整宽度以确保文字完全显示
            remarkLabel.Font = new Font("宋体", 12, FontStyle.Regular);
            dataEntryPanel.Controls.Add(remarkLabel);

            // Creates, in this order, the amount boxes, the top controls, the product grid with
            // its default rows, the cover panel, the remark box and the Class1 panel.
            InitializeAmountTextBoxes();

            // Copies the remaining count and price of each product from the newest saved CSV into
            // Column1 (stock) and Column5 of the default rows, so the previous file's remaining
            // count becomes the opening stock.
            FillStockColumnFromLatestFile();

            // Runs last, after LoadSavedProducts may have filled cashierComboBox from a saved CSV,
            // so the cashier list ends up coming from the text file.
            UpdateCashierComboBox();
        }
        /// <summary>
        /// Rebuilds cashierComboBox from cashierFileName, one item per non-empty line; blank lines
        /// are skipped, duplicate lines are kept, and a missing file leaves the list empty without
        /// any message.
        /// </summary>
        private void UpdateCashierComboBox()
        {
            cashierComboBox.Items.Clear();
            if (File.Exists(cashierFileName))
            {
                try
                {
                    string[] lines = File.ReadAllLines(cashierFileName);
                    foreach (string line in lines)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            cashierComboBox.Items.Add(line);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("读取收银员文件时出错：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        // 从最新文件中获取库存列的方法
        private void FillStockColumnFromLatestFile()
        {
            // 文件保存路径
            string folderPath = Application.StartupPath + "\\SavedData\\";
            // Reads the most recently written CSV in SavedData and, for each product line, writes
            // its fourth field into Column1 and its sixth into Column5 of the row with the same
            // name, appending a new row when no name matches. For a saved line
            // "X,20,10,8,22,6元,132元,…" the row X gets stock 8 and price 6元. Only runs when the
            // folder already existed; a freshly created folder has nothing to read.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            else
            {
                // Non-recursive search for *.csv directly in the folder; an empty result leaves
                // the grid as seeded.
                string[] csvFiles = Directory.GetFiles(folderPath, "*.csv");

                if (csvFiles.Length == 0)
                {
                    return; // 没有该路径文件
                }
                else
                {
                    // 找到最新的文件，通过按文件的最后写入时间降序排序，然后取第一个元素。根据文件的完整路径返回一个 FileInfo 对象。
                    string latestFile = csvFiles.OrderByDescending(f => new FileInfo(f).LastWriteTime).First();

                    // The column check sits inside the try, so a read error or a missing column
                    // aborts before any row changes; an error part-way through the loop keeps the
                    // rows already updated.
                    try
                    {
                        // 读取该路径下的文件内容
                        string[] lines = File.ReadAllLines(latestFile, Encoding.UTF8);
                        // The first line is the header written by SaveMultipleDataGridViewsToFile
                        // and is skipped.
                        bool isHeader = true;

                        // 检查 DataGridView 的列数量
                        if (!dataGridView.Columns.Contains("Column0") || !dataGridView.Columns.Contains("Column1") ||
                            !dataGridView.Columns.Contains("Column3") || !dataGridView.Columns.Contains("Column5"))
                        {
                            MessageBox.Show("DataGridView 中缺少必要的列，请检查。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        foreach (var line in lines)
                        {
                            if (isHeader)
                            {
                                isHeader = false;
                                continue;
                            }

                            string[] parts = line.Split(',');
                            if (parts.Length == 0)
                            {
                                continue;
                            }
                            // 合计行不保存利用continue方法
                            if (parts[0].Trim() == "合计")
                            {                                
                                // The saved total row is skipped so it does not become a product
                                // row; CalculateSettlementAmount rebuilds the total later.
                                continue;
                            }

                            // Lines with fewer than six fields, including blank lines, carry no
                            // price and are skipped.
                            if (parts.Length < 6)
                            {
                                continue;
                            }

                            // Trim('"') strips the quotes that the save adds around values
                            // containing a comma.
                            string productName = parts[0].Trim('"');
                            string stockValue = parts[3].Trim('"');
                            string price = parts[5].Trim('"');

                            // Matching is an exact string comparison against Column0; the first
                            // matching row wins and later rows with the same name are not touched.
                            bool rowFound = false;
                            // 更新现有行
                            foreach (DataGridViewRow row in dataGridView.Rows)
                            {
                                // 利用空检测进行去除
                                if (row.Cells["Column0"].Value?.ToString() == productName)
                                {
                                    rowFound = true;
                                    row.Cells["Column1"].Value = stockValue;
                                    row.Cells["Column5"].Value = price;
                                    break;
                                }
                            }

                            // 从最新文件读取上次单价和库存信息回显至datagridview 
                            if (!rowFound)
                            {
                                // 为 DataGridView 添加新行
                                int newRowIndex = dataGridView.Rows.Add();
                                // 将产品名称添加至第一列
                                dataGridView.Rows[newRowIndex].Cells["Column0"].Value = productName;
                                // 将库存添加至第二列
                                dataGridView.Rows[newRowIndex].Cells["Column1"].Value = stockValue;
                                // 将单价添加至第六列
                                dataGridView.Rows[newRowIndex].Cells["Column5"].Value = price;

                                // 产品名称列赋值
                                dataGridView.Rows[newRowIndex].Cells[0].Style.Font = new Font("宋体", 12, FontStyle.Bold);
                                // Rows appended here get the same bold, centred, read-only name
                                // and price cells as the default rows; Column6 is read-only
                                // because CalculateSettlementAmount writes it.
                                dataGridView.Rows[newRowIndex].Cells[0].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView.Rows[newRowIndex].Cells[0].ReadOnly = true;

                                // 单价列赋值
                                dataGridView.Rows[newRowIndex].Cells["Column5"].Style.Font = new Font("宋体", 12, FontStyle.Bold);
                                dataGridView.Rows[newRowIndex].Cells["Column5"].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView.Rows[newRowIndex].Cells["Column5"].ReadOnly = true;

                                // 结算金额列赋值【将当前行的第七列设置为只读模式】
                                dataGridView.Rows[newRowIndex].Cells["Column6"].ReadOnly = true;                            
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("读取文件时出现错误: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }           
        }
        /// <summary>
        /// Creates twelve amount boxes and the consumption box at fixed pixel positions on
        /// dataEntryPanel, then the rest of the form: top controls, product grid, total label,
        /// context menu, cover panel, remark box and the Class1 panel. Later steps depend on
        /// earlier ones, e.g. InitializeDataGridView needs dataGridView and LoadSavedProducts needs
        /// the combo boxes built by InitializeTopInfo.
        /// </summary>
        private void InitializeAmountTextBoxes()
        {
            // Boxes 1 to 10 sit in two columns at x = 1050 and x = 1180, in rows every 50 pixels
            // from y = 142 to y = 342; boxes 11 and 12 have their own positions below.
            amountTextBox1 = new TextBox();
            amountTextBox1.Location = new Point(1050, 142);
            amountTextBox1.Size = new Size(80, 20);
            amountTextBox1.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox1);
            amountTextBox1.BringToFront();

            amountTextBox2 = new TextBox();
            amountTextBox2.Location = new Point(1180, 142);
            amountTextBox2.Size = new Size(80, 20);
            amountTextBox2.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox2);
            amountTextBox2.BringToFront();

            amountTextBox3 = new TextBox();
            amountTextBox3.Location = new Point(1050, 192);
            amountTextBox3.Size = new Size(80, 20);
            amountTextBox3.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox3);
            amountTextBox3.BringToFront();

            amountTextBox4 = new TextBox();
            amountTextBox4.Location = new Point(1180, 192);
            amountTextBox4.Size = new Size(80, 20);
            amountTextBox4.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox4);
            amountTextBox4.BringToFront();

            amountTextBox5 = new TextBox();
            amountTextBox5.Location = new Point(1050, 242);
            amountTextBox5.Size = new Size(80, 20);
            amountTextBox5.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox5);
            amountTextBox5.BringToFront();

            amountTextBox6 = new TextBox();
            amountTextBox6.Location = new Point(1180, 242);
            amountTextBox6.Size = new Size(80, 20);
            amountTextBox6.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox6);
            amountTextBox6.BringToFront();

            amountTextBox7 = new TextBox();
            amountTextBox7.Location = new Point(1050, 292);
            amountTextBox7.Size = new Size(80, 20);
            amountTextBox7.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox7);
            amountTextBox7.BringToFront();

            amountTextBox8 = new TextBox();
            amountTextBox8.Location = new Point(1180, 292);
            amountTextBox8.Size = new Size(80, 20);
            amountTextBox8.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox8);
            amountTextBox8.BringToFront();

            amountTextBox9 = new TextBox();
            amountTextBox9.Location = new Point(1050, 342);
            amountTextBox9.Size = new Size(80, 20);
            amountTextBox9.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox9);
            amountTextBox9.BringToFront();

            amountTextBox10 = new TextBox();
            amountTextBox10.Location = new Point(1180, 342);
            amountTextBox10.Size = new Size(80, 20);
            amountTextBox10.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox10);
            amountTextBox10.BringToFront();

            // Box 11 receives the last result of CalculateButton_Click (box 12 minus consumption)
            // and sits centred under the two columns at x = 1125.
            amountTextBox11 = new TextBox();
            amountTextBox11.Location = new Point(1125, 402);
            amountTextBox11.Size = new Size(80, 20);
            amountTextBox11.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox11);
            amountTextBox11.BringToFront();

            // Box 12 holds box 9 minus box 10 and feeds the final subtraction into box 11.
            amountTextBox12 = new TextBox();
            amountTextBox12.Location = new Point(1050, 382);
            amountTextBox12.Size = new Size(80, 20);
            amountTextBox12.Text = "";
            dataEntryPanel.Controls.Add(amountTextBox12);
            amountTextBox12.BringToFront();

            consumptionTextBox = new TextBox(); // 新增文本框
            consumptionTextBox.Location = new Point(800, 128); // 设置位置
            consumptionTextBox.Size = new Size(242, 20); // 设置大小
            // Multiline allows free text; the save wraps the value in quotes when it contains a
            // comma.
            consumptionTextBox.Multiline = true;
            dataEntryPanel.Controls.Add(consumptionTextBox);


            // 初始化顶部信息布局
            InitializeTopInfo(dataEntryPanel);

            // 初始化 DataGridView
            dataGridView = new DataGridView();
            // Placed 68 pixels down so it starts below the date pickers and buttons at y = 40.
            dataGridView.Location = new Point(0, 68);
            dataGridView.Height = dataEntryPanel.Height + 1000;
            // Size replaces the Height set just before, leaving the grid 793 by 590 pixels.
            dataGridView.Size = new Size(MaxTotalRowWidth, 590);
            // The size is fixed before SizeChanged is attached below, because
            // DataGridView_SizeChanged writes to totalLabel, which is only created afterwards.
            dataEntryPanel.Controls.Add(dataGridView);

            // 将 SizeChanged 事件处理方法绑定到 DataGridView 控件的 SizeChanged 事件上
            dataGridView.SizeChanged += DataGridView_SizeChanged;

            // 设置 DataGridView 的背景颜色为浅蓝色
            dataGridView.BackgroundColor = Color.LightBlue;

            // 设置 DataGridView 的单元格背景颜色为浅蓝
            dataGridView.DefaultCellStyle.BackColor = Color.FromArgb(187, 255, 255);

            // 设置 DataGridView 的网格线颜色为深青色
            dataGridView.GridColor = Color.FromArgb(0, 108, 118);

            // 初始化合计标签
            totalLabel = new Label();
            // totalLabel mirrors totalSettlementAmount: CalculateSettlementAmount rewrites it as
            // "合计: {total}元" and ResetFormToInitialState sets it back to this text.
            totalLabel.Text = "合计: 0元";
            totalLabel.TextAlign = ContentAlignment.MiddleRight;
            totalLabel.Font = new Font("宋体", 12, FontStyle.Bold);

            // 设置合计标签跨越表格的列
            tableLayoutPanel.SetColumnSpan(totalLabel, 10);

            // 将合计标签添加到表格布局的底部
            tableLayoutPanel.Controls.Add(totalLabel, 0, 1);

            // 初始化右键菜单
            InitializeContextMenuStrip();

            // 绑定 CellMouseDown 事件
            dataGridView.CellMouseDown += DataGridView_CellMouseDown;

            // The only button on topButtonPanel; clicking it asks for the password and uncovers
            // the amount boxes.
            reconciliationButton = new Button();
            reconciliationButton.Text = "对账界面";
            reconciliationButton.Dock = DockStyle.Right;
            reconciliationButton.Width = this.Width / 2;
            reconciliationButton.Click += ReconciliationButton_Click;
            topButtonPanel.Controls.Add(reconciliationButton);

            // Grey panel added to the form itself, not to dataEntryPanel, at (1045, 100) and 400
            // by 592, so after BringToFront it covers the right-hand area with the amount boxes
            // and the calculate button until ReconciliationButton_Click hides it.
            reconciliationPanel = new Panel();
            reconciliationPanel.Size = new Size(400, 592);
            reconciliationPanel.Location = new Point(1045, 100);
            reconciliationPanel.BackColor = System.Drawing.Color.FromArgb(225, 220, 225);
            // Hidden here, but ShowDataEntryPanel below makes it visible again.
            reconciliationPanel.Visible = false;
            this.Controls.Add(reconciliationPanel);
            reconciliationPanel.BringToFront();

            // InitializeDataGridView next replaces DefaultCellStyle.Font with a bold font, so this
            // regular font does not remain.
            dataGridView.DefaultCellStyle.Font = new Font("宋体", 12, FontStyle.Regular);

            // Adds the seven columns and the default product rows with prices; must run before
            // LoadSavedProducts, which writes into those columns by index.
            InitializeDataGridView();
            // Loads the CSV named after the tabulation picker's current value, to the second, if
            // such a file exists; otherwise nothing changes.
            LoadSavedProducts();
            // CellEndEdit drives recalculation; the CellBeginEdit handler is empty.
            dataGridView.CellBeginEdit += DataGridView_CellBeginEdit;
            dataGridView.CellEndEdit += DataGridView_CellEndEdit;
            dataEntryPanel.SizeChanged += DataEntryPanel_SizeChanged;

            // Without a DataError handler the grid shows its own error dialog for values it cannot
            // handle; this handler cancels the failing operation instead.
            dataGridView.DataError += DataGridView_DataError;

            // Shows both panels, so the cover stays over the amount boxes until the password
            // check.
            ShowDataEntryPanel();

            // 顺序交班界面备注文本框位置
            TextBox txtRemark = new TextBox();
            // The name is the lookup key: AddProduct, SaveMultipleDataGridViewsToFile and
            // savedTablesComboBox_SelectedIndexChanged find this box by searching
            // dataEntryPanel.Controls for "txtRemark".
            txtRemark.Name = "txtRemark"; // 设置名称，方便查找
            txtRemark.Location = new Point(800, 85); // 设置位置
            txtRemark.Size = new Size(242, 20); // 设置大小
            txtRemark.Font = new Font("宋体", 9F); // 按需设置字体
            dataEntryPanel.Controls.Add(txtRemark); // 添加到Form2的dataEntryPanel面板中

            // 在Form2中创建新面板和DataGridView的具体逻辑
            if (dataEntryPanel != null)
            {
                // The returned grid is the one that the save, load, reset and calculate code later
                // fetch through Class1.GetDataGridView(dataEntryPanel).
                newDataGridView = Class1.CreateNewPanelWithTextBoxAndDataGridView(dataEntryPanel, this);
            }
            else
            {
                Debug.WriteLine("dataEntryPanel 中未找到 DataGridView 控件。");
            }

            // 确保在保存文件后再次绑定事件处理方法
            savedTablesComboBox.SelectedIndexChanged += SavedTablesComboBox_SelectedIndexChanged;
        }
        /// <summary>
        /// Client built from the constant endpoint and the configured key pair.
        /// </summary>
        private void InitializeOssClient()
        {
            ossClient = new OssClient(endpoint, accessKeyId, accessKeySecret);
        }

        /// <summary>
        /// Attached at the end of the constructor to the box InitializeTopInfo created, after
        /// savedTablesComboBox_SelectedIndexChanged, so it runs second on each selection. It raises
        /// SavedTablesComboBoxSelectedIndexChanged, then copies the seventh field of the first line
        /// whose first field is exactly "合计" into amountTextBox4, e.g. "1250元"; GetDecimalValue
        /// strips the 元 later.
        /// </summary>
        private void SavedTablesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            SavedTablesComboBoxSelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            // 当下拉框中的选项改变时，更新 amountTextBox4 的值。
            // 检查是否有选中的项
            if (savedTablesComboBox.SelectedIndex >= 0)
            {
                // 获取选中的文件名
                string fileName = savedTablesComboBox.SelectedItem.ToString();
                // 使用Path.Combine 方法检查操作系统类型，并选择合适的路径分隔符
                string filePath = Path.Combine(dataSavePath, fileName + ".csv");

                // A read error shows a message and leaves amountTextBox4 unchanged; when no 合计
                // line has at least seven fields the box also keeps its old value.
                try
                {
                    // 读取文件的所有行
                    string[] lines = File.ReadAllLines(filePath, Encoding.UTF8);

                    // 循环遍历每一行
                    foreach (string line in lines)
                    {
                        // 将行内容按逗号分割
                        string[] parts = line.Split(',');

                        // 检查是否有足够的列，并且第一列是否为 "合计"
                        if (parts.Length >= 7 && parts[0] == "合计")
                        {
                            // 用第七列的值更新 amountTextBox4
                            amountTextBox4.Text = parts[6];

                            // 找到目标行后跳出循环
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("读取文件时出错: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Returns the whole file as text, or null after a message box when reading fails, so
        /// callers have to handle null.
        /// </summary>
        public string PublicReadDataFromFile(string filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("读取文件时出错：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }
        //主要是读取方法
        public string ReadDataFromFile(string filePath)
        {
            // Returns the file text with lines joined by Environment.NewLine, followed by a status
            // line about the settlement amount of the 合计 line. For "合计,,,,,,1250元" the seventh
            // field loses its 元 and the result ends with "Settlement Amount: 1250". Errors are
            // appended as text rather than thrown, and a missing file yields only a newline plus
            // "File does not exist.".
            string textToDisplay = "";
            if (File.Exists(filePath))
            {
                try
                {
                    // 读取文件的所有行
                    string[] lines = File.ReadAllLines(filePath);
                    // 假设结算金额位于第七列（索引为 6）
                    int settlementAmountColumn = 6;
                    // 假设合计行的标识是第一列的值为 "合计"
                    string totalRowIdentifier = "合计";

                    // 将整个文件的内容赋值给 textToDisplay
                    textToDisplay = string.Join(Environment.NewLine, lines);

                    // Scanning continues after a 合计 line that fails to parse, so each failing
                    // total line adds its own message until one parses.
                    foreach (var line in lines)
                    {
                        string[] parts = line.Split(',');
                        if (parts.Length > 0 && parts[0] == totalRowIdentifier)
                        {
                            if (parts.Length > settlementAmountColumn)
                            {
                                // Trim removes surrounding spaces and TrimEnd removes every
                                // trailing 元 before decimal.TryParse, which uses the current
                                // culture.
                                string settlementAmountStr = parts[settlementAmountColumn].Trim().TrimEnd('元');
                                if (!string.IsNullOrEmpty(settlementAmountStr))
                                {
                                    decimal settlementAmount;
                                    if (decimal.TryParse(settlementAmountStr, out settlementAmount))
                                    {
                                        // 在读取到的内容中追加一行显示 settlementAmount
                                        textToDisplay += Environment.NewLine + "Settlement Amount: " + settlementAmount.ToString();
                                        break;
                                    }
                                    else
                                    {
                                        textToDisplay += Environment.NewLine + "Failed to parse settlement amount: " + settlementAmountStr;
                                    }
                                }
                                else
                                {
                                    textToDisplay += Environment.NewLine + "Settlement amount is empty in the total row.";
                                }
                            }
                            else
                            {
                                textToDisplay += Environment.NewLine + "The total row does not have enough columns.";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    textToDisplay += Environment.NewLine + "An error occurred while reading the file: " + ex.Message;
                }
            }
            else
            {
                textToDisplay += Environment.NewLine + "File does not exist.";
            }

            return textToDisplay;
        }
        //识别合计行的第六列并读取，然后赋值于总和 totalSettlementAmount
        public decimal GetSettlementAmountFromTotalRow()
        {
            // Scans the grid for the first row whose first cell is "合计" and whose seventh cell
            // parses as a decimal after removing trailing 元, and returns that value, or 0 when no
            // row qualifies. The local variable shadows the field of the same name, so the field
            // is left unchanged.
            decimal totalSettlementAmount = 0;
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (row.Cells[0].Value?.ToString() == "合计")
                {
                    // 第七列（索引为6）是结算金额
                    int settlementAmountColumn = 6;
                    if (row.Cells[settlementAmountColumn].Value != null)
                    {
                        Console.WriteLine(string.Format("结算金额列的值: {0}", row.Cells[settlementAmountColumn].Value));
                        decimal settlementAmount;
                        if (decimal.TryParse(row.Cells[settlementAmountColumn].Value.ToString().TrimEnd('元'), out settlementAmount))
                        {
                            totalSettlementAmount = settlementAmount;
                            break;
                        }
                    }
                }
            }
            return totalSettlementAmount;
        }

        private bool isExiting = false; // Mono 的 Application.Exit 会再次触发本窗口的 FormClosing
        /// <summary>
        /// Closing this window ends the whole application. The base call raises FormClosing first;
        /// the flag is set before Application.Exit so the second FormClosing that Exit brings
        /// returns at once instead of calling Exit again.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (isExiting) return;
            isExiting = true;
            Application.Exit();
        }

        /// <summary>
        /// Single "删除" item wired to DeleteMenuItem_Click; it is shown by hand from
        /// DataGridView_CellMouseDown rather than assigned to the grid's ContextMenuStrip property.
        /// </summary>
        private void InitializeContextMenuStrip()
        {
            contextMenuStrip = new ContextMenuStrip();

            ToolStripMenuItem deleteMenuItem = new ToolStripMenuItem("删除");
            deleteMenuItem.Click += DeleteMenuItem_Click;

            contextMenuStrip.Items.Add(deleteMenuItem);
        }

        private void DataGridView_SizeChanged(object sender, EventArgs e)
        {
            // 根据 dataGridView 的宽度，计算出合计标签的宽度
            int newWidth = Math.Min(dataGridView.Width, MaxTotalRowWidth);
            // With the grid at its fixed width of 793 the label is 793 wide; a wider grid would
            // still cap the label at MaxTotalRowWidth.
            totalLabel.Width = newWidth;
        }

        /// <summary>
        /// Handles only right clicks on data rows, since RowIndex -1 is the header. Row selection
        /// is queued with BeginInvoke so it runs after the grid finishes its own mouse-down
        /// handling, and the menu opens at the screen cursor position.
        /// </summary>
        private void DataGridView_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // 检查鼠标右键是否被按下，并且点击的是有效的单元格
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
            {
                // 选中该行
                BeginInvoke((Action)(() => dataGridView.Rows[e.RowIndex].Selected = true));
                // 显示右键菜单项
                Point location = Control.MousePosition;
                contextMenuStrip.Show(location);
            }
        }
        /// <summary>
        /// Removes the selected rows after a yes/no confirmation. Totals are not recomputed here,
        /// so the 合计 row and totalLabel keep their values until CalculateSettlementAmount next
        /// runs.
        /// </summary>
        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            if (dataGridView.SelectedRows.Count > 0)
            {
                DialogResult result = MessageBox.Show("确定要删除选中的行吗？", "确认删除", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    // 删除选中的行
                    for (int i = dataGridView.SelectedRows.Count - 1; i >= 0; i--)
                    {
                        // Walks from the last index down because each Remove shrinks SelectedRows;
                        // counting upward would skip entries.
                        DataGridViewRow selectedRow = dataGridView.SelectedRows[i];
                        dataGridView.Rows.Remove(selectedRow);
                    }

                    MessageBox.Show("删除成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            else
            {
                MessageBox.Show("请先选中要删除的行。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Multiplies Column4 by Column5 for each row where both cells hold a value, writes
        /// "{amount}元" into Column6 and sums the amounts. Example: sold "26" and price "2.5元" give
        /// 65.0元. Rows whose values do not parse keep their old Column6 and add nothing. The 合计 row
        /// has no Column5 value unless one is typed in, so it is skipped. Afterwards the old 合计 row
        /// is dropped, a new one appended, and TotalSettlementAmountUpdated raised.
        /// </summary>
        public void CalculateSettlementAmount()
        {
            decimal totalSettlementAmount = 0;

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (row.Cells["Column4"].Value != null && row.Cells["Column5"].Value != null)
                {
                    decimal soldQuantity;
                    decimal unitPrice;
                    // Both strings lose their commas, so "1,200" parses as 1200; TrimEnd removes
                    // trailing 元 from the price only.
                    string unitPriceString = row.Cells["Column5"].Value.ToString().TrimEnd('元').Replace(",", "");
                    string soldQuantityString = row.Cells["Column4"].Value.ToString().Replace(",", "");

                    if (decimal.TryParse(soldQuantityString, out soldQuantity) && decimal.TryParse(unitPriceString, out unitPrice))
                    {
                        decimal settlementAmount = soldQuantity * unitPrice;
                        // The stored amount keeps the scale that decimal multiplication produces,
                        // e.g. 26 × 2.5 gives "65.0元" rather than "65元".
                        row.Cells["Column6"].Value = $"{settlementAmount}元";
                        totalSettlementAmount += settlementAmount;

                        Console.WriteLine($"Row {row.Index}: Sold Quantity = {soldQuantity}, Unit Price = {unitPrice}, Settlement Amount = {settlementAmount}");
                    }
                    else
                    {
                        Console.WriteLine($"Row {row.Index}: Failed to parse Sold Quantity = {soldQuantityString} or Unit Price = {unitPriceString}");
                    }
                }
            }

            // The assignment needs this because the local sum has the same name as the field.
            this.totalSettlementAmount = totalSettlementAmount;
            totalLabel.Text = $"合计: {totalSettlementAmount}元";

            // Removes the last existing 合计 row; AddTotalRow removes one more if present before
            // appending, so a grid holding one or two old total rows ends with a single total row
            // appended after the others.
            for (int i = dataGridView.Rows.Count - 1; i >= 0; i--)
            {
                if (dataGridView.Rows[i].Cells[0].Value?.ToString() == "合计")
                {
                    dataGridView.Rows.RemoveAt(i);
                    break;
                }
            }

            AddTotalRow(totalSettlementAmount);

            // Raised after the grid and label are updated, so handlers can read
            // TotalSettlementAmount or the 合计 row.
            if (TotalSettlementAmountUpdated != null)
            {
                TotalSettlementAmountUpdated(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// This and the other small dataGridView_ handlers below only write diagnostics to the
        /// console and change no state.
        /// </summary>
        private void dataGridView_RowHeightChanged(object sender, DataGridViewRowEventArgs e)
        {
            Console.WriteLine($"Row {e.Row.Index} height changed to {e.Row.Height}");
        }

        /// <summary>
        /// Removes the last 合计 row if there is one, then appends a row with "合计" in the first cell
        /// and "{total}元" in Column6, both bold and centred. Its other cells stay empty, so
        /// CalculateSoldColumn later puts "0" in its sold cell while its price cell stays empty.
        /// </summary>
        private void AddTotalRow(decimal totalSettlementAmount)
        {
            // 检查是否已经有合计行，如果有则先删除旧的合计行
            for (int i = dataGridView.Rows.Count - 1; i >= 0; i--)
            {
                if (dataGridView.Rows[i].Cells[0].Value?.ToString() == "合计")
                {
                    dataGridView.Rows.RemoveAt(i);
                    break;
                }
            }

            // Rows.Add() inserts before the grid's new-entry row, so the total row sits just above
            // that empty row.
            int newRowIndex = dataGridView.Rows.Add();
            dataGridView.Rows[newRowIndex].Cells[0].Value = "合计";
            dataGridView.Rows[newRowIndex].Cells["Column6"].Value = $"{totalSettlementAmount}元";

            dataGridView.Rows[newRowIndex].Cells[0].Style.Font = new Font("宋体", 12, FontStyle.Bold);
            dataGridView.Rows[newRowIndex].Cells[0].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;

            dataGridView.Rows[newRowIndex].Cells["Column6"].Style.Font = new Font("宋体", 12, FontStyle.Bold);
            dataGridView.Rows[newRowIndex].Cells["Column6"].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Rows[newRowIndex].Cells["Column6"].Style.Format = "G";

            

            if (dataGridView.Columns.Contains("Column6"))
            {
                dataGridView.Rows[newRowIndex].Cells["Column6"].Value = $"{totalSettlementAmount}元";
            }
        }

        private void dataGridView_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            Console.WriteLine($"Column {e.Column.Index} width changed to {e.Column.Width}");
        }

        private void dataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            Console.WriteLine($"Cell {e.RowIndex}, {e.ColumnIndex} font: {dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.Font}");
        }

        private void dataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // 当添加新行时，重新计算结算金额
            CalculateSettlementAmount();
        }

        /// <summary>
        /// Edits to stock, inbound or remaining (Column1 to Column3) recompute every row's sold
        /// count and then all amounts; edits to sold or price (Column4, Column5) recompute amounts
        /// only, so a hand-typed sold count stands until one of Column1 to Column3 is edited again.
        /// Header events with RowIndex -1 are ignored.
        /// </summary>
        private void DataGridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                if (e.ColumnIndex == dataGridView.Columns["Column1"].Index ||
                    e.ColumnIndex == dataGridView.Columns["Column2"].Index ||
                    e.ColumnIndex == dataGridView.Columns["Column3"].Index)
                {
                    CalculateSoldColumn();
                    CalculateSettlementAmount();
                }

                if (e.ColumnIndex == dataGridView.Columns["Column4"].Index ||
                    e.ColumnIndex == dataGridView.Columns["Column5"].Index)
                {
                    CalculateSettlementAmount();
                }
            }
        }

        /// <summary>
        /// Sets Column4 of every committed row to stock + inbound − remaining, each read as an int
        /// with blank or non-integer text counted as 0. Example: 24 in stock, 12 inbound and 10
        /// remaining give "26"; "2.5" in a count cell counts as 0. Results can be negative, e.g. 0
        /// + 0 − 5 gives "-5".
        /// </summary>
        private void CalculateSoldColumn()
        {
            if (dataGridView == null)
            {
                Console.WriteLine("dataGridView 为 null");
                return;
            }

            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (!row.IsNewRow)
                {
                    string stockValue = row.Cells["Column1"]?.Value?.ToString();
                    string inboundValue = row.Cells["Column2"]?.Value?.ToString();
                    string remainingValue = row.Cells["Column3"]?.Value?.ToString();

                    int stockNumber = 0;
                    // The empty branches change nothing; a failed int.TryParse already sets the
                    // out value to 0, which is what the sum uses.
                    if (!string.IsNullOrEmpty(stockValue) && int.TryParse(stockValue, out stockNumber))
                    {
                    }
                    else
                    {
                    }

                    int inboundNumber = 0;
                    if (!string.IsNullOrEmpty(inboundValue) && int.TryParse(inboundValue, out inboundNumber))
                    {
                    }
                    else
                    {
                    }

                    int remainingNumber = 0;
                    if (!string.IsNullOrEmpty(remainingValue) && int.TryParse(remainingValue, out remainingNumber))
                    {
                    }
                    else
                    {
                    }

                    int soldQuantity = stockNumber + inboundNumber - remainingNumber;

                    if (row.Cells["Column4"] != null)
                    {
                        // Stored as text, the same way CSV loading fills cells, and
                        // CalculateSettlementAmount parses it back with decimal.TryParse.
                        row.Cells["Column4"].Value = soldQuantity.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one CSV line per index up to the larger of the two grids' row counts: seven
        /// product fields (empty where the product grid has no row), shift, cashier and petty cash,
        /// two fields from the second grid, then the database amount, consumption and remark,
        /// filled on the first line only. With seven product columns and a two-column second grid
        /// each line has 15 fields, matching the header names that
        /// savedTablesComboBox_SelectedIndexChanged searches.
        /// </summary>
        private void SaveMultipleDataGridViewsToFile()
        {
            // 点击保存按钮时，数据将被保存到项目的工作目录下的 SavedData 文件夹中，并且每次保存的数据都会被记录在一个新的 CSV 文件中，文件名根据保存时间自动生成
            // 生成文件名，基于制表时间
            string fileName = tabulationDateTimePicker.Value.ToString("yyyy年MM月dd日HH点mm分ss秒") + ".csv";
            // SaveButton_Click builds the same path with the same format string to find and upload
            // this file, so the two have to stay identical; saving again with the same tabulation
            // time overwrites the earlier file. The folder is created by SaveButton_Click
            // beforehand.
            string fullPath = Path.Combine(dataSavePath, fileName);

            StringBuilder csvContent = new StringBuilder();

            // 正确地添加总行的开头，确保包含所有列
            csvContent.AppendLine("名称,库存,入库,剩余,出售,单价,结算金额,班次,收银员,备用金,支出,金额,数据库合计金额,textBox20数据,备注文本框数据");
            DataGridView warehouseDataGridView = this.dataGridView;
            DataGridView expenseDataGridView = null;
            if (dataEntryPanel != null)
            {
                // The second grid is looked up on each save; when none is found its two fields are
                // written empty on every line.
                expenseDataGridView = Class1.GetDataGridView(dataEntryPanel);
            }

            // 调试代码，输出两个 DataGridView 的行数和名称
            Console.WriteLine($"Form2 DataGridView 名称: {warehouseDataGridView.Name}, 行数: {warehouseDataGridView.Rows.Count}");
            if (expenseDataGridView != null)
            {
                Console.WriteLine($"Class1 DataGridView 名称: {expenseDataGridView.Name}, 行数: {expenseDataGridView.Rows.Count}");
            }
            else
            {
                Console.WriteLine("Class1 DataGridView 为 null");
            }

            // 实现两个表格的逐行循环对接和赋值
            int maxRows = Math.Max(warehouseDataGridView.Rows.Count, expenseDataGridView != null ? expenseDataGridView.Rows.Count : 0);

            // Finds the first TextBox named txtRemark among dataEntryPanel's direct children;
            // nested controls are not searched.
            TextBox textBox = dataEntryPanel.Controls
                     .OfType<TextBox>() // 筛选出 TextBox 控件
                     .FirstOrDefault(t => t.Name == "txtRemark");

            // 记录备注列，并准备保存手动输入的数据

            string remarkContent = textBox != null ? textBox.Text : "";

            // 确保备注内容在 CSV 文件中正确保存
            if (remarkContent.Contains(","))
            {
                // 如果备注内容中包含逗号，需要用引号包裹
                remarkContent = "\"" + remarkContent + "\"";
            }

            // maxRows counts the product grid's new-entry row too; that index is written with
            // empty product fields plus any second-grid values at the same index.
            for (int i = 0; i < maxRows; i++)
            {
                StringBuilder row = new StringBuilder();

                if (i < warehouseDataGridView.Rows.Count && !warehouseDataGridView.Rows[i].IsNewRow)
                {
                    for (int j = 0; j < warehouseDataGridView.Columns.Count; j++)
                    {
                        // Null cells become empty strings; a value containing a comma is wrapped
                        // in double quotes and other values are written as they are.
                        string cellValue = warehouseDataGridView.Rows[i].Cells[j].Value?.ToString() ?? "";
                        if (cellValue.Contains(","))
                        {
                            cellValue = "\"" + cellValue + "\"";
                        }
                        row.Append(cellValue);
                        if (j < warehouseDataGridView.Columns.Count - 1)
                        {
                            row.Append(",");
                        }
                    }
                }
                else
                {
                    // 如果当前行为总行，则添加对应列的空值，确保列数一致
                    for (int j = 0; j < warehouseDataGridView.Columns.Count; j++)
                    {
                        // Appends Columns.Count − 1 commas, six for seven columns, which gives
                        // seven empty fields.
                        row.Append(j < warehouseDataGridView.Columns.Count - 1 ? "," : "");
                    }
                }

                // 记录班次、收银员、备用金列，在循环中每行都写入相同的查询到的数值            
                row.Append("," + shiftComboBox.SelectedItem?.ToString());
                // Shift, cashier and petty cash are repeated on every line; a combo box with no
                // selection contributes an empty field.
                row.Append("," + cashierComboBox.SelectedItem?.ToString());
                row.Append("," + pettyCashComboBox.SelectedItem?.ToString());

                // 记录支出列前两个数据，确保以逗号开头
                if (expenseDataGridView != null && i < expenseDataGridView.Rows.Count && !expenseDataGridView.Rows[i].IsNewRow)
                {
                    // Takes at most the first two columns of the second grid; lines without a
                    // second-grid row get two empty fields from the else branch.
                    for (int j = 0; j < Math.Min(2, expenseDataGridView.Columns.Count); j++)
                    {
                        row.Append(",");
                        string cellValue = expenseDataGridView.Rows[i].Cells[j].Value?.ToString() ?? "";
                        if (cellValue.Contains(","))
                        {
                            cellValue = "\"" + cellValue + "\"";
                        }
                        row.Append(cellValue);
                    }
                }
                else
                {
                    row.Append(",,"); // 没有支出的行也保留支出、金额两列
                }

                // 记录砂糖云数据库合计金额        
                if (i == 0)
                {
                    // Only the first line carries amountTextBox1's text, written unquoted; other
                    // lines leave this field empty.
                    row.Append("," + amountTextBox1.Text);
                }
                else
                {
                    row.Append(",");
                }

                // 记录消费信息
                if (i == 0)
                {
                    // 将消费内容添加到第一行的末尾
                    string quotedConsumptionContent = consumptionTextBox.Text;
                    // Consumption is quoted only when it contains a comma, and is written on the
                    // first line only.
                    if (quotedConsumptionContent.Contains(","))
                    {
                        quotedConsumptionContent = "\"" + quotedConsumptionContent + "\"";
                    }
                    row.Append("," + quotedConsumptionContent);
                }
                else
                {
                    row.Append(","); // 只在第一行记录消费
                }

                // 记录备注信息
                if (i == 0)
                {
                    // 将备注内容添加到第一行的末尾
                    row.Append("," + remarkContent);
                }
                else
                {
                    row.Append(","); // 只在第一行记录备注
                }

                // AppendLine ends each record with Environment.NewLine.
                csvContent.AppendLine(row.ToString());
            }

            // The whole file is rewritten in UTF-8; Encoding.UTF8 writes a byte-order mark, which
            // File.ReadAllLines removes again when loading.
            File.WriteAllText(fullPath, csvContent.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Loads the saved CSV whose name equals the tabulation picker's current value to the
        /// second, replacing the product grid and the three combo box lists with its contents; if
        /// no such file exists nothing changes. In the constructor the picker holds the current
        /// time.
        /// </summary>
        private void LoadSavedProducts()
        {
            if (tabulationDateTimePicker == null)
            {
                Console.WriteLine("tabulationDateTimePicker 为 null");
                return;
            }

            //注：文件格式是<| 年月日时分秒.csv"|>的单一格式
            string fileName = tabulationDateTimePicker.Value.ToString("yyyy年MM月dd日HH点mm分ss秒");
            // Same name format as SaveMultipleDataGridViewsToFile, so only a file saved at exactly
            // this picker value matches.
            string filePath = Path.Combine(dataSavePath, fileName + ".csv");

            if (File.Exists(filePath))
            {
                string[] lines = File.ReadAllLines(filePath);
                bool isHeader = true;

                HashSet<string> uniqueShifts = new HashSet<string>();
                HashSet<string> uniqueCashiers = new HashSet<string>();
                HashSet<string> uniquePettyCashes = new HashSet<string>();

                foreach (var line in lines)//这是一个循环结构，用于遍历列表或数组中的每个元素
                {
                    if (isHeader)
                    {
                        isHeader = false;
                        continue;  // 跳过表头
                    }

                    string[] parts = line.Split(',');
                    // Lines with fewer than ten fields lack shift, cashier or petty cash and add
                    // nothing to the combo boxes; the header line was skipped just before.
                    if (parts.Length < 10) continue;

                    string shift = parts[7].Trim('"');
                    string cashier = parts[8].Trim('"');
                    string pettyCash = parts[9].Trim('"');

                    // HashSets drop repeats, so a value written on every line, such as the shift,
                    // appears once; an empty field still adds one empty entry.
                    uniqueShifts.Add(shift);
                    uniqueCashiers.Add(cashier);
                    uniquePettyCashes.Add(pettyCash);
                }

                // 更新 ComboBoxes
                if (shiftComboBox != null)
                {
                    shiftComboBox.Items.Clear();
                    foreach (var shift in uniqueShifts)
                    {
                        shiftComboBox.Items.Add(shift);
                    }
                }
                else
                {
                    Console.WriteLine("shiftComboBox 为 null");
                }

                if (cashierComboBox != null)
                {
                    cashierComboBox.Items.Clear();
                    foreach (var cashier in uniqueCashiers)
                    {
                        cashierComboBox.Items.Add(cashier);
                    }

                }
                else
                {
                    Console.WriteLine("cashierComboBox 为 null");
                }

                if (pettyCashComboBox != null)
                {
                    pettyCashComboBox.Items.Clear();
                    foreach (var pettyCash in uniquePettyCashes)
                    {
                        pettyCashComboBox.Items.Add(pettyCash);
                    }

                }
                else
                {
                    Console.WriteLine("pettyCashComboBox 为 null");
                }

                // 清除现有的行
                if (dataGridView != null)
                {
                    // Rows.Clear removes the default products added by InitializeDataGridView; the
                    // file's rows replace them entirely.
                    dataGridView.Rows.Clear();

                    // Skip(1) drops the header; every other line except total lines becomes a grid
                    // row.
                    foreach (var line in lines.Skip(1))
                    {
                        string[] parts = line.Split(',');
                        if (parts.Length > 0 && parts[0].Trim() == "合计")
                        {
                            continue;  // 跳过总行
                        }

                        if (parts.Length > 0)
                        {
                            int newRowIndex = dataGridView.Rows.Add();
                            // Copies up to the grid's column count, so with seven columns only the
                            // first seven fields go into the grid and the rest are not used here.
                            for (int i = 0; i < Math.Min(parts.Length, dataGridView.Columns.Count); i++)
                            {
                                // 字符检测去除观察数据时避免干扰
                                string value = parts[i].Trim('"');
                                dataGridView.Rows[newRowIndex].Cells[i].Value = value;
                            }

                            dataGridView.Rows[newRowIndex].Cells[0].Style.Font = new Font("宋体", 12, FontStyle.Bold);
                            dataGridView.Rows[newRowIndex].Cells[0].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                            dataGridView.Rows[newRowIndex].Cells[0].ReadOnly = true;

                            if (dataGridView.Columns.Contains("Column5"))
                            {
                                dataGridView.Rows[newRowIndex].Cells["Column5"].Style.Font = new Font("宋体", 12, FontStyle.Bold);
                                dataGridView.Rows[newRowIndex].Cells["Column5"].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView.Rows[newRowIndex].Cells["Column5"].ReadOnly = true;
                            }

                            // 检查列数量以确保存在 Column6，否则结算金额会在产品名称与库存处显示
                            if (dataGridView.Columns.Contains("Column6"))
                            {
                                dataGridView.Rows[newRowIndex].Cells["Column6"].ReadOnly = true;
                            }
                        }
                    }
                    // Rebuilds Column6 and the 合计 row from the loaded sold and price values rather
                    // than keeping the saved amounts.
                    CalculateSettlementAmount();
                }
                else
                {
                    Console.WriteLine("dataGridView 为 null");
                }
            }
        }

        /// <summary>
        /// Queries the database for the sum between the start and end pickers and shows it in
        /// amountTextBox1. As an async void handler it keeps the UI responsive while awaiting; a
        /// null result means the query method has already shown an error, and nothing is changed.
        /// </summary>
        private async void QueryButton_Click(object sender, EventArgs e)
        {
            DateTime startDate = startDateTimePicker.Value;
            DateTime endDate = endDateTimePicker.Value;

            // The end picker's value is read at click time; the timer keeps moving it to the
            // current time.
            decimal? totalAmount = await QueryDatabaseAsync(startDate, endDate);
            if (totalAmount == null)
            {
                return; // 查询出错，错误已经提示过
            }

            // 显示调取数据后的消息框
            MessageBox.Show("数据调取成功");

            // 将 totalAmount 赋值给 amountTextBox1
            amountTextBox1.Text = totalAmount.ToString();
        }

        /// <summary>
        /// Returns the SUM of aAmt over rows whose dtInputTime lies in the inclusive range, 0 when
        /// SUM is SQL NULL because no rows match, or null after a message box on any failure.
        /// Callers tell failure from an empty range by null versus 0.
        /// </summary>
        private async Task<decimal?> QueryDatabaseAsync(DateTime startDate, DateTime endDate)
        {
            decimal totalAmount = 0;

            // Server, user and password come from appSettings; the server falls back to a fixed
            // host name when DbServer is absent.
            string serverName = System.Configuration.ConfigurationManager.AppSettings["DbServer"] ?? "pos-server.example";
            string databaseName = "cyzymis_v7";
            string username = System.Configuration.ConfigurationManager.AppSettings["DbUser"];
            string password = System.Configuration.ConfigurationManager.AppSettings["DbPassword"];

            try
            {
                // The connection string is only parsed when the SqlConnection is constructed, so
                // format errors land in the outer catch.
                string connectionString = $"Data Source={serverName};Initial Catalog={databaseName};User ID={username};Password={password}";

                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    string query = "SELECT SUM(aAmt) FROM [cyzymis_v7].[dbo].[b006] WHERE dtInputTime >= @StartDate AND dtInputTime <= @EndDate";

                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        // Dates are passed as parameters, so the picker values reach the query as
                        // DateTime values rather than text.
                        command.Parameters.AddWithValue("@StartDate", startDate);
                        command.Parameters.AddWithValue("@EndDate", endDate);

                        try
                        {                            
                            await connection.OpenAsync();
                            // ExecuteScalarAsync returns the first column of the first row; SUM
                            // over no rows gives DBNull, which the next check handles.
                            object result = await command.ExecuteScalarAsync();

                            // Both null and DBNull.Value leave the total at 0.
                            if (result != null && result != DBNull.Value)
                            {
                                totalAmount = Convert.ToDecimal(result);
                            }
                        }
                        catch (SqlException sqlEx)
                        {
                            Trace.WriteLine("查询数据库时出现 SQL 错误：" + sqlEx.Message);
                            MessageBox.Show("查询数据库时出现 SQL 错误，请稍后重试或联系管理员。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // Errors go to the trace listener with details and to the user as a
                            // short message without the exception text.
                            return null;
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine("查询数据库时出错：" + ex.Message);
                            MessageBox.Show("查询数据库时出错，请稍后重试或联系管理员。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("创建数据库连接时出错：" + ex.Message);
                MessageBox.Show("创建数据库连接时出错，请稍后重试或联系管理员。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            return totalAmount;
        }


        /// <summary>
        /// Creates the top controls: tabulation, start and end pickers, a one-second timer, the
        /// query, calculate, delete, save and update buttons, and the shift, cashier, saved-table
        /// and petty-cash boxes. Several positions come from controls made earlier
        /// (shiftLabel.Right, addProductButton.Right), and LoadSavedTables runs once
        /// savedTablesComboBox exists.
        /// </summary>
        private void InitializeTopInfo(Panel parentPanel)
        {
            int horizontalMargin = 5;

            tabulationDateTimePicker = new DateTimePicker();
            tabulationDateTimePicker.Format = DateTimePickerFormat.Custom;
            tabulationDateTimePicker.CustomFormat = "yyyy年MM月dd日 HH:mm:ss";
            // Its value to the second names the CSV written by SaveMultipleDataGridViewsToFile and
            // the file LoadSavedProducts looks for.
            tabulationDateTimePicker.Value = DateTime.Now;
            tabulationDateTimePicker.Width = 180;
            tabulationDateTimePicker.Location = new Point(Margin, 1);
            parentPanel.Controls.Add(tabulationDateTimePicker);
            // All three pickers share DateTimePicker_ValueChanged, which only acts on a focused
            // up-down picker, so this drop-down picker is unaffected.
            tabulationDateTimePicker.ValueChanged += DateTimePicker_ValueChanged;

            startDateTimePicker = new DateTimePicker();
            startDateTimePicker.Location = new Point(Margin, 40);
            startDateTimePicker.Size = new System.Drawing.Size(200, 30);
            startDateTimePicker.Font = new Font("宋体", 11, FontStyle.Bold);
            startDateTimePicker.Format = DateTimePickerFormat.Custom;
            startDateTimePicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            // ShowUpDown replaces the drop-down calendar with spin buttons that edit one date part
            // at a time.
            startDateTimePicker.ShowUpDown = true;
            dataEntryPanel.Controls.Add(startDateTimePicker);
            startDateTimePicker.ValueChanged += DateTimePicker_ValueChanged;

            endDateTimePicker = new DateTimePicker();
            endDateTimePicker.Location = new Point(220, 40);
            endDateTimePicker.Size = new System.Drawing.Size(200, 30);
            endDateTimePicker.Font = new Font("宋体", 11, FontStyle.Bold);
            endDateTimePicker.Format = DateTimePickerFormat.Custom;
            endDateTimePicker.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            endDateTimePicker.ShowUpDown = true;
            dataEntryPanel.Controls.Add(endDateTimePicker);
            endDateTimePicker.ValueChanged += DateTimePicker_ValueChanged;

            // A Windows Forms Timer, so Tick runs on the UI thread and can write endDateTimePicker
            // directly.
            updateTimer = new Timer();
            updateTimer.Interval = 1000; // 每隔1秒更新一次
            updateTimer.Tick += UpdateTimer_Tick;
            // Once started, the end picker is reset to the current time every second, so a typed
            // end time holds for less than a second.
            updateTimer.Start(); // 启动定时器


            Button query = new Button();
            query.Text = "确认";
            query.Font = new Font("宋体", 9, FontStyle.Bold);
            query.Width = 60;
            query.Height = 25;
            query.Location = new Point(430, 40);

            // Runs QueryButton_Click, which fills amountTextBox1 with the database sum.
            query.Click += QueryButton_Click;
            parentPanel.Controls.Add(query);

            shiftLabel = new Label();
            shiftLabel.Font = new Font("宋体", 12, FontStyle.Bold);
            shiftLabel.Text = "班次:";
            shiftLabel.AutoSize = false;
            shiftLabel.Width = 60;
            shiftLabel.Location = new Point(550, 1);
            parentPanel.Controls.Add(shiftLabel);

            calculateButton = new Button();
            calculateButton.Text = "点我计算";
            calculateButton.Font = new Font("宋体", 14, FontStyle.Bold);
            calculateButton.Width = 120;
            calculateButton.Height = 40;
            // Placed below box 11, inside the area the grey cover panel hides until the password
            // check.
            calculateButton.Location = new Point(1105, 423);
            calculateButton.Click += CalculateButton_Click;
            parentPanel.Controls.Add(calculateButton);

            shiftComboBox = new ComboBox();
            // Two preset shift choices; LoadSavedProducts and the saved-table loader replace them
            // with the values found in a file.
            shiftComboBox.Items.AddRange(new string[] { "早班", "晚班" });
            shiftComboBox.Width = 80;
            // shiftLabel.Right is 550 + 60 = 610, so the box starts at x = 615.
            shiftComboBox.Location = new Point(shiftLabel.Right + horizontalMargin, shiftLabel.Top);
            parentPanel.Controls.Add(shiftComboBox);

            cashierLabel = new Label();
            cashierLabel.Font = new Font("宋体", 12, FontStyle.Bold);
            cashierLabel.Text = "收银员:";
            cashierLabel.AutoSize = false;
            cashierLabel.Width = 80;
            cashierLabel.Location = new Point(530, 23);
            parentPanel.Controls.Add(cashierLabel);

            cashierComboBox = new ComboBox();
            cashierComboBox.Width = 80;
            // cashierLabel.Right is 530 + 80 = 610, plus smallMargin 5 gives x = 615, aligned with
            // the shift box.
            cashierComboBox.Location = new Point(cashierLabel.Right + smallMargin, cashierLabel.Top);
            parentPanel.Controls.Add(cashierComboBox);
            // The list is filled here, before LoadSavedProducts may replace it, and filled again
            // at the end of the constructor.
            UpdateCashierComboBox();

            savedTablesComboBox = new ComboBox();
            savedTablesComboBox.Width = 180;
            // Replaces the box created earlier in the constructor; from here on
            // savedTablesComboBox refers to this instance, placed at x = 275 + 5 = 280.
            savedTablesComboBox.Location = new Point(addProductButton.Right + horizontalMargin, addProductButton.Top);
            parentPanel.Controls.Add(savedTablesComboBox);
            // First handler on this instance; the constructor later adds
            // SavedTablesComboBox_SelectedIndexChanged as well, and handlers run in that order on
            // each selection.
            savedTablesComboBox.SelectedIndexChanged += savedTablesComboBox_SelectedIndexChanged;

            deleteButton = new Button();
            deleteButton.Text = "删除";
            deleteButton.Width = 80;
            deleteButton.Height = 20;
            deleteButton.Location = new Point(470, 2);
            deleteButton.Click += DeleteButton_Click;
            parentPanel.Controls.Add(deleteButton);

            saveButton = new Button();
            saveButton.Text = "保存";
            saveButton.Width = 80;
            saveButton.Font = new Font("宋体", 15, FontStyle.Bold);
            saveButton.Height = 30;
            // The save button sits below the update button, both at x = 700.
            saveButton.Location = new Point(700, 30);
            saveButton.BackColor = ColorTranslator.FromHtml("#87CEEB");
            saveButton.Click += SaveButton_Click;
            parentPanel.Controls.Add(saveButton);

            updateDataButton = new Button();
            updateDataButton.Text = "更新数据";
            updateDataButton.Width = 80;
            updateDataButton.Height = 30;
            updateDataButton.Font = new Font("宋体", 11, FontStyle.Bold);
            updateDataButton.BackColor = ColorTranslator.FromHtml("#6495ED");
            updateDataButton.Click += UpdateDataButton_Click;
            updateDataButton.Location = new Point(700, 2);
            // Added to dataEntryPanel directly, the same panel the constructor passes in as
            // parentPanel.
            dataEntryPanel.Controls.Add(updateDataButton);

            //保存下拉框的数据
            LoadSavedTables();
            // LoadSavedTables has already run, so the saved-table list is filled before the
            // petty-cash controls are created.
            pettyCashLabel = new Label();
            pettyCashLabel.Font = new Font("宋体", 12, FontStyle.Bold);
            pettyCashLabel.Text = "备用金:";
            pettyCashLabel.AutoSize = false;
            pettyCashLabel.Width = 80;
            pettyCashLabel.Location = new Point(530, 45);
            parentPanel.Controls.Add(pettyCashLabel);

            pettyCashComboBox = new ComboBox();
            // Single preset choice; loading a saved file replaces the list with the values it
            // contains.
            pettyCashComboBox.Items.AddRange(new string[] { "3000" });
            pettyCashComboBox.Width = 80;
            pettyCashComboBox.Location = new Point(pettyCashLabel.Right + smallMargin, pettyCashLabel.Top);
            parentPanel.Controls.Add(pettyCashComboBox);
        }

        /// <summary>
        /// While a custom-format up-down picker has focus, each value change sends a Right-arrow
        /// key so the caret moves to the next date part, letting the user type the parts in
        /// sequence. Changes on unfocused pickers do nothing.
        /// </summary>
        private void DateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            DateTimePicker dateTimePicker = (DateTimePicker)sender;
            if (dateTimePicker.Focused && dateTimePicker.ShowUpDown && dateTimePicker.Format == DateTimePickerFormat.Custom)
            {
                // SendKeys.Send delivers the keystroke to the active control, which is the focused
                // picker.
                SendKeys.Send("{RIGHT}");
            }
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // Assigning Value raises ValueChanged; if the end picker has focus, that also triggers
            // the Right-arrow send above.
            endDateTimePicker.Value = DateTime.Now;
        }

        /// <summary>
        /// Chains the right-hand amounts: box 3 = 1 − 2, box 5 = 3 + 4, box 6 = sum of NewColumn2
        /// in the second grid, box 7 = 5 − 6, box 9 = 7 − 8, box 12 = 9 − 10, box 11 = 12 −
        /// consumption. Example: 1000 and 200 give 800; adding 150 gives 950; expenses of 30 and 20
        /// give 50 and 900; 100 in box 8 gives 800; 0 in box 10 keeps 800; consumption 12.5 leaves
        /// 787.5 in box 11.
        /// </summary>
        private void CalculateButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (amountTextBox1 == null || amountTextBox2 == null || amountTextBox3 == null || amountTextBox4 == null ||
                    amountTextBox5 == null || amountTextBox6 == null || amountTextBox7 == null || amountTextBox8 == null ||
                    amountTextBox9 == null || amountTextBox10 == null || amountTextBox11 == null || consumptionTextBox == null)
                {
                    MessageBox.Show("文本框未正确初始化，请检查代码。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                decimal v1 = GetDecimalValue(amountTextBox1);
                decimal v2 = GetDecimalValue(amountTextBox2);
                decimal v3 = GetDecimalValue(amountTextBox3);
                decimal v4 = GetDecimalValue(amountTextBox4);
                decimal v5 = GetDecimalValue(amountTextBox5);
                // Box 6 is not read from its text; it starts at 0 and is recomputed from the
                // second grid below, or the method returns.
                decimal v6 = 0;
                decimal v7 = GetDecimalValue(amountTextBox7);
                decimal v8 = GetDecimalValue(amountTextBox8);
                decimal v9 = GetDecimalValue(amountTextBox9);
                decimal v10 = GetDecimalValue(amountTextBox10);
                decimal v11 = GetDecimalValue(amountTextBox11);
                decimal v12 = GetDecimalValue(amountTextBox12);
                decimal v20 = GetDecimalValue(consumptionTextBox);

                decimal v3Result = v1 - v2;
                amountTextBox3.Text = v3Result.ToString();
                // Results are written as text and read back, so each later step works from what
                // the box shows.
                v3 = GetDecimalValue(amountTextBox3);

                // Box 4 holds the 合计 total of the selected saved file, set by
                // SavedTablesComboBox_SelectedIndexChanged, unless the user has typed over it.
                decimal v5Result = v3 + v4;
                amountTextBox5.Text = v5Result.ToString();

                // 确保能够正确获取 Class1 中的数据表格控件
                DataGridView dataGridView = Class1.GetDataGridView(dataEntryPanel);
                // When the second grid or its NewColumn2 column is absent, a message is shown and
                // the method returns, after boxes 3 and 5 were already written.
                if (dataGridView != null)
                {
                    if (dataGridView.Columns.Contains("NewColumn2"))
                    {
                        decimal total = 0;
                        int columnIndex = dataGridView.Columns["NewColumn2"].Index;

                        foreach (DataGridViewRow row in dataGridView.Rows)
                        {
                            if (row.Cells[columnIndex].Value != null && !string.IsNullOrEmpty(row.Cells[columnIndex].Value.ToString()))
                            {
                                // Empty cells are skipped, trailing 元 is removed, and values that
                                // still fail decimal.TryParse are left out of the sum.
                                string valueWithoutCurrency = row.Cells[columnIndex].Value.ToString().TrimEnd('元');
                                if (decimal.TryParse(valueWithoutCurrency, out decimal value))
                                {
                                    total += value;
                                }
                            }
                        }
                        v6 = total;
                        amountTextBox6.Text = total.ToString();
                    }

                    else
                    {
                        MessageBox.Show("Class1 的数据表格中不存在名为 'NewColumn2' 的列，请检查代码。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("未找到 Class1 的 DataGridView，请检查代码。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                v5 = GetDecimalValue(amountTextBox5);
                // v5 is read back from the box, which still holds the value written above.
                decimal v7Result = v5 - v6;
                amountTextBox7.Text = v7Result.ToString();
                v7 = GetDecimalValue(amountTextBox7);
                decimal v9Result = v7 - v8;
                amountTextBox9.Text = v9Result.ToString();
                v9 = GetDecimalValue(amountTextBox9);
                decimal v12Result = v9 - v10;
                amountTextBox12.Text = v12Result.ToString();
                v12 = GetDecimalValue(amountTextBox12);
                // Consumption text that is not a number was already reported by GetDecimalValue
                // and counts as 0 here.
                decimal v11Result = v12 - v20;
                amountTextBox11.Text = v11Result.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("发生未知错误：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Parses a box's text after removing every trailing 元; empty text gives 0, and text that
        /// fails decimal.Parse shows a message naming the box and gives 0. Examples: "12.5元" gives
        /// 12.5, "" gives 0, "abc" shows the message and gives 0. An overflowing number is not
        /// caught here and reaches the caller's catch.
        /// </summary>
        private decimal GetDecimalValue(TextBox textBox)
        {
            string textWithoutCurrency = textBox.Text.TrimEnd('元');
            if (string.IsNullOrEmpty(textWithoutCurrency))
            {
                return 0;
            }
            try
            {
                return decimal.Parse(textWithoutCurrency);
            }
            catch (FormatException)
            {
                MessageBox.Show($"文本框 '{textBox.Name}' 的输入内容格式不正确，请输入有效的数字。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 0;
            }
        }

        /// <summary>
        /// Asks for a password, compares it with the content of passwordFilePath and, on a match,
        /// deletes the selected saved CSV from dataSavePath and resets the form. Only the local
        /// file is deleted; a copy already uploaded stays in the bucket, and UpdateDataButton_Click
        /// downloads bucket files that are absent locally.
        /// </summary>
        private void DeleteButton_Click(object sender, EventArgs e)
        {
            // The file is read before the dialog and outside any try, so it has to exist and be
            // readable; its whole content, including any trailing newline, is the expected
            // password.
            string savedPassword = File.ReadAllText(passwordFilePath);
            PasswordInputForm passwordInputForm = new PasswordInputForm();

            if (passwordInputForm.ShowDialog() == DialogResult.OK)
            {
                string enteredPassword = passwordInputForm.Password;
                if (enteredPassword == savedPassword)
                {
                    if (savedTablesComboBox.SelectedIndex >= 0)
                    {
                        string selectedFileName = savedTablesComboBox.SelectedItem.ToString();
                        string filePath = Path.Combine(dataSavePath, selectedFileName + ".csv");

                        try
                        {
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                                // Checks again after Delete and only resets the form when the file
                                // is really gone.
                                if (!File.Exists(filePath))
                                {
                                    MessageBox.Show("删除成功！");
                                    // The reset happens only after a successful delete, so a
                                    // failed delete keeps the loaded data on screen.
                                    ResetFormToInitialState(); // 重置窗口到初始状态
                                }
                                else
                                {
                                    MessageBox.Show("文件删除失败，请检查文件权限或是否被其他程序占用。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                MessageBox.Show("文件不存在，无法删除。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("删除文件时出错：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        MessageBox.Show("请先选择要删除的文件。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                else
                {
                    MessageBox.Show("密码错误，删除失败！");
                }
            }
        }

        /// <summary>
        /// Returns the form to its start-up look: default products and prices, a rebuilt
        /// saved-table list, pickers at the current time, no combo selections, empty amount boxes 1
        /// to 11, a zero 合计 row and an empty second grid. It does not reread the newest CSV for
        /// stock as the constructor does.
        /// </summary>
        private void ResetFormToInitialState()
        {
            // 删除操作之后,窗体恢复到初始界面

            // 删除后清除表格
            dataGridView.Rows.Clear();

            // 重新初始化数据表格
            InitializeDataGridView();

            // 刷新选项卡列表
            savedTablesComboBox.Items.Clear();
            // Items.Clear comes first because LoadSavedTables only appends.
            LoadSavedTables();

            // 重置日期时间选择器
            tabulationDateTimePicker.Value = DateTime.Now;
            // Setting picker values raises ValueChanged, which does nothing unless the picker has
            // focus.
            startDateTimePicker.Value = DateTime.Now;
            endDateTimePicker.Value = DateTime.Now;

            // 重置下拉框
            shiftComboBox.SelectedIndex = -1;
            cashierComboBox.SelectedIndex = -1;
            pettyCashComboBox.SelectedIndex = -1;

            // 重置文本框
            amountTextBox1.Text = "";
            amountTextBox2.Text = "";
            amountTextBox3.Text = "";
            amountTextBox4.Text = "";
            amountTextBox5.Text = "";
            amountTextBox6.Text = "";
            amountTextBox7.Text = "";
            amountTextBox8.Text = "";
            amountTextBox9.Text = "";
            amountTextBox10.Text = "";
            amountTextBox11.Text = "";

            // 重置合计行
            totalSettlementAmount = 0;
            totalLabel.Text = "合计: 0元";
            // A total row is added to the freshly rebuilt grid, so it shows "合计" with 0元 after a
            // reset.
            AddTotalRow(totalSettlementAmount);

            // 重置自定义DataGridView
            DataGridView expenseDataGridView = Class1.GetDataGridView(dataEntryPanel);
            if (expenseDataGridView != null)
            {
                // Clears the second grid found through Class1.GetDataGridView; if none is found it
                // is left as is.
                expenseDataGridView.Rows.Clear();
            }
        }

        /// <summary>
        /// Uses two VisualBasic InputBox prompts; cancelling either returns an empty string, and
        /// nothing is added unless both name and price are non-empty.
        /// </summary>
        private void AddProductButton_Click(object sender, EventArgs e)
        {
            string productName = Microsoft.VisualBasic.Interaction.InputBox("请输入商品名称:", "添加商品", "");
            string productPrice = Microsoft.VisualBasic.Interaction.InputBox("请输入商品单价:", "添加商品", "");

            if (!string.IsNullOrEmpty(productName) && !string.IsNullOrEmpty(productPrice))
            {
                AddProduct(productName, productPrice);
            }
        }

        /// <summary>
        /// Appends a product row with the given name and price plus "元", e.g. "4" becomes "4元";
        /// since calculations strip every trailing 元, an entry of "4元", stored as "4元元", still
        /// parses as 4. Names are not checked for duplicates. Unlike the default rows, the price
        /// cell is left editable. CalculateSettlementAmount then moves the 合计 row back to the end.
        /// </summary>
        public void AddProduct(string productName, string productPrice)
        {
            int newRowIndex = dataGridView.Rows.Add();
            dataGridView.Rows[newRowIndex].Cells[0].Value = productName;
            dataGridView.Rows[newRowIndex].Cells["Column5"].Value = productPrice + "元";

            dataGridView.Rows[newRowIndex].Cells[0].Style.Font = new Font("宋体", 12, FontStyle.Bold);
            dataGridView.Rows[newRowIndex].Cells[0].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView.Rows[newRowIndex].Cells[0].ReadOnly = true;
            // Column6 is read-only because CalculateSettlementAmount overwrites it.
            dataGridView.Rows[newRowIndex].Cells["Column6"].ReadOnly = true;
            
            // 将备注文本框的值赋给DataGridView中的Column7列
            if (dataGridView.Columns.Contains("Column7"))
            {
                // 查找 txtRemark 控件
                TextBox textBox = dataEntryPanel.Controls
                    .OfType<TextBox>()
                    .FirstOrDefault(t => t.Name == "txtRemark");

                if (textBox != null)
                {
                    dataGridView.Rows[newRowIndex].Cells["Column7"].Value = textBox.Text;
                }
            }
            // 新增商品后重新计算，合计行回到最后
            CalculateSettlementAmount();
            // Refresh repaints the grid right away with the new row and total.
            dataGridView.Refresh();
        }

        /// <summary>
        /// Clears all columns and rows, recreates the seven columns Column0 to Column6 that the
        /// rest of the form addresses by name or index, and seeds 24 default products with
        /// read-only names and prices from the table below. Each listed name has a price entry, so
        /// each default row gets a price. Ends by filling the sold column, which is "0" for every
        /// row because stock, inbound and remaining are still blank.
        /// </summary>
        private void InitializeDataGridView()
        {
            dataGridView.DefaultCellStyle.Font = new Font("宋体", 12, FontStyle.Bold);
            dataGridView.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            // Clearing columns also discards any rows, including a 合计 row.
            dataGridView.Columns.Clear();
            dataGridView.Rows.Clear();

            // Column order is the CSV order: name, stock, inbound, remaining, sold, price, amount;
            // the save writes cells by index and the loaders read them back by the same positions.
            dataGridView.Columns.Add("Column0", "名称");
            dataGridView.Columns.Add("Column1", "库存");
            dataGridView.Columns.Add("Column2", "入库");
            dataGridView.Columns.Add("Column3", "剩余");
            dataGridView.Columns.Add("Column4", "出售");
            dataGridView.Columns.Add("Column5", "单价");
            dataGridView.Columns.Add("Column6", "结算金额");
            // Widths sum to 132 + 6 × 100 = 732 pixels.
            dataGridView.Columns["Column0"].Width = 132;
            dataGridView.Columns["Column1"].Width = 100;
            dataGridView.Columns["Column2"].Width = 100;
            dataGridView.Columns["Column3"].Width = 100;
            dataGridView.Columns["Column4"].Width = 100;
            dataGridView.Columns["Column5"].Width = 100;
            dataGridView.Columns["Column6"].Width = 100;

            // 添加新的默认商品名称列表 默认名称 默认顺序
            string[] productNames = new string[]
            {
                "瑞丽江", "玻璃瓶","云南山泉","小可乐","大可乐","苏打水","薄荷水","椰汁","加多宝","红牛",
                "脉动", "啤酒", "小乔","松子酒", "劲酒","娃哈哈", "红茶、绿茶","大荞酒","元气森林","农夫苏打水",
                "AD钙奶","豆奶","木瓜水","龟苓膏"
            };

            // 列头的设置
            dataGridView.ColumnHeadersHeight = 45; // 设置列头高度为更高的值

            dataGridView.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter; // 设置列头文本居中
            dataGridView.ColumnHeadersDefaultCellStyle.Font = new Font("宋体", 14, FontStyle.Bold); // 设置列头字体样式为粗体

            dataGridView.ColumnHeadersDefaultCellStyle.WrapMode = DataGridViewTriState.False;
            // The template height applies to rows added after this point.
            dataGridView.RowTemplate.Height = 20;
            dataGridView.AllowUserToResizeColumns = false;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;

            // 按默认名称逐行添加商品
            foreach (string productName in productNames)
            {
                // Rows.Add with one value fills only Column0; the other cells start as null.
                int rowIndex = dataGridView.Rows.Add(new object[] { productName });
                dataGridView.Rows[rowIndex].Cells[0].ReadOnly = true;

                // 其次传输映射字典进入单价列
                Dictionary<string, string> productPricesDict = new Dictionary<string, string>
            {
                { "瑞丽江", "3元" },
                { "玻璃瓶", "2.5元" },
                { "云南山泉", "2元" },
                { "小可乐", "2.5元" },
                { "大可乐", "3元" },
                { "苏打水", "3元" },
                { "薄荷水", "2元" },
                { "椰汁", "5元" },
                { "加多宝", "5元" },
                { "红牛", "6元" },
                { "脉动", "5元" },
                { "啤酒", "5元" },
                { "小乔", "5元" },
                { "松子酒", "6元" },
                { "劲酒", "15元" },
                { "娃哈哈", "2元" },
                { "红茶、绿茶", "3元" },
                { "大荞酒", "7元" },
                { "元气森林", "5元" },
                { "农夫苏打水", "4元" },
                { "AD钙奶", "5元" },
                { "豆奶", "5元" },
                { "木瓜水", "4元" },
                { "龟苓膏", "6元" }
            };
                if (productPricesDict.ContainsKey(productName))
                {
                    // Prices are stored as text ending in 元, which CalculateSettlementAmount
                    // strips before parsing.
                    dataGridView.Rows[rowIndex].Cells["Column5"].Value = productPricesDict[productName]; // "Column5" 是单价列的标识 使用字典映射到 "Column5" 列
                    dataGridView.Rows[rowIndex].Cells["Column5"].Style.Font = new Font("宋体", 12, FontStyle.Bold);
                    dataGridView.Rows[rowIndex].Cells["Column5"].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    dataGridView.Rows[rowIndex].Cells["Column5"].ReadOnly = true;
                }
            }
            // 初始化 "出售" 列
            CalculateSoldColumn();
        }
        /// <summary>
        /// Shows the entry panel and hides the grey cover, the same end state as a correct password
        /// in ReconciliationButton_Click.
        /// </summary>
        private void DataEntryButton_Click(object sender, EventArgs e)
        {
            // 切换到数据录入界面
            dataEntryPanel.Visible = true;
            reconciliationPanel.Visible = false;
        }

        /// <summary>
        /// Opens PasswordInputForm and, only when OK is pressed and the entry equals the
        /// constructor's password, hides the grey cover panel so the amount boxes show. Cancel and
        /// a wrong entry both lead to the same wrong-password message.
        /// </summary>
        private void ReconciliationButton_Click(object sender, EventArgs e)
        {
            // 创建一个新的 PasswordInputForm 实例
            PasswordInputForm passwordInputForm = new PasswordInputForm();//密码输入窗口

            // 显示 PasswordInputForm 窗体，并检查是否点击了“确定”按钮、密码是否正确
            if (passwordInputForm.ShowDialog() == DialogResult.OK && passwordInputForm.Password == password)
            {
                // 如果点击了“确定”按钮且密码正确，则揭开对账数字
                dataEntryPanel.Visible = true;
                reconciliationPanel.Visible = false;
            }
            else
            {
                // 如果点击了“取消”按钮或密码错误，显示一个消息框
                MessageBox.Show("密码错误，请重新输入。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Shows both panels; at start-up this leaves the cover panel over the amount area.
        /// </summary>
        private void ShowDataEntryPanel()
        {
            dataEntryPanel.Visible = true;
            reconciliationPanel.Visible = true;
        }

        private void DataGridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
        }

        private void DataEntryPanel_SizeChanged(object sender, EventArgs e)
        {

        }
        // 删除操作后的逻辑单元
        private void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)//删除操作后的逻辑单元
        {
            // Cancelling drops the operation that raised the error, and handling the event keeps
            // the grid from showing its default error dialog.
            e.Cancel = true;
        }                

        /// <summary>
        /// Appends the name, without .csv, of each CSV in dataSavePath to savedTablesComboBox
        /// without clearing it first, in the order Directory.GetFiles returns, which is not
        /// guaranteed to be sorted. A missing folder is created and the list stays empty.
        /// </summary>
        private void LoadSavedTables()
        {
            if (!Directory.Exists(dataSavePath))//遍历目录中的文件名并返回 根据目录浏览方式进行打开
            {
                Directory.CreateDirectory(dataSavePath);
            }
            else
            {
                string[] files = Directory.GetFiles(dataSavePath, "*.csv");
                foreach (string file in files)
                {
                    string tabName = Path.GetFileNameWithoutExtension(file);
                    savedTablesComboBox.Items.Add(tabName);
                }
            }
        }
        // 选项切换时自动会把前边文件名打开 接一个文件路径并跳过累计行数量的循环
        private void savedTablesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reads the chosen CSV and restores the form: amountTextBox1 from the 数据库合计金额 column,
            // consumptionTextBox and txtRemark from the first data line, the second grid via
            // LoadClassDataFromFile, the product grid from every non-total line, and the three
            // combo boxes from the shift, cashier and petty-cash fields, selecting the first value
            // of each. Ends with CalculateSettlementAmount so amounts and the 合计 row match the
            // loaded counts.
            if (savedTablesComboBox.SelectedIndex >= 0)
            {
                string fileName = savedTablesComboBox.SelectedItem.ToString();
                string filePath = Path.Combine(dataSavePath, fileName + ".csv");//路径叠加——工作目录\保存文件路径\前边日期+文件格式

                // If the file no longer exists nothing happens and the form keeps its current
                // data.
                if (File.Exists(filePath))//首先判别文件是否存在，不存在则弹出报错提示 文件找不到
                {
                    try
                    {
                        // Read once as UTF-8; these lines feed all the restores below, while
                        // LoadClassDataFromFile reads the file again on its own.
                        string[] lines = File.ReadAllLines(filePath, Encoding.UTF8);//读取文件内容 对接数据格式utf-8

                        // 同步抓取 amountTextBox1 | consumptionTextBox | 备注字段 的赋值

                        // 从首行搜索到全文字符串类型给 amountTextBox1的值启用字符形式
                        if (amountTextBox1 != null)
                        {
                            // 读取文件的各行
                            if (lines.Length > 0)
                            {
                                // 分割首行 得到各列表头
                                string[] headers = lines[0].Split(',');

                                // 找到<<数据库合计金额 >>的列
                                int amountColumnIndex = -1;
                                // Columns are found by header name rather than position, so the
                                // restore works as long as the header text matches exactly after
                                // trimming.
                                for (int i = 0; i < headers.Length; i++)
                                {
                                    if (headers[i].Trim() == "数据库合计金额")
                                    {
                                        amountColumnIndex = i;
                                        break;
                                    }
                                }

                                // 确保找到目标列
                                if (amountColumnIndex != -1)
                                {
                                    // 读取目标列的值
                                    for (int lineIndex = 1; lineIndex < lines.Length; lineIndex++)
                                    {
                                        // Every data line is examined and the last parseable value
                                        // wins; the save fills this column on the first line only,
                                        // so the empty fields on other lines leave the box
                                        // unchanged.
                                        string[] values = lines[lineIndex].Split(',');
                                        if (values.Length > amountColumnIndex)
                                        {
                                            string amountText = values[amountColumnIndex].Trim();
                                            // 从字符串中提取数字部分
                                            string numericAmountText = System.Text.RegularExpressions.Regex.Replace(amountText, @"[^0-9.]", "");
                                            // Only digits and dots survive the regex above, so
                                            // "1234.5元" becomes 1234.5; the value is parsed as a
                                            // double and written back with double formatting.
                                            if (double.TryParse(numericAmountText, out double amount))
                                            {
                                                amountTextBox1.Text = amount.ToString();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("未找到表头为 '数据库合计金额' 的列，请检查文件格式。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                MessageBox.Show("文件为空，请检查文件内容。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }

                        // lines.Length > 1 requires at least one data line; with only a header the
                        // box keeps its text.
                        if (consumptionTextBox != null && lines.Length > 1)//回显 consumptionTextBox 的内容
                        {
                            // 解析表头
                            string[] headers = lines[0].Split(',');

                            // 查找某个表头
                            int consumptionHeaderIndex = -1;
                            for (int i = 0; i < headers.Length; i++)
                            {
                                if (headers[i].Trim() == "textBox20数据")
                                {
                                    consumptionHeaderIndex = i;
                                    break;
                                }
                            }

                            // 如果找到了目标列
                            if (consumptionHeaderIndex != -1)
                            {
                                // 确保至少还有一行数据
                                if (lines.Length > 1)
                                {
                                    // 解析第二行
                                    string[] values = lines[1].Split(',');

                                    // 确保第二行有足够的列
                                    if (values.Length > consumptionHeaderIndex)
                                    {
                                        // The value sits on the first data line because the save
                                        // writes consumption only there; quotes added on save
                                        // around values with commas are trimmed.
                                        string consumptionContent = values[consumptionHeaderIndex].Trim(new char[] { '"' });
                                        consumptionTextBox.Text = consumptionContent;
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("未找到表头为 'textBox20数据' 的列，请检查文件格式。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }

                        // 备注字段
                        TextBox remarkTextBox = dataEntryPanel.Controls
                                 .OfType<TextBox>() // 筛选出 TextBox 控件
                                 .FirstOrDefault(t => t.Name == "txtRemark"); // 直接使用 FirstOrDefault 的第二个重载

                        // Same header lookup for the remark column, which the save also writes on
                        // the first data line only.
                        if (remarkTextBox != null && lines.Length > 1)   // 检查 remarkTextBox 是否为 null
                        {
                            // 解析表头
                            // 假设lines数组包含了CSV文件的所有行
                            string[] headers = lines[0].Split(',');

                            // 查找某个表头
                            int remarkHeaderIndex = -1;
                            // 遍历headers数组以找到"备注文本框数据"的索引
                            for (int i = 0; i < headers.Length; i++)
                            {
                                if (headers[i].Trim() == "备注文本框数据") // "备注文本框数据"
                                {
                                    remarkHeaderIndex = i;
                                    break;
                                }
                            }
                            if (remarkHeaderIndex != -1)
                            {
                                // 确保至少还有一行数据
                                if (lines.Length > 1)
                                {
                                    // 解析第二行
                                    string[] values = lines[1].Split(',');

                                    // 确保第二行有足够的列
                                    if (values.Length > remarkHeaderIndex)
                                    {
                                        string remarkContent = values[remarkHeaderIndex].Trim(new char[] { '"' });
                                        remarkTextBox.Text = remarkContent; // 将值赋给 TextBox
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("未找到表头为 '备注文本框数据' 的列，请检查文件格式。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        // 其次读取CSV文件并将数据添加到DataGridView
                        dataGridView.Rows.Clear();//清除指定的DataGridView控件中的所有行
                        // The grid was cleared just before, so the product rows and the
                        // second-grid rows are both rebuilt from this one file.
                        bool isHeader = true;
                        // Refills the second grid from the eleventh and twelfth fields of each
                        // line; an exception there skips the rest of this restore through the
                        // catch below.
                        LoadClassDataFromFile(filePath);

                        HashSet<string> shifts = new HashSet<string>();
                        HashSet<string> cashiers = new HashSet<string>();
                        HashSet<string> pettyCashes = new HashSet<string>();

                        // Every line after the header, except total lines, becomes a product row.
                        foreach (var line in lines)
                        {
                            if (isHeader)
                            {
                                isHeader = false;
                                continue;
                            }

                            string[] parts = line.Split(',');
                            if (parts.Length > 0 && parts[0].Trim() == "合计")
                            {
                                continue;
                            }

                            if (parts.Length > 0)
                            {
                                // Values are written as loaded, so Column6 shows the saved amount
                                // until CalculateSettlementAmount overwrites it at the end.
                                int newRowIndex = dataGridView.Rows.Add();
                                for (int i = 0; i < Math.Min(parts.Length, dataGridView.Columns.Count); i++)
                                {
                                    string value = parts[i].Trim(new char[] { '"' });
                                    dataGridView.Rows[newRowIndex].Cells[i].Value = value;
                                }

                                dataGridView.Rows[newRowIndex].Cells[0].Style.Font = new Font("宋体", 12, FontStyle.Bold);
                                dataGridView.Rows[newRowIndex].Cells[0].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                dataGridView.Rows[newRowIndex].Cells[0].ReadOnly = true;

                                if (dataGridView.Columns.Contains("Column5"))
                                {
                                    dataGridView.Rows[newRowIndex].Cells["Column5"].Style.Font = new Font("宋体", 12, FontStyle.Bold);
                                    dataGridView.Rows[newRowIndex].Cells["Column5"].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                                    dataGridView.Rows[newRowIndex].Cells["Column5"].ReadOnly = true;
                                }

                                if (dataGridView.Columns.Contains("Column6"))
                                {                                    
                                    dataGridView.Rows[newRowIndex].Cells["Column6"].ReadOnly = true;
                                }
                            }

                            // Shift, cashier and petty cash come from the eighth to tenth fields
                            // of any line with at least ten fields.
                            if (parts.Length >= 10)
                            {
                                string shift = parts[7].Trim('"');
                                string cashier = parts[8].Trim('"');
                                string pettyCash = parts[9].Trim('"');

                                shifts.Add(shift);
                                cashiers.Add(cashier);
                                pettyCashes.Add(pettyCash);
                            }
                        }

                        // The preset shift and petty-cash choices and the names from the cashier
                        // file are replaced by the values found in the file.
                        shiftComboBox.Items.Clear();
                        cashierComboBox.Items.Clear();
                        pettyCashComboBox.Items.Clear();

                        foreach (var shift in shifts)
                        {
                            shiftComboBox.Items.Add(shift);
                        }
                        foreach (var cashier in cashiers)
                        {
                            cashierComboBox.Items.Add(cashier);
                        }
                        foreach (var pettyCash in pettyCashes)
                        {
                            pettyCashComboBox.Items.Add(pettyCash);
                        }

                        // Selecting the first value means a following save writes these restored
                        // values again.
                        if (shiftComboBox.Items.Count > 0)
                        {
                            shiftComboBox.SelectedIndex = 0;
                        }
                        if (cashierComboBox.Items.Count > 0)
                        {
                            cashierComboBox.SelectedIndex = 0;
                        }
                        if (pettyCashComboBox.Items.Count > 0)
                        {
                            pettyCashComboBox.SelectedIndex = 0;
                        }

                        // Recomputes amounts and the 合计 row from the loaded sold and price cells.
                        CalculateSettlementAmount();
                    }
                    catch (FileNotFoundException)
                    {
                        // The specific FileNotFoundException is caught before the general
                        // Exception, which covers all other failures, including those from
                        // LoadClassDataFromFile.
                        MessageBox.Show("未找到所选的文件，请检查文件路径和文件名。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("读取文件时出现错误: " + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }          

        //专弄总和 动态总和
        public decimal GetTotalAmountFromDataGridView()
        {
            // Same first-total-row lookup as GetSettlementAmountFromTotalRow, using index 6
            // directly; returns 0 when no total row parses.
            decimal totalAmount = 0;
            foreach (DataGridViewRow row in dataGridView.Rows)
            {
                if (row.Cells[0].Value?.ToString() == "合计")
                {
                    // TrimEnd removes every trailing 元, so "1250元" parses as 1250.
                    if (row.Cells[6].Value != null && decimal.TryParse(row.Cells[6].Value.ToString().TrimEnd('元'), out decimal amount))
                    {
                        totalAmount = amount;
                        break;
                    }
                }
            }
            return totalAmount;
        }

        /// <summary>
        /// Clears the second grid and refills it from the fields at index 10 and 11 (支出 and 金额 in
        /// the saved header) of each data line with at least 12 fields, adding one row per such
        /// line even when both fields are empty. When the second grid cannot be found the file is
        /// not read.
        /// </summary>
        private void LoadClassDataFromFile(string filePath)
        {
            Console.WriteLine("开始加载文件: " + filePath);

            // 找到 Class1 的 DataGridView
            DataGridView class1DataGridView = null;
            if (dataEntryPanel != null)
            {
                class1DataGridView = Class1.GetDataGridView(dataEntryPanel);
            }
            if (class1DataGridView != null)
            {
                // 清空 Class1 的 DataGridView
                class1DataGridView.Rows.Clear();

                // 读取文件内容
                string[] lines = File.ReadAllLines(filePath, Encoding.UTF8);

                // 从第二行开始读取数据（跳过标题行）
                for (int lineIndex = 1; lineIndex < lines.Length; lineIndex++)
                {
                    // Plain comma split; the field positions assume the 15-field layout written by
                    // SaveMultipleDataGridViewsToFile.
                    string[] values = lines[lineIndex].Split(',');

                    // 确保有足够的列数
                    if (values.Length >= 12)
                    {
                        // 读取第11列和第12列
                        string expenseValue = values[10].Trim('"');
                        string amountValue = values[11].Trim('"');

                        // 将值复制到 Class1 的 DataGridView
                        class1DataGridView.Rows.Add(expenseValue, amountValue);


                        Console.WriteLine($"添加数据: 支出={expenseValue}, 金额={amountValue}");
                    }
                }
            }
            Console.WriteLine("文件加载完成");
        }

        /// <summary>
        /// Returns dataSavePath plus the selected name plus ".csv", or null when nothing is
        /// selected; it does not check that the file exists.
        /// </summary>
        public string GetSelectedFilePath()
        {
            if (savedTablesComboBox.SelectedIndex >= 0)
            {
                string fileName = savedTablesComboBox.SelectedItem.ToString();
                string filePath = Path.Combine(dataSavePath, fileName + ".csv");
                return filePath;
            }
            return null;
        }

        /// <summary>
        /// Saves the grids to the CSV named by the tabulation time, uploads it to the bucket with
        /// the bare file name as key, and refreshes the saved-table list. A save error stops
        /// everything with one message; an upload error is reported separately after the local save
        /// has already succeeded.
        /// </summary>
        private void SaveButton_Click(object sender, EventArgs e)
        {
            try
            {
                // 获取本地文件路径
                string fileName = tabulationDateTimePicker.Value.ToString("yyyy年MM月dd日HH点mm分ss秒") + ".csv";
                // Has to match the name built in SaveMultipleDataGridViewsToFile; this copy is
                // only used to check and upload the file just written.
                string fullPath = Path.Combine(dataSavePath, fileName);

                // 确保本地保存目录存在
                if (!Directory.Exists(dataSavePath))
                {
                    // Created here because SaveMultipleDataGridViewsToFile writes without creating
                    // the folder.
                    Directory.CreateDirectory(dataSavePath);
                }

                // 执行保存操作
                SaveMultipleDataGridViewsToFile();
                // Success is reported before the upload, so it appears even when the upload then
                // fails.
                MessageBox.Show("数据保存成功！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // 检查本地文件是否存在
                if (File.Exists(fullPath))
                {                    
                    // 上传到OSS
                    try
                    {
                        // PutObject with an existing key overwrites that object, so saving the
                        // same tabulation time again replaces both the local and the bucket copy.
                        ossClient.PutObject(bucketName, fileName, fullPath);
                        MessageBox.Show("文件上传到OSS成功！");
                        // The list is refreshed only after a successful upload; after an upload
                        // error the new file shows up at the next refresh.
                        UpdateSavedTablesComboBox();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("文件上传到OSS失败：" + ex.Message);
                    }
                }
                else
                {
                    MessageBox.Show("本地文件不存在，无法上传到OSS！");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("数据保存失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Clears and refills savedTablesComboBox from the CSV names in dataSavePath, which drops
        /// the current selection; unlike LoadSavedTables it does not create an absent folder.
        /// </summary>
        private void UpdateSavedTablesComboBox()
        {
            // 清空现有的缓存数据
            savedTablesComboBox.Items.Clear();

            // 重新加载最新的数据
            if (Directory.Exists(dataSavePath))
            {
                string[] files = Directory.GetFiles(dataSavePath, "*.csv");
                foreach (string file in files)
                {
                    string tabName = Path.GetFileNameWithoutExtension(file);
                    savedTablesComboBox.Items.Add(tabName);
                }
            }
        }

        /// <summary>
        /// Two-way sync by name between the local *.csv files and all object keys in the bucket:
        /// local files with no matching key are uploaded, and keys with no matching local file are
        /// downloaded into dataSavePath. Files present on both sides are left alone even if their
        /// contents differ. Each per-file failure is shown and the rest continue; a failure listing
        /// the folder or the bucket ends the run with one message.
        /// </summary>
        private void UpdateDataButton_Click(object sender, EventArgs e)
        {
            try
            {
                // 获取本地文件列表
                string[] localFiles = Directory.GetFiles(dataSavePath, "*.csv");
                // Names only, without the folder, so they compare directly with bucket keys.
                List<string> localFileNames = new List<string>();
                foreach (string localFile in localFiles)
                {
                    localFileNames.Add(Path.GetFileName(localFile));
                }

                // 获取OSS文件列表（每次只列出一页，从 NextMarker 接着列出下一页）
                ListObjectsRequest listObjectsRequest = new ListObjectsRequest(bucketName);
                ObjectListing objectListing;
                List<string> ossFileNames = new List<string>();
                do
                {
                    // Each call returns one page of keys; the request's Marker moves to NextMarker
                    // and the loop repeats while IsTruncated reports more pages.
                    objectListing = ossClient.ListObjects(listObjectsRequest);
                    foreach (OssObjectSummary ossObject in objectListing.ObjectSummaries)
                    {
                        ossFileNames.Add(ossObject.Key);
                    }
                    listObjectsRequest.Marker = objectListing.NextMarker;
                } while (objectListing.IsTruncated);

                // 将本地比云端多的文件同步到云端
                foreach (string localFileName in localFileNames)
                {
                    // List.Contains is an exact, case-sensitive string match.
                    if (!ossFileNames.Contains(localFileName))
                    {
                        string localFilePath = Path.Combine(dataSavePath, localFileName);
                        try
                        {
                            ossClient.PutObject(bucketName, localFileName, localFilePath);
                            MessageBox.Show("本地文件 " + localFileName + " 上传到OSS成功！");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("本地文件 " + localFileName + " 上传到OSS失败：" + ex.Message);
                        }
                    }
                }

                // 将云端比本地多的文件同步到本地
                foreach (string ossFileName in ossFileNames)
                {
                    if (!localFileNames.Contains(ossFileName))
                    {
                        try
                        {
                            string downloadPath = Path.Combine(dataSavePath, ossFileName);
                            // Keys can contain path parts such as "../"; a key that would resolve
                            // outside dataSavePath is refused before anything is written.
                            if (!IsPathUnderFolder(dataSavePath, downloadPath))
                            {
                                MessageBox.Show("云端文件 " + ossFileName + " 下载到本地失败：文件名无效");
                                continue;
                            }
                            // The object's content is copied in 4096-byte chunks into a new or
                            // truncated local file, and both streams are disposed by the using
                            // blocks even when copying fails.
                            using (OssObject obj = ossClient.GetObject(bucketName, ossFileName))
                            {
                                using (FileStream fileStream = new FileStream(downloadPath, FileMode.Create))
                                {
                                    byte[] buffer = new byte[4096];
                                    int bytesRead;
                                    while ((bytesRead = obj.Content.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        fileStream.Write(buffer, 0, bytesRead);
                                    }
                                }
                            }                            
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("云端文件 " + ossFileName + " 下载到本地失败：" + ex.Message);
                        }
                    }
                }

                MessageBox.Show("数据更新完成！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                 // Refreshes the saved-table list so the downloaded files can be selected.
                 UpdateSavedTablesComboBox();
            }
            catch (Exception ex)
            {
                MessageBox.Show("数据更新失败：" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// True when path, fully resolved, lies inside folder. The folder gets a trailing separator
        /// first, so a sibling such as SavedData2 does not pass as inside SavedData. Example: the
        /// key "../a.csv" under "…\SavedData\" resolves to the parent folder and is rejected. The
        /// prefix test ignores case.
        /// </summary>
        private static bool IsPathUnderFolder(string folder, string path)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Disposes the designer container when disposing; controls added to the form's Controls
        /// collection are disposed by base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }        

        /// <summary>
        /// Creates components and sets a default 800 by 450 client size and "Form2" title; the
        /// constructor keeps the window maximised and replaces the title right after this call.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "Form2";
        }
    }   
}
