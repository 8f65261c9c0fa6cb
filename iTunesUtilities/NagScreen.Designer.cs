namespace iTunesUtilities
{
    partial class NagScreen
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
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonPurchase = new System.Windows.Forms.Button();
            this.buttonEnterKey = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(400, 80);
            this.labelMessage.TabIndex = 0;
            // 
            // buttonPurchase
            // 
            this.buttonPurchase.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.buttonPurchase.Location = new System.Drawing.Point(12, 100);
            this.buttonPurchase.Name = "buttonPurchase";
            this.buttonPurchase.Size = new System.Drawing.Size(128, 27);
            this.buttonPurchase.TabIndex = 1;
            this.buttonPurchase.Text = "Purchase licence";
            this.buttonPurchase.UseVisualStyleBackColor = true;
            // 
            // buttonEnterKey
            // 
            this.buttonEnterKey.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.buttonEnterKey.Location = new System.Drawing.Point(148, 100);
            this.buttonEnterKey.Name = "buttonEnterKey";
            this.buttonEnterKey.Size = new System.Drawing.Size(128, 27);
            this.buttonEnterKey.TabIndex = 2;
            this.buttonEnterKey.Text = "Enter licence key";
            this.buttonEnterKey.UseVisualStyleBackColor = true;
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(284, 100);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(128, 27);
            this.buttonClose.TabIndex = 3;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // NagScreen
            // 
            this.AcceptButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(424, 139);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonPurchase);
            this.Controls.Add(this.buttonEnterKey);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NagScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Button buttonPurchase;
        private System.Windows.Forms.Button buttonEnterKey;
        private System.Windows.Forms.Button buttonClose;
    }
}
