/*
 * Shows a text caption above a progress bar in a small user control. The parameterized constructor
 * builds the child controls first, then clamps the progress value before assigning it to the bar.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Numerics
{
internal sealed class CaptionedProgressControl : UserControl
{
    private IContainer components = null;
    internal CaptionedProgressControl()
    {
        InitializeComponent();
    }
    internal CaptionedProgressControl(string message, int progress, int progressMax) : this()
    {
		// Example: progress 150 with progressMax 100 becomes 100, and progress -5 becomes 0.
		if (progress > progressMax)
			progress = progressMax;
		if (progress < 0)
			progress = 0;
		lblCaption.Text = message;
		prg.Minimum = 0;
		prg.Maximum = progressMax;
		prg.Value = progress;
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    private void InitializeComponent()
    {
		lblCaption = new Label();
		prg = new ProgressBar();
		SuspendLayout();
		lblCaption.Anchor = (AnchorStyles.Top | AnchorStyles.Left) 
			| AnchorStyles.Right;
		lblCaption.TextAlign = ContentAlignment.MiddleLeft;
		lblCaption.Location = new Point(9, 10);
		lblCaption.Name = "lblCaption";
		lblCaption.Size = new Size(179, 34);
		lblCaption.TabIndex = 0;
		lblCaption.Text = "Label";
		lblCaption.TextAlign = ContentAlignment.MiddleLeft;
		prg.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left) 
			| AnchorStyles.Right;
		prg.Location = new Point(9, 45);
		prg.Name = "prg";
		prg.Size = new Size(179, 20);
		prg.TabIndex = 1;
		Controls.Add(prg);
		Controls.Add(lblCaption);
		Name = "ProgressControl";
		Size = new Size(201, 78);
		ResumeLayout(false);
    }
    private Label lblCaption;
    private ProgressBar prg;
}
}
