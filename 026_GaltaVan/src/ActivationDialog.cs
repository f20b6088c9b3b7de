/*
 * Provides the dialog shown when a support subscription has expired, and a CRC-32 hash class. The
 * caller sets the header text with SetSubscriptionIsExpired and preselects a radio option through
 * CheckedMode. After OK is accepted, the caller reads CheckedMode, ResumeDuringExpired and RegKey.
 * Before closing, OK raises UseModeChanged so a subscriber can keep the dialog open by setting
 * Cancel. Crc32 plugs into HashAlgorithm: Initialize loads the seed, HashCore folds each block
 * through a 256-entry table, and HashFinal complements the running value and emits it as four
 * big-endian bytes.
 */
#pragma warning disable 1591

using System;
using System.ComponentModel;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using System.Drawing;

public class ActivationDialog : Form, IActivationDialog
{
    /// <summary>
    /// Backing delegate for UseModeChanged. OKButton_Click invokes it, and the event accessors
    /// replace it atomically.
    /// </summary>
    private System.ComponentModel.CancelEventHandler UseCanceled;

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private LabelControl headerLabel;
    private Button OKButton;
    private CheckEdit renewCheckEdit;
    private CheckEdit buyCheckEdit;
    private LabelControl radioLabel;
    private LabelControl regNoteLabel;
    private LabelControl regEmailLabel;
    private LinkLabel labelInternetLink;
    private TextEdit regKeyTextEdit;
    private LabelControl regTipsLabel;
    private CheckEdit continueCheckEdit;
    private CheckEdit resumeCheckEdit;
    private PanelControl bottomPanel;
    private LabelControl regLabel;
    
    private CheckEdit tryCheckEdit;
    
