/*
 * Shows a modal dialog asking the user to join a usage-reporting program. On Load, the message and
 * title are filled in from productName, and the button images come from embedded resources, with a
 * second resource name tried as a fallback. ShowConsentDialog returns true only when the dialog
 * ends with OK.
 */
namespace Numerics
{
  using System;
  using System.IO;
  using System.Windows.Forms;
  using System.Reflection;
  using System.Drawing;
  using System.ComponentModel;

  internal sealed class UsageReportingConsentForm : Form
  {
    private System.Windows.Forms.Label lblMain;
    private System.Windows.Forms.Button btnYes;
    private System.Windows.Forms.Button btnNo;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// The Load handler reads this value, so it must be set, directly or through ProductName,
    /// before the dialog is shown; otherwise the text says "Software".
    /// </summary>
    internal string productName           = "Software";

    public UsageReportingConsentForm()
    {
      InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();

      base.Dispose(disposing);
    }

    /// <summary>
    /// Both buttons carry a DialogResult, so clicking either closes the modal dialog. AcceptButton
    /// and CancelButton map Enter to Yes and Escape to No, and the label's placeholder text is
    /// replaced on Load.
    /// </summary>
    private void InitializeComponent()
    {
      this.lblMain = new System.Windows.Forms.Label();
      this.btnYes = new System.Windows.Forms.Button();
      this.btnNo = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lblMain
      // 
      this.lblMain.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                  | System.Windows.Forms.AnchorStyles.Left) 
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.lblMain.Location = new System.Drawing.Point(12, 9);
      this.lblMain.Name = "lblMain";
      this.lblMain.Size = new System.Drawing.Size(624, 158);
      this.lblMain.TabIndex = 0;
      this.lblMain.Text = "label1";
      this.lblMain.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      // 
      // btnYes
      // 
      this.btnYes.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.btnYes.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.btnYes.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnYes.Location = new System.Drawing.Point(133, 181);
      this.btnYes.Name = "btnYes";
      this.btnYes.Size = new System.Drawing.Size(378, 43);
      this.btnYes.TabIndex = 1;
      this.btnYes.Text = "Yes, I am willing to participate in the program.";
      // 
      // btnNo
      // 
      this.btnNo.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.btnNo.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnNo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnNo.Location = new System.Drawing.Point(133, 230);
      this.btnNo.Name = "btnNo";
      this.btnNo.Size = new System.Drawing.Size(378, 43);
      this.btnNo.TabIndex = 2;
      this.btnNo.Text = "No, I do not wish to participate.";
      // 
      // UsageReportingConsentForm
      // 
      this.AcceptButton = this.btnYes;
      this.BackColor = System.Drawing.Color.White;
      this.CancelButton = this.btnNo;
      this.ClientSize = new System.Drawing.Size(648, 285);
      this.Controls.Add(this.btnNo);
      this.Controls.Add(this.btnYes);
      this.Controls.Add(this.lblMain);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UsageReportingConsentForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "UsageReportConsentForm";
      this.Load += new System.EventHandler(this.UsageReportingConsentForm_Load);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Any failure, including a missing resource, produces null instead of an exception, so callers
    /// must test the result.
    /// </summary>
    internal static Bitmap LoadEmbeddedBitmap(string resourceName)
    {
      try
      {
        Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                                    
        // GDI+ needs a bitmap's stream open for the bitmap's lifetime, so a copy is returned.
        using (stream)
        using (Bitmap image = new Bitmap(stream))
        {
          return new Bitmap(image);
        }
      } 
      catch {}

      return null;
    }

    private void UsageReportingConsentForm_Load(object sender, EventArgs e)
    {
      string msg1 = 
        "Would you like to join the {0} User Experience Improvement Program?" + 
        "\r\n\r\n" +
        "If you join, {0} will collect and send anonymous information about how you use our software " +
        "as well as your software and hardware configurations." + 
        "\r\n\r\n" +
        "This information will help us improve the quality, reliability and performance of our software.";
      this.lblMain.Text = string.Format(msg1, productName);

      string msg2 = "{0} User Experience Improvement Program";
      this.Text = string.Format(msg2, productName);

      try
      {
        // A namespace-qualified resource name is tried first, then the bare file name; if both
        // fail, the button just has no image.
        this.btnYes.Image = LoadEmbeddedBitmap("LogicNP.CryptoLicensing.yes.png");
        if (this.btnYes.Image == null)
          this.btnYes.Image = LoadEmbeddedBitmap("yes.png");

        this.btnNo.Image = LoadEmbeddedBitmap("LogicNP.CryptoLicensing.no.png");
        if (this.btnNo.Image == null)
          this.btnNo.Image = LoadEmbeddedBitmap("no.png");
      }
      catch {}
    }

    /// <summary>
    /// The new modifier hides the read-only Control.ProductName, so this value is used only when
    /// the form is accessed through this type.
    /// </summary>
    public new string ProductName
    {
      get { return productName; }
      set { productName = value; }
    }

    /// <summary>
    /// Blocks until the dialog closes. Only Yes, or Enter via AcceptButton, yields OK, so No,
    /// Escape or closing the window returns false.
    /// </summary>
    public bool ShowConsentDialog(IWin32Window owner)
    {
      ShowDialog(owner);
      return DialogResult == DialogResult.OK;
    }
  }
}
