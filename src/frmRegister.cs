/*
 * Lets the user choose a local workspace folder and installs the launcher there. It copies the
 * running executable into that folder as Launcher.exe, rebuilds the Bin subfolder from two
 * embedded resources and starts the register program from it. The load handler proposes a default
 * path, the browse button replaces it, and the setup button performs the install and closes the
 * form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SuperMap.RealEstate.Launcher
{
	/// <summary>
	/// 工作区目录设置窗体
	/// </summary>
	public class frmRegister : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private FolderBrowserDialog folderBrowserDialog1;
        private Button buttonSetup;
        private Button buttonBrowser;
        private TextBox textBoxPath;
        private Label label1;
        private Button buttonClose;
        private Label label2;
        private GroupBox groupBox2;
        /// <summary>
        /// Initializes a new instance of the <see cref="frmRegister"/> class.
        /// </summary>
        public frmRegister()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void frmRegister_Load(object sender, System.EventArgs e)
		{
            // A base folder that already holds a Default subfolder is proposed as it is; otherwise
            // D:\ is used when it exists, else C:\, with a fixed subfolder appended.
            string _BaseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            this.Text += " v" + Application.ProductVersion;
            if (System.IO.Directory.Exists(_BaseDirectory + "Default"))
            {
                textBoxPath.Text = _BaseDirectory;
            }
            else
            {
                if (!System.IO.Directory.Exists(@"D:\"))
                {
                    textBoxPath.Text = @"C:\"
                    ;
                }
                else
                {
                    textBoxPath.Text = @"D:\";
                }
                textBoxPath.Text += @"SuperMap\RealEstate\";
            }
            folderBrowserDialog1.RootFolder = Environment.SpecialFolder.MyComputer;
            folderBrowserDialog1.Description = "请设置您的本地工作区目录。";
            folderBrowserDialog1.SelectedPath = textBoxPath.Text;
		}

        private void buttonBrowser_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK)
                return;
            textBoxPath.Text = folderBrowserDialog1.SelectedPath;
            // Paths are built by concatenation, so a trailing backslash is added, e.g. D:\Work
            // becomes D:\Work\ and the launcher copy goes to D:\Work\Launcher.exe.
            if (!textBoxPath.Text.EndsWith(@"\")) textBoxPath.Text += @"\";
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonSetup_Click(object sender, EventArgs e)
        {
            string _Value = textBoxPath.Text;
            if (!System.IO.Directory.Exists(_Value)) System.IO.Directory.CreateDirectory(_Value);
            // Copying is skipped when the form runs from the chosen folder's Launcher.exe, since
            // File.Copy onto the same file fails.
            if (System.Windows.Forms.Application.ExecutablePath != _Value + "Launcher.exe")
                System.IO.File.Copy(System.Windows.Forms.Application.ExecutablePath, _Value + "Launcher.exe", true);

            _Value += "Bin\\";
            // The whole Bin folder is deleted, so any earlier content is gone before the two
            // resources are written.
            if (System.IO.Directory.Exists(_Value)) System.IO.Directory.Delete(_Value, true);
            WriteResouceFile(_Value);
            // The register program is started with the "HideForm" argument, and this form then
            // closes.
            LaunchHelper.Start(_Value + "Launcher.Register.exe", new string[] { "HideForm"});
            Close();
        }
        /// <summary>
        /// 写入资源文件
        /// </summary>
        /// <param name="BaseDirectory"></param>
        public static void WriteResouceFile(string BaseDirectory)
        {
            WriteResouceFile(BaseDirectory, "Launcher.Register.exe");
            WriteResouceFile(BaseDirectory, "Launcher.Loading.exe");
        }
        /// <summary>
        /// 写入资源文件
        /// </summary>
        /// <param name="SourceName"></param>
        /// <param name="BaseDirectory"></param>
        public static void WriteResouceFile(string BaseDirectory, string SourceName)
        {
            // A resource is looked up as the fixed namespace prefix plus the file name; a missing
            // resource gives null, and reading its Length throws.
            System.IO.Stream stream1 = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SuperMap.RealEstate.Launcher.Resources." + SourceName);
            byte[] b = new byte[stream1.Length];
            stream1.Read(b, 0, b.Length);
            stream1.Close();
            if (!System.IO.Directory.Exists(BaseDirectory)) System.IO.Directory.CreateDirectory(BaseDirectory);
            // OpenOrCreate with write access starts writing at the beginning of the file.
            using (System.IO.FileStream fs = new System.IO.FileStream(BaseDirectory + SourceName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
            {
                fs.Write(b, 0, b.Length);
                fs.Close();
            }
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region InitializeComponent
        /// <summary>
        /// Designer layout: builds the controls, wires the Click and Load handlers and makes Setup
        /// and Close the form's Accept and Cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRegister));
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.buttonSetup = new System.Windows.Forms.Button();
            this.buttonBrowser = new System.Windows.Forms.Button();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonSetup
            // 
            this.buttonSetup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSetup.Location = new System.Drawing.Point(296, 125);
            this.buttonSetup.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.buttonSetup.Name = "buttonSetup";
            this.buttonSetup.Size = new System.Drawing.Size(75, 28);
            this.buttonSetup.TabIndex = 0;
            this.buttonSetup.Text = "确 定(&O)";
            this.buttonSetup.UseVisualStyleBackColor = true;
            this.buttonSetup.Click += new System.EventHandler(this.buttonSetup_Click);
            // 
            // buttonBrowser
            // 
            this.buttonBrowser.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.buttonBrowser.Location = new System.Drawing.Point(361, 31);
            this.buttonBrowser.Name = "buttonBrowser";
            this.buttonBrowser.Size = new System.Drawing.Size(75, 25);
            this.buttonBrowser.TabIndex = 0;
            this.buttonBrowser.Text = "浏 览(&B)...";
            this.buttonBrowser.UseVisualStyleBackColor = true;
            this.buttonBrowser.Click += new System.EventHandler(this.buttonBrowser_Click);
            // 
            // textBoxPath
            // 
            this.textBoxPath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxPath.Location = new System.Drawing.Point(101, 32);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.ReadOnly = true;
            this.textBoxPath.Size = new System.Drawing.Size(254, 39);
            this.textBoxPath.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(24, 35);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(140, 31);
            this.label1.TabIndex = 3;
            this.label1.Text = "工作区目录:";
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(377, 125);
            this.buttonClose.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 28);
            this.buttonClose.TabIndex = 1;
            this.buttonClose.Text = "关 闭(&C)";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 104);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(460, 93);
            this.label2.TabIndex = 5;
            this.label2.Text = "设置您的本地工作区目录。\r\n1、点击“浏览”按钮，选择工作区目录；\r\n2、点击“确定”按钮，设置工作区目录；";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.groupBox2.Controls.Add(this.textBoxPath);
            this.groupBox2.Controls.Add(this.buttonBrowser);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(16, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(20, 10, 20, 3);
            this.groupBox2.Size = new System.Drawing.Size(456, 79);
            this.groupBox2.TabIndex = 7;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "设置";
            // 
            // frmRegister
            // 
            this.AcceptButton = this.buttonSetup;
            this.AutoScaleDimensions = new System.Drawing.SizeF(14F, 31F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(484, 181);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSetup);
            this.Controls.Add(this.groupBox2);
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRegister";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "安装配置客户端扩展-星河科技";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.frmRegister_Load);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