    public ActivationDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A null date gives a generic sentence. Otherwise the date is formatted with the invariant
    /// culture, so the month abbreviation is English in any locale. The bold tags depend on
    /// headerLabel allowing HTML strings.
    /// </summary>
    public void SetSubscriptionIsExpired(DateTime? expiryDate)
    {
        if (expiryDate != null)
        {
            headerLabel.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Your support and upgrades subscription expired on <b>{0:MMM d, yyyy}</b>. To continue to get support"
                + " and version upgrades, you need to renew the subscription.", expiryDate);
        }
        else
        {
            headerLabel.Text = "Your support and upgrades subscription has expired. To continue to"
                + " get support and version upgrades, you need to renew the subscription.";
        }
    }

    /// <summary>
    /// The four check edits share radio group 0, so normally only one is checked. The getter tests
    /// Buy, Renew and Trial in that order and falls back to Continue when none of them is checked.
    /// The setter checks only the matching edit and leaves the group to clear the others; a value
    /// outside the four cases changes nothing.
    /// </summary>
    public Mode CheckedMode
    {
        get
        {
            if (buyCheckEdit.Checked)
                return Mode.Buy;
            if (renewCheckEdit.Checked)
                return Mode.Renew;
            if (tryCheckEdit.Checked)
                return Mode.Trial;
            return Mode.Continue;
        }
        set
        {
            switch (value)
            {
                case Mode.Buy:
                    buyCheckEdit.Checked = true;
                    break;
                case Mode.Renew:
                    renewCheckEdit.Checked = true;
                    break;
                case Mode.Continue:
                    this.continueCheckEdit.Checked = true;
                    break;
                case Mode.Trial:
                    tryCheckEdit.Checked = true;
                    break;
            }
        }
    }

    public bool ResumeDuringExpired
    {
        get
        {
            // True whenever an option other than Continue is chosen. With Continue chosen it is
            // the inverse of the Remind me later box, so Continue with that box checked gives
            // false.
            return CheckedMode != Mode.Continue || !resumeCheckEdit.Checked;
        }
        set
        {
            resumeCheckEdit.Checked = !value;
        }
    }

    public bool PromptAtDaily
    {
        get
        {
            return false;
        }
        set
        {
        }
    }

    /// <summary>
    /// Setting enables or disables both the renewal radio and the key box together, but the getter
    /// reads only the radio.
    /// </summary>
    public bool EnableRenew
    {
        get
        {
            return renewCheckEdit.Enabled;
        }
        set
        {
            this.renewCheckEdit.Enabled = value;
            this.regKeyTextEdit.Enabled = value;
        }
    }

    /// <summary>
    /// The key box uses a regex mask of six hyphen-separated groups of four characters, which
    /// constrains typed input to that shape.
    /// </summary>
    public string RegKey
    {
        get
        {
            return regKeyTextEdit.Text;
        }
        set
        {
            regKeyTextEdit.Text = value;
        }
    }

    /// <summary>
    /// Adding and removing use a compare-exchange loop. Each pass combines or removes the handler
    /// against a snapshot of the field and retries if another thread replaced the field in the
    /// meantime, so concurrent subscriptions are not lost.
    /// </summary>
    public event CancelEventHandler UseModeChanged
    {
        add
        {
            CancelEventHandler handler = this.UseCanceled;
            CancelEventHandler oldHandler;
            do
            {
                oldHandler = handler;
                CancelEventHandler newHandler = (CancelEventHandler)System.Delegate.Combine(oldHandler, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.UseCanceled, newHandler, oldHandler);
            } while (handler != oldHandler);
        }
        remove
        {
            CancelEventHandler handler = this.UseCanceled;
            CancelEventHandler oldHandler;
            do
            {
                oldHandler = handler;
                CancelEventHandler newHandler = (CancelEventHandler)System.Delegate.Remove(oldHandler, value);
                handler = System.Threading.Interlocked.CompareExchange(ref this.UseCanceled, newHandler, oldHandler);
            } while (handler != oldHandler);
        }
    }

    /// <summary>
    /// All subscribers share one CancelEventArgs. If any of them sets Cancel the dialog stays open;
    /// otherwise setting DialogResult ends a modal dialog with OK.
    /// </summary>
    private void OKButton_Click(object sender, System.EventArgs e)
    {
        CancelEventArgs ce = new CancelEventArgs();
        if (this.UseCanceled != null)
            UseCanceled(this, ce);

        if (!ce.Cancel)
            this.DialogResult = DialogResult.OK;
    }

    private void labelInternetLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        ActivationManager.NavigateToManagementPage();
    }
    
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // The designer container is released only on managed disposal, while base.Dispose runs in
        // both paths.
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActivationDialog));
            this.radioLabel = new DevExpress.XtraEditors.LabelControl();
            this.OKButton = new System.Windows.Forms.Button();
            this.buyCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.renewCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.regLabel = new DevExpress.XtraEditors.LabelControl();
            this.headerLabel = new DevExpress.XtraEditors.LabelControl();
            this.labelInternetLink = new System.Windows.Forms.LinkLabel();
            this.regEmailLabel = new DevExpress.XtraEditors.LabelControl();
            this.regKeyTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.regNoteLabel = new DevExpress.XtraEditors.LabelControl();
            this.continueCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.tryCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.resumeCheckEdit = new DevExpress.XtraEditors.CheckEdit();
            this.bottomPanel = new DevExpress.XtraEditors.PanelControl();
            this.regTipsLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.buyCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.renewCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.regKeyTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.continueCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tryCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.resumeCheckEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottomPanel)).BeginInit();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // radioLabel
            // 
            this.radioLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.radioLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.radioLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.radioLabel.Location = new System.Drawing.Point(30, 131);
            this.radioLabel.Name = "radioLabel";
            this.radioLabel.Size = new System.Drawing.Size(365, 13);
            this.radioLabel.TabIndex = 3;
            this.radioLabel.Text = "Use this option to open the online order page for .NET Memory Profiler.";
            // 
            // OKButton
            // 
            this.OKButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.OKButton.Location = new System.Drawing.Point(380, 15);
            this.OKButton.Name = "OKButton";
            this.OKButton.Size = new System.Drawing.Size(75, 23);
            this.OKButton.TabIndex = 11;
            this.OKButton.Text = "OK";
            this.OKButton.Click += new System.EventHandler(this.OKButton_Click);
            // 
            // buyCheckEdit
            // 
            this.buyCheckEdit.EditValue = true;
            this.buyCheckEdit.Location = new System.Drawing.Point(12, 114);
            this.buyCheckEdit.Name = "buyCheckEdit";
            this.buyCheckEdit.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.buyCheckEdit.Properties.Appearance.Options.UseFont = true;
            this.buyCheckEdit.Properties.Caption = "Purchase subscription renewal";
            this.buyCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.buyCheckEdit.Properties.RadioGroupIndex = ((short)(0));
            this.buyCheckEdit.Size = new System.Drawing.Size(231, 19);
            this.buyCheckEdit.TabIndex = 2;
            // 
            // renewCheckEdit
            // 
            this.renewCheckEdit.Location = new System.Drawing.Point(12, 157);
            this.renewCheckEdit.Name = "renewCheckEdit";
            this.renewCheckEdit.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.renewCheckEdit.Properties.Appearance.Options.UseFont = true;
            this.renewCheckEdit.Properties.Caption = "Enter support and upgrades renewal key";
            this.renewCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.renewCheckEdit.Properties.RadioGroupIndex = ((short)(0));
            this.renewCheckEdit.Size = new System.Drawing.Size(287, 19);
            this.renewCheckEdit.TabIndex = 4;
            this.renewCheckEdit.TabStop = false;
            // 
            // regLabel
            // 
            this.regLabel.AllowHtmlString = true;
            this.regLabel.Location = new System.Drawing.Point(14, 12);
            this.regLabel.Name = "regLabel";
            this.regLabel.Size = new System.Drawing.Size(292, 15);
            this.regLabel.TabIndex = 0;
            this.regLabel.Text = "<size=+1><b>Support and upgrades subscription has expired</b></size>";
            // 
            // headerLabel
            // 
            this.headerLabel.AllowHtmlString = true;
            this.headerLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.headerLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.headerLabel.Location = new System.Drawing.Point(14, 32);
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size(441, 28);
            this.headerLabel.TabIndex = 1;
            this.headerLabel.Text = "The support and upgrades subscription has expired on {0:MMM d, yyyy}. To continue" +
                " to get support and version upgrades, you need to renew the subscription. ";
            // 
            // labelInternetLink
            // 
            this.labelInternetLink.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelInternetLink.AutoSize = true;
            this.labelInternetLink.LinkArea = new System.Windows.Forms.LinkArea(31, 40);
            this.labelInternetLink.Location = new System.Drawing.Point(10, 42);
            this.labelInternetLink.Name = "labelInternetLink";
            this.labelInternetLink.Size = new System.Drawing.Size(372, 17);
            this.labelInternetLink.TabIndex = 13;
            this.labelInternetLink.TabStop = true;
            this.labelInternetLink.Text = "Manage your licenses online at https://licensing.example/LicenseManager";
            this.labelInternetLink.UseCompatibleTextRendering = true;
            this.labelInternetLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.labelInternetLink_LinkClicked);
            // 
            // regEmailLabel
            // 
            this.regEmailLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.regEmailLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.regEmailLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.regEmailLabel.Location = new System.Drawing.Point(30, 176);
            this.regEmailLabel.Name = "regEmailLabel";
            this.regEmailLabel.Size = new System.Drawing.Size(365, 13);
            this.regEmailLabel.TabIndex = 5;
            this.regEmailLabel.Text = "Use this option if you have an subscription renewal key.";
            // 
            // regKeyTextEdit
            // 
            this.regKeyTextEdit.Location = new System.Drawing.Point(28, 195);
            this.regKeyTextEdit.Name = "regKeyTextEdit";
            this.regKeyTextEdit.Properties.Mask.EditMask = "[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}-[0-9aA-Z]{4}";
            this.regKeyTextEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.RegEx;
            this.regKeyTextEdit.Properties.Mask.ShowPlaceHolders = false;
            this.regKeyTextEdit.Size = new System.Drawing.Size(255, 20);
            this.regKeyTextEdit.TabIndex = 6;
            // 
            // regNoteLabel
            // 
            this.regNoteLabel.AllowHtmlString = true;
            this.regNoteLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.regNoteLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.regNoteLabel.Location = new System.Drawing.Point(14, 66);
            this.regNoteLabel.Name = "regNoteLabel";
            this.regNoteLabel.Size = new System.Drawing.Size(441, 42);
            this.regNoteLabel.TabIndex = 14;
            this.regNoteLabel.Text = resources.GetString("regNoteLabel.Text");
            // 
            // continueCheckEdit
            // 
            this.continueCheckEdit.Location = new System.Drawing.Point(12, 276);
            this.continueCheckEdit.Name = "continueCheckEdit";
            this.continueCheckEdit.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.continueCheckEdit.Properties.Appearance.Options.UseFont = true;
            this.continueCheckEdit.Properties.Caption = "Continue without renewing";
            this.continueCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.continueCheckEdit.Properties.RadioGroupIndex = ((short)(0));
            this.continueCheckEdit.Size = new System.Drawing.Size(395, 19);
            this.continueCheckEdit.TabIndex = 15;
            this.continueCheckEdit.TabStop = false;
            // 
            // tryCheckEdit
            // 
            this.tryCheckEdit.Location = new System.Drawing.Point(12, 221);
            this.tryCheckEdit.Name = "tryCheckEdit";
            this.tryCheckEdit.Properties.Appearance.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold);
            this.tryCheckEdit.Properties.Appearance.Options.UseFont = true;
            this.tryCheckEdit.Properties.Caption = "Enter registration key";
            this.tryCheckEdit.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this.tryCheckEdit.Properties.RadioGroupIndex = ((short)(0));
            this.tryCheckEdit.Size = new System.Drawing.Size(200, 19);
            this.tryCheckEdit.TabIndex = 18;
            this.tryCheckEdit.TabStop = false;
            // 
            // resumeCheckEdit
            // 
            this.resumeCheckEdit.Location = new System.Drawing.Point(30, 295);
            this.resumeCheckEdit.Name = "resumeCheckEdit";
            this.resumeCheckEdit.Properties.Caption = "Remind me later";
            this.resumeCheckEdit.Size = new System.Drawing.Size(271, 19);
            this.resumeCheckEdit.TabIndex = 16;
            // 
            // bottomPanel
            // 
            this.bottomPanel.Appearance.BackColor = System.Drawing.SystemColors.Control;
            this.bottomPanel.Appearance.Options.UseBackColor = true;
            this.bottomPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.bottomPanel.Controls.Add(this.OKButton);
            this.bottomPanel.Controls.Add(this.labelInternetLink);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(0, 323);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(473, 60);
            this.bottomPanel.TabIndex = 17;
            // 
            // regTipsLabel
            // 
            this.regTipsLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.regTipsLabel.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.regTipsLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.regTipsLabel.Location = new System.Drawing.Point(30, 242);
            this.regTipsLabel.Name = "regTipsLabel";
            this.regTipsLabel.Size = new System.Drawing.Size(365, 33);
            this.regTipsLabel.TabIndex = 19;
            this.regTipsLabel.Text = "Use this option if you have a new license registration key, or if you have an eval" +
                "uation extension key.";
            // 
            // ActivationDialog
            // 
            this.AcceptButton = this.OKButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(473, 383);
            this.Controls.Add(this.regEmailLabel);
            this.Controls.Add(this.regTipsLabel);
            this.Controls.Add(this.regNoteLabel);
            this.Controls.Add(this.regKeyTextEdit);
            this.Controls.Add(this.regLabel);
            this.Controls.Add(this.headerLabel);
            this.Controls.Add(this.radioLabel);
            this.Controls.Add(this.buyCheckEdit);
            this.Controls.Add(this.renewCheckEdit);
            this.Controls.Add(this.continueCheckEdit);
            this.Controls.Add(this.tryCheckEdit);
            this.Controls.Add(this.resumeCheckEdit);
            this.Controls.Add(this.bottomPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ActivationDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ".NET Memory Profiler";
            ((System.ComponentModel.ISupportInitialize)(this.buyCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.renewCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.regKeyTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.continueCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tryCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.resumeCheckEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bottomPanel)).EndInit();
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

    }
    #endregion

    /// <summary>
    /// Reachable only through IActivationDialog; it closes the form.
    /// </summary>
    void IActivationDialog.FormClose()
    {
        this.Close();
    }
}

public class Crc32 : System.Security.Cryptography.HashAlgorithm
{
    public const uint DefaultPolynomial = 0xedb88320;
    public const uint DefaultSeed = 0xffffffff;

    /// <summary>
    /// Holds the running CRC between HashCore calls, before the final complement.
    /// </summary>
    private uint hash;
    private uint seed; 
    private uint[] table;
    /// <summary>
    /// Shared by all instances, and filled only for the default polynomial.
    /// </summary>
    private static uint[] defaultTable;

    public Crc32()
    {
        table = InitializeTable( DefaultPolynomial );
        seed = DefaultSeed;
        // Runs here so that hash starts at the seed before the first HashCore.
        Initialize(); 
    }

    public Crc32(uint polynomial, uint seed)
    {
        table = InitializeTable(polynomial); 
        this.seed = seed;
        Initialize(); 
    }
    
    /// <summary>
    /// Resetting hash to the seed lets one instance hash several inputs in turn.
    /// </summary>
    public override void Initialize()
    {
        hash = seed;
    }

    protected override void HashCore(byte[] buffer, int start, int length)
    {
        hash = CalculateHash(table, hash, buffer, start, length);
    }

    protected override byte[] HashFinal()
    {
        // The register is complemented only on output, so HashCore keeps working on the raw value.
        byte[] hashBuffer = UInt32ToBigEndianBytes(~hash);
        this.HashValue = hashBuffer;
        return hashBuffer;
    }

    public override int HashSize
    {
        get { return 32; }
    }

    /// <summary>
    /// The static overloads return the complemented CRC as a uint rather than as bytes.
    /// </summary>
    public static uint Compute(byte[] buffer)
    {
        return ~CalculateHash(InitializeTable(DefaultPolynomial), DefaultSeed, buffer, 0, buffer.Length);
    }

    public static uint Compute(uint seed, byte[] buffer)
    {
        return ~CalculateHash(InitializeTable(DefaultPolynomial), seed, buffer, 0, buffer.Length);
    }

    public static uint Compute(uint polynomial, uint seed, byte[] buffer)
    {
        return ~CalculateHash(InitializeTable(polynomial), seed, buffer, 0, buffer.Length);
    }

    private static uint[] InitializeTable(uint polynomial)
    {
        if (polynomial == DefaultPolynomial && defaultTable != null)
            return defaultTable;

        uint[] createTable = new uint[256];
        // Each entry is the byte shifted right eight times, XORing the polynomial whenever a 1 bit
        // falls out. Entry 0 stays 0 because it has no set bit to shift.
        for (int i = 0; i < 256; i++)
        {
            uint entry = (uint)i;
            for (int j = 0; j < 8; j++)
                if ((entry & 1) == 1)
                    entry = (entry >> 1) ^ polynomial;
                else
                    entry = entry >> 1;
            createTable[i] = entry;
        }

        // Only the default table is cached; any other polynomial rebuilds all 256 entries on every
        // call.
        if( polynomial == DefaultPolynomial)
            defaultTable = createTable;

        return createTable;
    }

    private static uint CalculateHash(uint[] table, uint seed, byte[] buffer, int start, int size)
    {
        uint crc = seed;
        for (int i = start; i < start + size; i++)
            unchecked
            {
                // Because & binds tighter than ^, the index is the input byte XOR the low byte of
                // crc. For example, a low byte of 0xFF with input 0x0F selects entry 0xF0, while
                // the rest of crc shifts down eight bits.
                crc = (crc >> 8) ^ table[buffer[i] ^ crc & 0xff];
            }
        return crc;
    }

    /// <summary>
    /// Writes the most significant byte first, so 0x12345678 becomes 0x12, 0x34, 0x56, 0x78.
    /// </summary>
    private byte[] UInt32ToBigEndianBytes(uint val)
    {
        return new byte[] { 
    	    (byte)((val >> 0x18) & 0xff), 
            (byte)((val >> 0x10) & 0xff), 
            (byte)((val >> 0x8) & 0xff), 
            (byte)(val & 0xff)
		};
    }
}

#pragma warning restore 1591
